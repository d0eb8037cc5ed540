/*
 * Brings up the add-in inside Outlook and later tears it down. The constructor publishes the
 * instance through Current and runs the shared start with Outlook's window providers. It then
 * creates the task pane manager and hands the window manager a factory that builds each mail
 * body's analysis manager around that same task pane manager. The inline assistant gets a callback
 * that finds its overlay window through whichever Outlook window is active when it asks. Dispose
 * undoes the start, leaving the task pane manager for last.
 */
using System;
using BrideDor;
using BrideDor.ApplicationShared;
using BrideDor.InlineAssistant;
using BrideDor.Utils;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Office.Tools;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SyneDex.Project
{
    /// <summary>
    /// The Outlook add-in: starts the shared services on Outlook's main thread and gives every mail body
    /// (a Word document) its analysis manager through <see cref="OutlookWindowManager"/>.
    /// </summary>
    public class OutlookAddIn : OfficeAddIn, IDisposable
    {
        private readonly TaskPaneManager _taskPaneManager;

        public OutlookAddIn(Outlook.Application application, CustomTaskPaneCollection customTaskPanes)
        {
            // Assigned first because Initialize below may already start realtime for bodies open
            // at start, and that path reads PwaService and AuthenticateUser through Current.
            Current = this;
            StartShared(true, new OutlookDialogOwnerProvider(), new OutlookWindowHandleProvider());

            // Must exist before Initialize, since the factory lambda reads this field whenever a
            // body appears, including bodies that are already open during Initialize.
            _taskPaneManager = new TaskPaneManager(customTaskPanes, this);
            OutlookWindowManager.Current.Initialize(application,
                (body, window, owner) => new OutlookAnalysisManager(body, window, owner, _taskPaneManager));
            // Evaluated at each call, so it follows focus: null when no window is active, the
            // window has no body, or its pane isn't made yet.
            StartAssistant(() => OutlookWindowManager.Current.ActiveWindow?.AnalysisManager?.OverlaidWindow);
        }

        public static OutlookAddIn Current { get; private set; }

        public override bool AuthenticateUser()
        {
            // Only an explicit true result counts as signed in.
            return PRITENOOnboarding.Authenticator.Current.AuthenticateUser() == true;
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(this);
            OutlookWindowManager.Current.Shutdown();
            InlineAssistantManager.Instance.Dispose();
            KeyboardMonitor.Instance.Dispose();
            // Last, because the window manager's shutdown disposes each analysis manager, and that
            // removes its pane through this manager.
            _taskPaneManager.Dispose();
        }
    }

    /// <summary>
    /// Reports the active window handle as IntPtr.Zero and names Outlook's main window class for
    /// the base provider.
    /// </summary>
    internal class OutlookDialogOwnerProvider : OfficeDialogOwnerProvider
    {
        protected override IntPtr GetActiveWindowHandle() => IntPtr.Zero;

        protected override string MainWindowClassName => "rctrl_renwnd32";
    }

    internal class OutlookWindowHandleProvider : OfficeWindowHandleProvider
    {
        protected override IntPtr GetOfficeWindowHandleCore() => IntPtr.Zero;

        protected override string OfficeWindowClassName => "rctrl_renwnd32";
    }
}
