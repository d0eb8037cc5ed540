/*
 * Tests MelmeFen's concurrency helpers and text helpers. Debouncer keeps only the last call of a
 * burst, and TimerJob repeats without overlapping runs and stops when disposed. AsyncLock admits
 * one holder at a time, and TaskRunner runs work on its dispatcher thread, where WithUIContext
 * resumes. The timing tests wait with timeouts and sleeps chosen to be long compared with the
 * work, so they depend on the machine not stalling for that long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using MelmeFen;
using MelmeFen.Utils;
using Xunit;

namespace BrideDor.Tests
{
    public class MelmeFenCoreTests
    {
        [Fact]
        public void DebouncerRunsOnlyTheLastOfABurstOfCalls()
        {
            var runs = new List<object>();
            var done = new ManualResetEventSlim();
            using (var debouncer = new Debouncer())
            {
                for (var i = 0; i < 10; i++)
                    debouncer.Debounce(150, p => { lock (runs) runs.Add(p); done.Set(); }, i);

                Assert.True(done.Wait(5000));
                // Sleeping twice the delay after the first run gives any extra run time to appear
                // before asserting that exactly one happened.
                Thread.Sleep(300);
                lock (runs)
                    Assert.Equal(new object[] { 9 }, runs);
            }
        }

        [Fact]
        public void TimerJobRunsRepeatedlyWithoutOverlapAndStopsWhenDisposed()
        {
            int runs = 0, inside = 0, overlaps = 0;
            var threeRuns = new ManualResetEventSlim();
            // Each run sleeps 30, longer than the period of 10. If a run started while another was
            // still going, inside would exceed 1 and be counted as an overlap.
            var job = new TimerJob("test", "", 10, CancellationToken.None, ct =>
            {
                if (Interlocked.Increment(ref inside) > 1) Interlocked.Increment(ref overlaps);
                Thread.Sleep(30);
                Interlocked.Decrement(ref inside);
                if (Interlocked.Increment(ref runs) >= 3) threeRuns.Set();
            });

            Assert.True(threeRuns.Wait(5000));
            job.Dispose();
            // The first sleep lets a run already in progress finish before the snapshot. The
            // second sleep shows that no new run starts after Dispose.
            Thread.Sleep(100);
            var afterDispose = Volatile.Read(ref runs);
            Thread.Sleep(200);

            Assert.Equal(0, overlaps);
            Assert.Equal(afterDispose, Volatile.Read(ref runs));
        }

        [Fact]
        public async Task AsyncLockLetsOneHolderInAtATime()
        {
            var asyncLock = new AsyncLock();
            int inside = 0, maxInside = 0;

            // Twenty tasks contend for the lock, and each holds it across an await. A second
            // holder getting in would push inside to 2.
            await Task.WhenAll(Enumerable.Range(0, 20).Select(_ => Task.Run(async () =>
            {
                using (await asyncLock.LockAsync())
                {
                    var now = Interlocked.Increment(ref inside);
                    InterlockedMax(ref maxInside, now);
                    await Task.Delay(5);
                    Interlocked.Decrement(ref inside);
                }
            })));

            Assert.Equal(1, maxInside);
        }

        [Fact]
        public async Task TaskRunnerRunsWorkOnItsDispatcherThreadAndWithUIContextResumesThere()
        {
            // One main thread for the whole run (the sign-in tests use it too): a dispatcher but no synchronization context.
            BrideDorTests.EnsureMainThread();
            var mainThread = TaskRunner.Instance.Dispatcher.Thread.ManagedThreadId;

            // The delegate returns the thread it ran on, which must be the dispatcher's thread.
            var ranOn = await TaskRunner.Instance.RunInWordMainThreadAsync(() => Thread.CurrentThread.ManagedThreadId);
            Assert.Equal(mainThread, ranOn);

            var resumedOn = new TaskCompletionSource<int>();
            TaskRunner.Instance.BeginInvoke(async () =>
            {
                // The awaited work runs on a pool thread. The continuation's thread id must still
                // equal the dispatcher's.
                await Task.Run(() => Thread.Sleep(10)).WithUIContext();
                resumedOn.SetResult(Thread.CurrentThread.ManagedThreadId);
            });
            Assert.Equal(mainThread, await resumedOn.Task);
        }

        [Fact]
        public void TextHelpersTreatWordMarksAsWhiteSpaceAndCountWords()
        {
            // CR, the bell character, zero-width space and no-break space all count as white
            // space. The next line fails because "\r a" contains a letter.
            Assert.True(StringEx.IsNullOrWhiteSpaceEx(" \r\a\u200B\u00A0"));
            Assert.False(StringEx.IsNullOrWhiteSpaceEx("\r a"));
            // Each run of line breaks collapses to one "\n": "\r\n\r\n" becomes one, and a lone
            // "\r" becomes one.
            Assert.Equal("one\ntwo\nthree", "one\r\n\r\ntwo\rthree".MergeNewlines("\n"));
            // "It's" and "well-known" each count as one word: It's, a, well-known, fact gives 4.
            Assert.Equal(4, ExtensionUtils.GetWordCount("It's a well-known fact."));
        }

        /// <summary>
        /// Raises target to value unless it is already at least that. If another thread changes
        /// target between the read and the compare-exchange, the loop reads again and retries.
        /// </summary>
        private static void InterlockedMax(ref int target, int value)
        {
            int current;
            while ((current = Volatile.Read(ref target)) < value && Interlocked.CompareExchange(ref target, value, current) != current)
            {
            }
        }
    }
}
