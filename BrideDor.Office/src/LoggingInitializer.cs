/*
 * Configures log4net once per process, on the first call to EnsureInitialized; later calls only
 * replace the stored assembly and reuse the cached result.
 */
using PRITENOOfficeMonitor;
using log4net;
using System;
using System.IO;
using System.Reflection;

namespace BrideDor
{
    public static class LoggingInitializer
    {
        /// <summary>
        /// ConfigureLog4Net catches its own errors, so a failed attempt is cached as false and
        /// never retried.
        /// </summary>
        private static readonly Lazy<bool> _configured = new Lazy<bool>(ConfigureLog4Net);
        private static Assembly _addInAssembly;

        public static void EnsureInitialized(Assembly addInAssembly)
        {
            _addInAssembly = addInAssembly;
            _ = _configured.Value;
        }

        private static bool ConfigureLog4Net()
        {
            try
            {
                // Ensure we get the log4net configuration
                var configPath = _addInAssembly.ManifestModule.Name + ".config";
                // The config name is first looked up relative to the current directory, then under
                // Program Files\PRITENO\PRITENO; if neither exists, log4net falls back to its
                // default XML configuration.
                if (!File.Exists(configPath))
                    configPath = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "PRITENO"), "PRITENO"), configPath);

                //Configure log4Net
                if (!File.Exists(configPath))
                    log4net.Config.XmlConfigurator.Configure();
                else
                    log4net.Config.XmlConfigurator.Configure(new FileInfo(configPath));
            }
            catch (Exception exception)
            {
                GlobalExceptionHandler.LogError(exception);
                return false;
            }

            return true;
        }
    }
}
