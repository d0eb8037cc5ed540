using System.Windows.Forms;

namespace BrideDor.ApplicationShared {

    internal partial class TaskPaneRoot : UserControl {

    }
}
