/*
 * Helpers shared with AccountJobsTests, and tests of licence checks, feature toggles, factory
 * clients, goal evaluation, throttling and restartable operations. The helpers set the shared
 * PritenoSettings singleton to a base URL, session and licence, start a main-thread dispatcher
 * when none is live, and delete cached document-type files. Internal types are called through
 * reflection on the assembly that holds PritenoSettings. Settings, the authentication service, the
 * messenger and the main-thread runner are process-wide, which is why the collection attribute and
 * the assembly attribute keep tests from running in parallel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using BrideDor.Goals;
using BrideDor.Messages;
using BrideDor.PwaService;
using BrideDor.Utils;
using GalaSoft.MvvmLight.Messaging;
using MelmeFen.Utils;
using MelmeFen.Realtime.Scores;
using SdkServer;
using TelroRia.SDK.Client;
using TelroRia.SDK.Model;
using Xunit;

// The sign-in events run on the one main-thread dispatcher, which the core tests also rebind; test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrideDor.Tests
{
    /// <summary>Part 001's own rules, run against the local API server stand-in.</summary>
    [Collection("Settings")]
    public class BrideDorTests
    {
        // The evaluator and the throttler are internal; called by reflection (a compiled friend-assembly call crashes Mono).
        private static object Internal(string type, string method, params object[] args) =>
            typeof(PritenoSettings).Assembly.GetType(type).GetMethod(method).Invoke(null, args);

        /// <summary>
        /// Casts UpdateFromStats' result to the evaluation list; the goals and stats are passed by
        /// reflection in that order.
        /// </summary>
        private static List<GoalEvaluation> Evaluate(List<DocumentTypeGoal> goals, ApiTextStats stats) =>
            (List<GoalEvaluation>)Internal("BrideDor.Goals.GoalsEvaluator", "UpdateFromStats", goals, stats);

        /// <summary>
        /// Overwrites all four fields every time; the licence defaults to null, so a licence from
        /// an earlier test is cleared unless passed again.
        /// </summary>
        internal static void PointSettingsAt(string baseUrl, long? sessionId, string sessionName, string licence = null)
        {
            var settings = PritenoSettings.Instance;
            settings.ApiBasePathOverride = baseUrl;
            settings.SessionId = sessionId;
            settings.SessionName = sessionName;
            settings.LicenceCode = licence;
        }

        // Nothing listens there: the server is built, never started.
        internal static string ClosedPort() => new ApiServer().BaseUrl;

        // The sign-in events go to the main thread; another test may have shut its dispatcher down, so a fresh one is run.
        internal static void EnsureMainThread()
        {
            // Returns early only when a dispatcher exists and is not shutting down; a null
            // dispatcher or one shutting down both lead to a new thread.
            if (TaskRunner.Instance.Dispatcher is { HasShutdownStarted: false })
                return;
            var started = new ManualResetEventSlim();
            // The new thread calls Start before signalling and then pumps its dispatcher with
            // Dispatcher.Run. IsBackground keeps it from holding the process open after the tests.
            new Thread(() => { TaskRunner.Instance.Start(); started.Set(); Dispatcher.Run(); }) { IsBackground = true }.Start();
            // Blocks until Start has returned on the new thread, so callers see the new
            // dispatcher.
            started.Wait();
        }

        // The document types and goals are cached in files of the test run's app-data folder; tests that fetch them drop the files first.
        internal static void DropCachedDocumentTypes()
        {
            // Reads the private _directoryPath of a throwaway Cached<string> with key "any"; that
            // folder is where the test deletes DocumentTypes.json and Goals.json.
            var cache = (string)typeof(Cached<string>).GetField("_directoryPath", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(new Cached<string>(() => Task.FromResult(""), "any"));
            // File.Delete does not throw when a file is already absent.
            foreach (var name in new[] { "DocumentTypes.json", "Goals.json" })
                File.Delete(Path.Combine(cache, name));
        }

        /// <summary>
        /// Clears session and licence from the settings, then signs in through
        /// AuthenticationService, on a live main thread.
        /// </summary>
        private static void SignIn(ApiServer server, ServerSession session)
        {
            EnsureMainThread();
            PointSettingsAt(server.BaseUrl, null, null, null);
            AuthenticationService.Current.SignIn(session.Id, session.Name, new AppUserDetails());
        }

        /// <summary>
        /// A signed-in user's licence is refused with its error message; an unknown session reports
        /// not logged in and the expired-login message.
        /// </summary>
        [Fact]
        public void TheServerRefusesTheLicenceOfASignedInUserAndARejectedSessionSkipsTheCheck()
        {
            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("writer");
                PointSettingsAt(server.BaseUrl, session.Id, session.Name, "SOME-LICENCE");
                var result = new PritenoService.PritenoService().ValidLicence(PritenoSettings.Instance, out var loggedIn);
                Assert.True(loggedIn);
                // NotEqual(true) accepts IsValid being either false or null.
                Assert.NotEqual(true, result.IsValid);
                Assert.Equal("This licence is not valid.", result.Error);

                // Session id plus 100 is unknown to the server.
                PointSettingsAt(server.BaseUrl, session.Id + 100, "someone else", "SOME-LICENCE");
                result = new PritenoService.PritenoService().ValidLicence(PritenoSettings.Instance, out loggedIn);
                Assert.False(loggedIn);
                Assert.Equal("Login expired, please login again.", result.Error);
            }
        }

        [Fact]
        public void FeaturesFollowTheUserDetailsAndTheOverridesAndEachChangeIsAnnounced()
        {
            PritenoSettings.Instance.SessionId = null;
            PritenoSettings.Instance.LicenceCode = null;
            var changes = new List<string>();
            var recipient = new object();
            Messenger.Default.Register<FeatureStateChangedMessage>(recipient, m => changes.Add(m.FeatureName + "=" + m.IsOn));
            try
            {
                PritenoSettings.Instance.FeatureOverrides = null;
                var toggles = FeatureToggleManager.Instance;
                // Enabled through the user's details; the lower-case name passes too, so the
                // lookup ignores case.
                User.Current = new AppUserDetails { Features = { "DevFeaturesWip" } };
                Assert.True(toggles.IsFeatureEnabled("devfeatureswip"));

                // Overrides win over the user's features: DevFeaturesWip is turned off and
                // CritiqueAI on.
                PritenoSettings.Instance.FeatureOverrides = new Dictionary<string, bool?> { ["DevFeaturesWip"] = false, ["CritiqueAI"] = true };
                Assert.False(toggles.IsFeatureEnabled("DevFeaturesWip"));
                Assert.True(toggles.IsFeatureEnabled("CritiqueAI"));

                PritenoSettings.Instance.FeatureOverrides = null;
                User.Current = null;
                // Setting the user gives DevFeaturesWip=True. The overrides give
                // DevFeaturesWip=False and CritiqueAI=True. Clearing them gives
                // DevFeaturesWip=True from the user again and CritiqueAI=False. Clearing the user
                // gives DevFeaturesWip=False.
                Assert.Equal(new[] { "DevFeaturesWip=True", "DevFeaturesWip=False", "CritiqueAI=True", "DevFeaturesWip=True", "CritiqueAI=False", "DevFeaturesWip=False" }, changes);
            }
            finally
            {
                // Removes the recipient and overrides even on failure, since the messenger and
                // settings are shared.
                Messenger.Default.Unregister(recipient);
                PritenoSettings.Instance.FeatureOverrides = null;
            }
        }

        /// <summary>
        /// A factory client with a session gets settings; without one the server answers 401, even
        /// with a licence set.
        /// </summary>
        [Fact]
        public void FactoryClientsCarryTheSessionAndTheLicenceIsRefused()
        {
            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("writer");
                PointSettingsAt(server.BaseUrl, session.Id, session.Name, "SOME-LICENCE");
                Assert.NotNull(PwaApiFactory.SettingsApi().GetSettings());

                PointSettingsAt(server.BaseUrl, null, null, "SOME-LICENCE");
                Assert.Equal(401, Assert.Throws<ApiException>(() => PwaApiFactory.SettingsApi().GetSettings()).ErrorCode);
            }
        }

        [Fact]
        public async Task GoalsOfADocumentTypeAreEvaluatedAgainstTheTextStatistics()
        {
            DropCachedDocumentTypes();
            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("writer");
                // Signs in without a session in the settings, so the factory uses the signed-in
                // session.
                SignIn(server, session);
                var service = new DocumentTypeService();

                var types = await service.GetDocumentTypesAsync();
                var goals = await service.GetGoalsAsync(types.Single(t => t.DisplayName == "Short story").Id.Value);

                // Fixed at 100 words and 10 sentences; only the syllable count changes, 1.5 per
                // word at 150 and 2.0 per word at 200.
                ApiTextStats Stats(int syllables) => new ApiTextStats(new List<ApiTextStat>
                {
                    new ApiTextStat("WordCount", new double[] { 100 }, null),
                    new ApiTextStat("SentenceCount", new double[] { 10 }, null),
                    new ApiTextStat("SyllableCount", new double[] { syllables }, null),
                }, null);

                // Single: Short story has exactly one goal.
                var met = Evaluate(goals, Stats(150)).Single();
                var hard = Evaluate(goals, Stats(200)).Single();

                Assert.True(met.IsAchieved);
                Assert.Equal("Easy to read for Short story: grade 7 or below.", met.Description);
                // 150 syllables gives grade 6, within Short story's limit of grade 7.
                Assert.Equal("6", met.DisplayValue);
                Assert.False(hard.IsAchieved);
                // At 200 syllables the grade is far enough over the limit that the goal is not
                // even close.
                Assert.False(hard.IsClose);
                Assert.Equal("Hard to read: use shorter sentences and words.", hard.Description);
                Assert.Equal("Decrease", Internal("BrideDor.Goals.GoalsEvaluator", "GetActionToResolve", hard));
                // The scaled value lies above the scaled upper bound, matching the Decrease
                // action.
                Assert.True(hard.ScaledValue > hard.ScaledUpperBound);
            }
        }

        [Fact]
        public async Task ThrottledCallsWithinTheIntervalRunOnceWithTheLastArgument()
        {
            var calls = new ConcurrentQueue<object>();
            var type = typeof(PritenoSettings).Assembly.GetType("BrideDor.Utils.Throttler");
            var throttler = Activator.CreateInstance(type, true);
            // Throttles with a 300 ms interval, and the action enqueues each argument it receives.
            void Throttle(object param) => type.GetMethod("Throttle").Invoke(throttler, new object[] { 300, (Action<object>)calls.Enqueue, param });

            // "first" runs; "second" and "third" come within 300 ms of it, collapse into one run
            // with the last argument, and the 600 ms wait covers that run.
            Throttle("first");
            await Task.Delay(50);
            Throttle("second");
            Throttle("third");
            await Task.Delay(600);

            Assert.Equal(new object[] { "first", "third" }, calls.ToArray());
        }

        [Fact]
        public async Task RestartingAnOperationCancelsTheRunningOne()
        {
            var cancelled = new List<int>();
            var run = 0;
            // Each run takes a number from an interlocked counter; on cancellation it records that
            // number and rethrows.
            var operation = new SelfCancelRestartOperation(async ct =>
            {
                var mine = Interlocked.Increment(ref run);
                try { await Task.Delay(2000, ct); }
                catch (OperationCanceledException) { lock (cancelled) cancelled.Add(mine); throw; }
            });

            var first = operation.Start();
            await Task.Delay(50);
            // Starting again 50 ms in cancels run 1 while its two-second delay is pending.
            var second = operation.Start();
            await Task.Delay(50);
            // Disposing cancels run 2 in the same way.
            operation.Dispose();
            // Awaits both runs so both cancellations are recorded before asserting.
            await Task.WhenAll(first, second);

            // Sorted, since the order in which the two cancellations are recorded is not fixed.
            Assert.Equal(new[] { 1, 2 }, cancelled.OrderBy(x => x).ToArray());
        }

        [Fact]
        public void ASessionTheLicenceCheckFindsExpiredIsNoLongerAValidSession()
        {
            using (var server = new ApiServer().Start())
            {
                // Session 99 was never added to the server, yet the local sign-in counts it as
                // valid until the licence check is refused.
                SignIn(server, new ServerSession(99, "expired"));
                var before = AuthenticationService.Current.HasValidSession;
                new PritenoService.PritenoService().ValidLicence(PritenoSettings.Instance, out _);

                Assert.True(before);
                // The refused licence check leaves the authentication service without a valid
                // session.
                Assert.False(AuthenticationService.Current.HasValidSession);
            }
        }
    }
}
