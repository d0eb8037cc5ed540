// Stand-in for the host: the assembly that carries the host stand-ins reports a version, as the VSTO runtime does.
using System.Reflection;

[assembly: AssemblyInformationalVersion("10.0.0-host-stand-in")]
