/*
 * Plain Windows Forms user control with only an empty constructor.
 */
using System.Windows.Forms;

namespace BrideDor.ApplicationShared
{
    internal class TaskPaneRoot : UserControl
    {
        public TaskPaneRoot()
        {
        }
    }
}
