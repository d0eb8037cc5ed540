namespace BrideDor.Converters
{
    // This class is useful of when you need to have a binding that converts boolean data to an object e.g., visibility, colour etc.
    public class BooleanToObjectConverter : BooleanConverter<object>

    {
        public BooleanToObjectConverter()
            : base(null, null)
        { }
    }
}
