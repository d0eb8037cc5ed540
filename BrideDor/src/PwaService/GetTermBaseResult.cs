/*
 * Carries the term list and the ETag to send with the next request; the list starts empty, not
 * null.
 */
using System.Collections.Generic;
using BrideDor.InlineAssistant.TermAutoComplete;

namespace BrideDor.PwaService
{
    public class GetTermBaseResult
    {
        public GetTermBaseResult()
        {
            TermBaseItems = new List<TermBaseItem>();
        }

        public List<TermBaseItem> TermBaseItems { get; set; }
        public string ETag { get; set; }
    }
}
