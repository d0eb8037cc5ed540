/*
 * Attaches a per-instance IsDisposed flag to CustomTaskPaneCollection objects through an
 * ExtensionField, so callers can set the flag and read it back later as an extension property.
 */
using ManagedOffice;
using Microsoft.Office.Tools;

namespace BrideDor.Utils
{
    public static class VstoUtils
    {
        private static readonly ExtensionField<CustomTaskPaneCollection, bool> IsDisposedField = new ExtensionField<CustomTaskPaneCollection, bool>();

        public static bool GetIsDisposed(this CustomTaskPaneCollection customTaskPanes) => IsDisposedField.GetValue(customTaskPanes);
        public static void SetIsDisposed(this CustomTaskPaneCollection customTaskPanes, bool value) => IsDisposedField.SetValue(customTaskPanes, value);
    }
}
