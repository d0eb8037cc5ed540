using System;
using System.Diagnostics;

namespace ManagedOffice
{
    /// <summary>
    /// The Office program the add-in runs in, read from the host process.
    /// </summary>
    public static class OfficeVersion
    {
        private static readonly Lazy<Process> HostProcess = new Lazy<Process>(Process.GetCurrentProcess);

        private static readonly Lazy<Version> HostVersion = new Lazy<Version>(() =>
        {
            var info = HostProcess.Value.MainModule.FileVersionInfo;
            return new Version(info.FileMajorPart, info.FileMinorPart);
        });

        public static Version Version => HostVersion.Value;

        /// <summary>
        /// Office 2010 is version 14.
        /// </summary>
        public static bool Is2010OrNewer => Version.Major >= 14;

        public static bool IsOutlook =>
            string.Equals(HostProcess.Value.ProcessName, "OUTLOOK", StringComparison.OrdinalIgnoreCase);
    }
}
