/*
 * Wraps Word's Tables collection so that it can be disposed, exposing only how many tables it
 * holds.
 */
using Microsoft.Office.Interop.Word;

namespace ManagedOffice
{
    public class ManagedTables : ManagedObject
    {
        public ManagedTables(Tables tables, bool release, string tag = "")
            : base(tables, release, tag)
        {
        }

        public Tables ManagedObject => (Tables)InnerObject;

        public int Count => ManagedObject.Count;
    }
}
