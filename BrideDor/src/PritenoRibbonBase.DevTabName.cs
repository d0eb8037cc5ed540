/*
 * Gives ribbon classes a helper that appends " - Dev" to a tab's label when the executing
 * assembly's code base contains a "/bin/" path segment.
 */
using System.Reflection;
using Microsoft.Office.Tools.Ribbon;

namespace BrideDor
{
    public abstract class PritenoRibbonBase : RibbonBase
    {
        protected PritenoRibbonBase(RibbonFactory factory)
            : base(factory)
        {
        }

        protected void SetDevTabName(RibbonTab ribbonTab)
        {
            // when debugging the project in VisualStudio, the codebase filepath will always point to somewhere in the bin folder.
            const string VisualStudioBinFolder = "/bin/";
            if (Assembly.GetExecutingAssembly().CodeBase.Contains(VisualStudioBinFolder))
            {
                ribbonTab.Label += " - Dev";
            }
        }
    }
}
