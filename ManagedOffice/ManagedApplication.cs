/*
 * Wraps Word's Application COM object and hands out its selection, templates, command bars and COM
 * add-ins. Each one comes in a new wrapper built with release set to true. Wrappers are made on
 * every property read rather than cached, so each read gives the caller a fresh object;
 * ScreenUpdating passes straight through to Word.
 */
using Microsoft.Office.Interop.Word;

namespace ManagedOffice
{
    public class ManagedApplication : ManagedObject
    {
        public ManagedApplication(Application application, bool release, string tag = "")
            : base(application, release, tag)
        {
        }

        /// <summary>
        /// The Word application the add-in runs in; its start sets it with a wrapper that does not release.
        /// </summary>
        public static ManagedApplication Current { get; set; }

        public Application ManagedObject => (Application)InnerObject;

        public ManagedSelection Selection
        {
            get
            {
                var selection = ManagedObject.Selection;
                // A null selection gives null rather than a wrapper around nothing.
                return selection == null ? null : new ManagedSelection(selection, true);
            }
        }

        public bool ScreenUpdating
        {
            get => ManagedObject.ScreenUpdating;
            set => ManagedObject.ScreenUpdating = value;
        }

        public ManagedTemplates Templates => new ManagedTemplates(ManagedObject.Templates, true);

        public ManagedCommandBars CommandBars => new ManagedCommandBars(ManagedObject.CommandBars, true);

        public ManagedCOMAddIns COMAddIns => new ManagedCOMAddIns(ManagedObject.COMAddIns, true);
    }
}
