using Microsoft.Office.Tools;

namespace BrideDor.ApplicationShared
{
    public partial class OurCustomTaskPane
    {
        public CustomTaskPane Pane { get; private set; }
    }

    internal partial class TaskPaneRoot
    {
        /// <summary>The task pane that hosts this control; its dock position and width are read when the control is resized.</summary>
        public CustomTaskPane Owner { get; set; }
    }

    public partial class TaskPaneManager<TTaskPaneKey>
    {
        private readonly CustomTaskPaneCollection CustomTaskPanes;
    }
}
