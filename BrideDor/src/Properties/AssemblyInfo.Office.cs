using System.Runtime.CompilerServices;

// Part 002 (BrideDor.Office) reads the document-type store of this assembly.
[assembly: InternalsVisibleTo("BrideDor.Office")]
