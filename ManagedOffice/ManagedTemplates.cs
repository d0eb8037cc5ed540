/*
 * Wraps Word's Templates collection and single Template objects. The collection reports its count
 * and hands out templates by index, each in a new owning wrapper, and a template exposes its Saved
 * flag and Save.
 */
using Microsoft.Office.Interop.Word;

namespace ManagedOffice
{
    public class ManagedTemplates : ManagedObject
    {
        public ManagedTemplates(Templates templates, bool release, string tag = "")
            : base(templates, release, tag)
        {
        }

        public Templates ManagedObject => (Templates)InnerObject;

        /// <summary>
        /// Valid indexes for the indexer run from 1 to Count.
        /// </summary>
        public int Count => ManagedObject.Count;

        /// <summary>
        /// A template by its 1-based index.
        /// </summary>
        public ManagedTemplate this[int index] => new ManagedTemplate(ManagedObject[index], true);
    }

    public class ManagedTemplate : ManagedObject
    {
        public ManagedTemplate(Template template, bool release, string tag = "")
            : base(template, release, tag)
        {
        }

        public Template ManagedObject => (Template)InnerObject;

        public bool Saved
        {
            get => ManagedObject.Saved;
            set => ManagedObject.Saved = value;
        }

        public void Save()
        {
            ManagedObject.Save();
        }
    }
}
