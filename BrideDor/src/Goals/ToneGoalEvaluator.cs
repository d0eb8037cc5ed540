/*
 * Asks the service for the main tones of a document from its per-paragraph Tone stats and returns
 * their stat type names. Each instance remembers its last request and result, so a request that
 * equals the last one returns the stored list without another call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelmeFen.Realtime.Scores;
using System.Threading;
using System.Threading.Tasks;
using TelroRia.SDK.Api;
using TelroRia.SDK.Model;
using BrideDor.PritenoService;

namespace BrideDor.Goals
{
    internal class ToneGoalEvaluator
    {
        public async Task<IReadOnlyList<string>> EvaluateAsync(ApiTextStats textStats, CancellationToken ct)
        {
            var forDocument = textStats.ForDocument;
            var byParagraph = textStats.ByParagraph;
            // An empty list is returned when there are no document or paragraph stats, or when no
            // document stat name starts with Tone.
            if (forDocument is { Count: > 0 })
            {
                if (byParagraph is { Count: > 0 })
                {
                    if (forDocument.Any(x => x.Key.StartsWith("Tone", StringComparison.Ordinal)))
                    {
                        // Each paragraph's index serves as both Start and End, and only its Tone
                        // stats are sent, each with its value.
                        var paragraphs = byParagraph.Select((x, index) =>
                        {
                            var result = new ParagraphStats(null, null, null)
                            {
                                Start = index,
                                End   = index,
                                Stats = x
                                           .Where(x => x.Key.StartsWith("Tone", StringComparison.Ordinal))
                                           .Select(y => new ToneStat(null, null) { StatTypeString = y.Key, Value = y.Value.Value })
                                           .ToList()
                            };

                            return result;
                        })
                          .ToList();

                        var request = new GetMainTonesRequest(paragraphs);
                        if (request.Equals(_lastRequest) && _lastResult is { })
                        {
                            return _lastResult;
                        }

                        var response = await _api.PostAsync(request);
                        // The token is checked only after the response arrives; a cancelled call
                        // returns an empty list and leaves the cached request and result
                        // unchanged.
                        if (ct.IsCancellationRequested)
                        {
                            return new string[] { };
                        }
                        
                        var result   = response.MainTones?.Select(x => x.StatTypeString).ToArray() ?? new string[] { };
                        // Caching happens only after a completed call, so a call that throws is
                        // made again the next time.
                        _lastRequest = request;
                        _lastResult  = result;
                        return result;
                    }
                }
            }

            return new string[] { };
        }

        // ---- Internal ----

        private readonly GetMainTonesApi              _api = PritenoApiFactory.GetMainTonesApi();
        private          GetMainTonesRequest          _lastRequest;
        private          IReadOnlyList<string> _lastResult;
    }
}
