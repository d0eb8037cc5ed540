using System;
using System.Threading.Tasks;
using System.Windows;
using BrideDor.InlineAssistant;
using BrideDor.Messages;
using BrideDor.PwaService;
using BrideDor.Utils;
using BrideDor.ViewModels.SettingsPriteno;
using BrideDor.Views.Dialogs.SettingsControl;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Utils;
using PRITENOUtils.Settings;

namespace BrideDor.ApplicationShared
{
    /// <summary>
    /// What the Word and the Outlook add-in share: their start, the service their view models use, the answer
    /// to a login request (one at a time), the settings dialog and the task pane's width.
    /// </summary>
    public abstract class OfficeAddIn : ITaskPaneSettings
    {
        private bool _handlingLoginRequest;

        public PwaService.PwaService PwaService { get; } = new PwaService.PwaService();

        public abstract bool AuthenticateUser();

        /// <summary>
        /// What both add-ins start alike on the host's main thread, before their windows: logging, the task runner,
        /// the registrations (the local models in place of the web service when they are installed), the dialog
        /// owner and the host's window handle, the login-request handler, the WPF application and the keyboard.
        /// </summary>
        protected void StartShared(bool isOutlook, IDialogOwnerProvider dialogOwner, OfficeWindowHandleProvider windowHandles)
        {
            LoggingInitializer.EnsureInitialized(GetType().Assembly);
            TaskRunner.Instance.Start();
            Configuration.Configure(isOutlook);
            SimpleIoc.Default.Register<IDialogOwnerProvider>(() => dialogOwner);
            OfficeWindowHandleProvider.Current = windowHandles;
            if (LocalModels.Current != null)
            {
                SimpleIoc.Default.Unregister<ITextService>();
                SimpleIoc.Default.Unregister<IDocumentTypeService>();
                SimpleIoc.Default.Register<ITextService>(() => LocalModels.Current);
                SimpleIoc.Default.Register<IDocumentTypeService>(() => LocalModels.Current);
            }

            Messenger.Default.Register<LoginRequestedMessage>(this, m => OnLoginRequested());
            App.EnsureApp();
            KeyboardMonitor.Instance.Initialzie();
        }

        /// <summary>Once the windows have their analysis managers: the inline assistant on the active one, and the user's details.</summary>
        protected void StartAssistant(Func<IOverlaidWindow> getActiveWindow)
        {
            InlineAssistantManager.Instance.Initialize(getActiveWindow);
            AuthenticationService.Current.User.BeginAutoLoad();
        }

        public async void OnLoginRequested()
        {
            if (_handlingLoginRequest)
            {
                return;
            }

            _handlingLoginRequest = true;
            try
            {
                PwaSettings.Instance.HasAccount = false;
                await Task.Yield();
                AuthenticateUser();
            }
            finally
            {
                _handlingLoginRequest = false;
            }
        }

        public void ShowSettingsDialog()
        {
            new WinSettings(new SettingsViewModel(PwaService))
            {
                Width = 700,
                SizeToContent = SizeToContent.Height,
            }.ShowDialog();
        }

        public int GetTaskPaneWidth(UserSettings userSettings)
        {
            return userSettings.TaskPaneWordWidth;
        }

        public void SetTaskPaneWidth(UserSettings userSettings, int value)
        {
            userSettings.TaskPaneWordWidth = value;
        }
    }
}
