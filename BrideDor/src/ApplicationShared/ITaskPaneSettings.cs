/*
 * Reads and writes a task pane width and an optional goals panel height against the UserSettings
 * passed in.
 */
using PRITENOUtils.Settings;

namespace BrideDor.ApplicationShared
{
    public interface ITaskPaneSettings
    {
        int GetTaskPaneWidth(UserSettings userSettings);
        void SetTaskPaneWidth(UserSettings userSettings, int value);

        double? GetGoalsPanelHeight(UserSettings userSettings);
        void SetGoalsPanelHeight(UserSettings userSettings, double? value);
    }
}
