/*
 * Fetches help pages by help id and caches them, including misses, in a static dictionary. Calls
 * are either direct through GetHelpForError or queued: GetHelpForErrorQueued enqueues the id and
 * callback, and a TimerJob created in the static constructor runs QueueCallback, which handles at
 * most one queued item per run. Stop cancels the token given to that job.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using PRITENOOfficeMonitor;
using BrideDor.PritenoService;
using TelroRia.SDK.Model;
using MelmeFen.Realtime;
using MelmeFen.Utils;
using MelmeFen.ViewModels;

namespace BrideDor.Help
{
    /// <summary>
    /// Retrieves and caches help pages for errors, either directly or through a background queue.
    /// </summary>
    public abstract class HelpService
    {
        static HelpService()
        {
            var queueToken = _cts.Token;
            _queueProcessor = new TimerJob("Help Service", "", 100, queueToken, QueueCallback);
        }

        // ---- Internal ----
        private static readonly ConcurrentDictionary<long, HelpPageViewModel> _helpPagesCache = new();
        private static readonly ConcurrentQueue<Tuple<long, Action<HelpPageViewModel>>> _queue = new();
        private static readonly TimerJob _queueProcessor;
        private static readonly CancellationTokenSource _cts = new();

        public static void GetHelpForErrorQueued(long helpId, Action<HelpPageViewModel> callback)
        {
            _queue.Enqueue(new Tuple<long, Action<HelpPageViewModel>>(helpId, callback));
        }

        private static void QueueCallback(CancellationToken arg1)
        {
           if (_queue.TryDequeue(out var result))
           {
              // The callback runs on whichever thread runs the job, and receives null when no page
              // is available.
              result.Item2(GetHelpForErrorUnlocked(result.Item1));
           }
        }

        public static HelpPageViewModel GetHelpForError(long helpId)
        {
            return GetHelpForErrorUnlocked(helpId);
        }

        private static HelpPageViewModel GetHelpForErrorUnlocked(long helpId)
        {
            // The debug toggle returns null before the cache is read or written.
            if (DebugFeatureToggle.DontGetHelp)
            {
                return null;
            }

            try
            {
                // A stored null is also a hit, so an id with no page or no title is not requested
                // again.
                if (_helpPagesCache.TryGetValue(helpId, out var cachedPage))
                {
                    return cachedPage;
                }

                var oHelp = PritenoApiFactory.HelpApi().GetExtendedHelp(helpId, true);
                if (oHelp == null)
                {
                    _helpPagesCache[helpId] = null;
                    return null;
                }

                var htmlHelpPage = new HelpPageViewModel(helpId)
                {
                    Html           = oHelp.Html,
                    Title           = oHelp.Title,
                    Url            = oHelp.Url,
                    VideoUrl        = oHelp.VideoUrl
                };

                // A page without a title is cached as null and treated as missing.
                if (htmlHelpPage == null || string.IsNullOrWhiteSpace(htmlHelpPage.Title))
                {
                    _helpPagesCache[helpId] = null;
                    return null;
                }

                _helpPagesCache[helpId] = htmlHelpPage;
                return htmlHelpPage;
            }
            catch(Exception ex)
            {
                // Failures are logged and not cached, so the next request for the id tries the
                // service again.
                GlobalExceptionHandler.LogError(ex, "Unable to show help popup", null);
                return null;
            }
        }

        [LogAndIgnoreException]
        public static void Stop()
        {
            _cts.Cancel();
        }
    }
}
