using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideDor.Goals;
using BrideDor.PwaService;
using BrideDor.Utils;
using MelmeFen.Realtime.Scores;
using SdkServer;
using TelroRia.SDK.Client;
using Xunit;

namespace BrideDor.Tests
{
    /// <summary>Part 001's own rules, run against the local API server stand-in.</summary>
    [Collection("Settings")]
    public class BrideDorTests
    {
        // The evaluator and the throttler are internal; called by reflection (a compiled friend-assembly call crashes Mono).
        private static object Internal(string type, string method, params object[] args) =>
            typeof(PritenoSettings).Assembly.GetType(type).GetMethod(method).Invoke(null, args);

        private static List<GoalEvaluation> Evaluate(List<DocumentTypeGoal> goals, ApiTextStats stats) =>
            (List<GoalEvaluation>)Internal("BrideDor.Goals.GoalsEvaluator", "UpdateFromStats", goals, stats);

        private static void PointSettingsAt(ApiServer server, long? sessionId, string sessionName, string licence)
        {
            var settings = PritenoSettings.Instance;
            settings.ApiBasePathOverride = server.BaseUrl;
            settings.SessionId = sessionId;
            settings.SessionName = sessionName;
            settings.LicenceCode = licence;
        }

        [Fact]
        public void FactoryClientsCarryTheSessionAndTheLicenceIsRefused()
        {
            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("writer");
                PointSettingsAt(server, session.Id, session.Name, "SOME-LICENCE");
                Assert.NotNull(PwaApiFactory.SettingsApi().GetSettings());

                PointSettingsAt(server, null, null, "SOME-LICENCE");
                Assert.Equal(401, Assert.Throws<ApiException>(() => PwaApiFactory.SettingsApi().GetSettings()).ErrorCode);
            }
        }

        [Fact]
        public async Task GoalsOfADocumentTypeAreEvaluatedAgainstTheTextStatistics()
        {
            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProWritingAid", "Cache");
            foreach (var name in new[] { "DocumentTypes.json", "Goals.json" })
                File.Delete(Path.Combine(cache, name));

            using (var server = new ApiServer().Start())
            {
                var session = server.AddSession("writer");
                PointSettingsAt(server, session.Id, session.Name, null);
                var service = new BrideDor.Goals.DocumentTypeService();

                var types = await service.GetDocumentTypesAsync();
                var goals = (await service.GetGoalsAsync(types.Single(t => t.DisplayName == "Short story").Id.Value))
                    .Select(DocumentTypeGoal.FromSDKModel).ToList();

                ApiTextStats Stats(int syllables) => new ApiTextStats(new List<ApiTextStat>
                {
                    new ApiTextStat("WordCount", new double[] { 100 }, null),
                    new ApiTextStat("SentenceCount", new double[] { 1 }, null),
                    new ApiTextStat("SyllableCount", new double[] { syllables }, null),
                }, null);

                var met = Evaluate(goals, Stats(400)).Single();
                var low = Evaluate(goals, Stats(150)).Single();

                Assert.True(met.IsAchieved);
                Assert.Equal("Easy to read for Short story.", met.Description);
                Assert.Equal("71", met.DisplayValue);
                Assert.False(low.IsAchieved);
                Assert.False(low.IsClose);
                Assert.Equal("Hard to read: use shorter sentences and words.", low.Description);
                Assert.Equal("Increase", Internal("BrideDor.Goals.GoalsEvaluator", "GetActionToResolve", low));
                Assert.True(low.ScaledValue < low.ScaledLowerBound);
            }
        }

        [Fact]
        public async Task ThrottledCallsWithinTheIntervalRunOnceWithTheLastArgument()
        {
            var calls = new ConcurrentQueue<object>();
            var type = typeof(PritenoSettings).Assembly.GetType("BrideDor.Utils.Throttler");
            var throttler = Activator.CreateInstance(type, true);
            void Throttle(object param) => type.GetMethod("Throttle").Invoke(throttler, new object[] { 300, (Action<object>)calls.Enqueue, param });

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
            var operation = new SelfCancelRestartOperation(async ct =>
            {
                var mine = Interlocked.Increment(ref run);
                try { await Task.Delay(2000, ct); }
                catch (OperationCanceledException) { lock (cancelled) cancelled.Add(mine); throw; }
            });

            var first = operation.Start();
            await Task.Delay(50);
            var second = operation.Start();
            await Task.Delay(50);
            operation.Dispose();
            await Task.WhenAll(first, second);

            Assert.Equal(new[] { 1, 2 }, cancelled.OrderBy(x => x).ToArray());
        }
    }
}
