/// <summary>Used by the Aspects so that we can see if the 
/// weaving has been done.</summary>
internal class BrideDor_ProcessedByFody
{
    internal const string FodyVersion = "6.6.0.0";
    
    internal const string PropertyChanged = "3.4.0.0";
    
    internal const string Equals = "4.0.2.0";
    
    internal const string MethodBoundaryAspect = "2.0.145.0";

    internal const string Resourcer = "1.8.0.0";
}
