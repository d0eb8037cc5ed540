using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MelmeFen")]
[assembly: InternalsVisibleTo("BrideDor.Tests")]
