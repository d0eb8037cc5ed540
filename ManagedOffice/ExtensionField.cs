using System.Runtime.CompilerServices;

namespace ManagedOffice
{
    /// <summary>
    /// A value attached to an object that has no room for it (an Office object, a VSTO collection).
    /// </summary>
    public class ExtensionField<TOwner, TValue> where TOwner : class
    {
        private readonly ConditionalWeakTable<TOwner, Box> _values = new ConditionalWeakTable<TOwner, Box>();

        public TValue GetValue(TOwner owner)
        {
            return _values.TryGetValue(owner, out var box) ? box.Value : default;
        }

        public void SetValue(TOwner owner, TValue value)
        {
            _values.GetOrCreateValue(owner).Value = value;
        }

        private class Box
        {
            public TValue Value;
        }
    }
}
