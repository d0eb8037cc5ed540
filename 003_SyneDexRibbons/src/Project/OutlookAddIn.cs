using System;
using BrideDor;
using BrideDor.ApplicationShared;
using BrideDor.Messages;
using BrideDor.PwaService;
using BrideDor.Utils;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MelmeFen.Utils;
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
            Current = this;
            LoggingInitializer.EnsureInitialized();
            TaskRunner.Instance.Start();
            Configuration.Configure(true);
            SimpleIoc.Default.Register<IDialogOwnerProvider>(() => new OutlookDialogOwnerProvider());

            Messenger.Default.Register<LoginRequestedMessage>(this, m => OnLoginRequested());
            App.EnsureApp();
            KeyboardMonitor.Instance.Initialzie();

            _taskPaneManager = new TaskPaneManager(customTaskPanes, this);
            OutlookWindowManager.Current = new OutlookWindowManager(application,
                (body, window, owner) => new OutlookAnalysisManager(body, window, owner, _taskPaneManager));
            AuthenticationService.Current.User.BeginAutoLoad();
        }

        public static OutlookAddIn Current { get; private set; }

        public override bool AuthenticateUser()
        {
            return PRITENOOnboarding.Authenticator.Current.AuthenticateUser() == true;
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(this);
            OutlookWindowManager.Current?.Shutdown();
            KeyboardMonitor.Instance.Dispose();
            _taskPaneManager.Dispose();
        }
    }

    internal class OutlookDialogOwnerProvider : OfficeDialogOwnerProvider
    {
        protected override IntPtr GetActiveWindowHandle() => IntPtr.Zero;

        protected override string MainWindowClassName => "rctrl_renwnd32";
    }
}
