/*
 * Reads and writes the task pane width kept in a UserSettings object.
 */
using PRITENOUtils.Settings;

namespace BrideDor.ApplicationShared {

    public interface ITaskPaneSettings {

        int GetTaskPaneWidth(UserSettings userSettings);

        void SetTaskPaneWidth(UserSettings userSettings, int value);

    }

}
