/*
 * Collects details about the Office host and the add-in for the log. The constructor stores the
 * version strings and the descriptions of connected COM add-ins, disposing each add-in wrapper as
 * it goes. Log writes these together with the process bitness and a VSTO runtime version. That
 * version is read from four HKLM registry locations through HasValue.
 */
using log4net;
using ManagedOffice;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using PRITENOOfficeMonitor;

namespace BrideDor.Utils
{
    public class SystemDetails
    {
        public SystemDetails(string officeVersion, string addInVersion, string build, ManagedCOMAddIns comAddIns)
        {
            OfficeVersion = officeVersion;
            AddInVersion = addInVersion;
            Build = build;

            var comAddInList = new List<string>();
            foreach (ManagedCOMAddIn comAddIn in comAddIns)
            {
                // Each wrapper is disposed after reading, whether or not it is listed.
                using (comAddIn)
                {
                    // Only add-ins whose Connect flag is true are listed.
                    if (comAddIn.Connect)
                        comAddInList.Add(comAddIn.Description);
                }
            }

            COMAddIns = comAddInList;
        }

        public string OfficeVersion { get; }
        public string AddInVersion { get; }
        public string Build { get; }
        public IReadOnlyList<string> COMAddIns { get; }

        public void Log(ILog log)
        {
            if (log == null)
                throw new ArgumentNullException("log");

            log.Info("Word Version = " + OfficeVersion);
            // A pointer size of 8 bytes means a 64-bit process.
            if (IntPtr.Size == 8)
            {
                log.Info("64-bit");
            }
            else
            {
                log.Info("32-bit");
            }

            // This information is to help us track down problems with VS Tools for Office, including the Cached attribute
            // Look for vstor40runtime.dll, Microsoft.VisualStudio.Tools.Applications.Runtime.dll and Microsoft.VisualStudio.Tools.Applications.Serialization.dll
            log.Info("VSTO version = " + GetVSTOVersion());
            log.Info("PRITENO Version = " + AddInVersion);

            log.Info("Listing other add-ins");
            if (COMAddIns != null)
            {
                foreach (string s in COMAddIns)
                {
                    log.Info(s);
                }
            }

            // The build line is written only when a build string was given.
            if (!string.IsNullOrEmpty(Build))
                log.Info("Build = " + Build);
        }

        /// <summary>
        /// Find if a registry key value exists.
        /// </summary>
        /// <param name="path">registry path</param>
        /// <param name="localMachine">checking in current user or local machine</param>
        /// <returns>true/false</returns>
        private static bool HasValue(string path, string keyName, bool localMachine, out Object value)
        {
            try
            {
                // OpenSubKey returns null when the key is missing, which leads to false with a
                // null value.
                using (RegistryKey rk =
                  localMachine
                  ? Registry.LocalMachine.OpenSubKey(path)
                  : Registry.CurrentUser.OpenSubKey(path))

                if (rk != null)
                {
                    object o = rk.GetValue(keyName);
                    value = o;
                    // True only when the named value exists; value is set on every path, including
                    // the catch.
                    return o != null;
                }
                else
                {
                    value = null;
                    return false;
                }
            }
            catch (Exception e)
            {
                // Registry errors are logged and treated as the value being absent.
                GlobalExceptionHandler.LogError(e);
                value = null;
                return false;
            }
        }

        private static string GetVSTOVersion()
        {
            var results = new List<string>();
            try
            {
                object ret;
                // Each of the four locations is checked independently, and every one found is
                // added.
                if (HasValue(@"SOFTWARE\Microsoft\VSTO Runtime Setup\v4", "Version", true, out ret))
                    results.Add(ret?.ToString() + " in location 1 (32-bit, VSTO installed from Office 2010 installation)");
                if (HasValue(@"SOFTWARE\Microsoft\VSTO Runtime Setup\v4R", "Version", true, out ret))
                    results.Add(ret?.ToString() + " in location 2 (32-bit, VSTO installed from redistributable)");
                if (HasValue(@"SOFTWARE\Wow6432Node\Microsoft\VSTO Runtime Setup\v4", "Version", true, out ret))
                    results.Add(ret?.ToString() + " in location 3 (64-bit, VSTO installed from Office 2010 installation)");
                if (HasValue(@"SOFTWARE\Wow6432Node\Microsoft\VSTO Runtime Setup\v4R", "Version", true, out ret))
                    results.Add(ret?.ToString() + " in location 4 (64-bit, VSTO installed from redistributable)");
            }
            catch (Exception)
            {
                // This text is added after any versions found before the error.
                results.Add("Error getting vsto version");
            }
            // For example, finding locations 1 and 3 gives "X in location 1 (...) - Y in location
            // 3 (...)"; finding none gives a single "Unknown VSTO version".
            if (!results.Any())
                results.Add("Unknown VSTO version");
            return string.Join(" - ", results);
        }
    }
}
