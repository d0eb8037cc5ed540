/*
 * Base class for the add-in's ribbons that appends " - Dev" to a tab label when
 * CommonUtils.IsDevelopment is set.
 */
using Microsoft.Office.Tools.Ribbon;
using PRITENOUtils;

namespace BrideDor
{
    public abstract class PritenoRibbonBase : RibbonBase
    {
        protected PritenoRibbonBase(RibbonFactory factory) : base(factory)
        {
        }

        protected void SetDevTabName(RibbonTab ribbonTab)
        {
            if (CommonUtils.IsDevelopment)
                ribbonTab.Label += " - Dev";
        }
    }
}
