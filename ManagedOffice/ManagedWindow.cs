using Microsoft.Office.Interop.Word;

namespace ManagedOffice
{
    /// <summary>
    /// Wraps a Word Window, reporting whether it is active, giving its selection in a new owning
    /// wrapper, and moving focus to it.
    /// </summary>
    public class ManagedWindow : ManagedObject
    {
        public ManagedWindow(Window window, bool release, string tag = "")
            : base(window, release, tag)
        {
        }

        public Window ManagedObject => (Window)InnerObject;

        public bool Active => ManagedObject.Active;

        public ManagedSelection Selection
        {
            get
            {
                var selection = ManagedObject.Selection;
                // Null stays null, since the base constructor rejects a null object.
                return selection == null ? null : new ManagedSelection(selection, true);
            }
        }

        public void SetFocus()
        {
            ManagedObject.SetFocus();
        }
    }
}
