using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace BrideDor.Tests
{
    /// <summary>
    /// The app-data folders of the whole test run, set before any test: a fresh temporary folder, so that no test reads
    /// or writes the user's own settings, stores or caches. Under Mono the local app-data folder is $XDG_DATA_HOME and
    /// the roaming one $XDG_CONFIG_HOME.
    /// </summary>
    internal static class TestAppData
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void UseFreshFolders()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "roaming"));
            // xunit runs the tests in an AppDomain of their own; the folder goes when it is unloaded.
            AppDomain.CurrentDomain.DomainUnload += (s, e) =>
            {
                if (Directory.Exists(Folder))
                    Directory.Delete(Folder, true);
            };
        }
    }
}
