/*
 * Gives the window handle that dialogs are owned by (the host application's active window).
 */
using System;

namespace BrideDor.Utils
{
    public interface IDialogOwnerProvider
    {
        IntPtr GetDialogOwner();
    }
}
