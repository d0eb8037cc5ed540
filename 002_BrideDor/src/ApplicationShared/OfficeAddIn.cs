using System.Threading.Tasks;
using System.Windows;
using BrideDor.ViewModels.SettingsPriteno;
using BrideDor.Views.Dialogs.SettingsControl;
using PRITENOUtils.Settings;

namespace BrideDor.ApplicationShared
{
    /// <summary>
    /// What the Word and the Outlook add-in share: the service their view models use, the answer to a
    /// login request (one at a time), the settings dialog and the task pane's width.
    /// </summary>
    public abstract class OfficeAddIn : ITaskPaneSettings
    {
        private bool _handlingLoginRequest;

        public PwaService.PwaService PwaService { get; } = new PwaService.PwaService();

        public abstract bool AuthenticateUser();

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
