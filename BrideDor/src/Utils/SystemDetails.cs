/*
 * Gathers environment details for a log. The constructor stores the Office and add-in versions and
 * the build, and it copies the description of each loaded COM add-in. Log then writes these lines
 * together with the process bitness and the VSTO runtime versions, which it reads from four
 * registry locations at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using ManagedOffice;
using Microsoft.Win32;
using PRITENOOfficeMonitor;

namespace BrideDor.Utils
{
    public class SystemDetails
    {
        /// <summary>
        /// Each add-in wrapper is disposed as soon as its Description is read, so the instance
        /// keeps only strings and no COM references.
        /// </summary>
        public SystemDetails(string officeVersion, string addInVersion, string build, ManagedCOMAddIns comAddIns)
        {
            OfficeVersion = officeVersion;
            AddInVersion = addInVersion;
            Build = build;
            var others = new List<string>();
            foreach (var addin in comAddIns)
            {
                using (addin)
                {
                    others.Add(addin.Description);
                }
            }

            COMAddIns = others;
        }

        public string OfficeVersion { get; }
        public string AddInVersion { get; }
        public string Build { get; }
        public IReadOnlyList<string> COMAddIns { get; }

        public void Log(ILog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            log.Info($"Word Version = {OfficeVersion}");

            // IntPtr.Size is 8 in a 64-bit process, so this logs the bitness of the host process,
            // not of the operating system.
            if (IntPtr.Size == 8)
            {
                log.Info($"64-bit");
            }
            else
            {
                log.Info($"32-bit");
            }

            log.Info($"VSTO version = {GetVSTOVersion()}");
            log.Info($"PWA Version = {AddInVersion}");
            log.Info($"Listing other add-ins");

            if (COMAddIns != null)
            {
                foreach (var addin in COMAddIns)
                {
                    log.Info(addin);
                }
            }

            // The build line is written only when Build has content.
            if (!string.IsNullOrEmpty(Build))
            {
                log.Info($"Build = {Build}");
            }
        }

        /// <summary>
        /// Opens the key under HKLM or HKCU. It returns true only when the key exists and the named
        /// value is not null. Any exception is logged and reported as a missing value, so callers
        /// never see registry errors.
        /// </summary>
        private static bool HasValue(string path, string keyName, bool localMachine, out object value)
        {
            try
            {
                using (RegistryKey key = localMachine ? Registry.LocalMachine.OpenSubKey(path) : Registry.CurrentUser.OpenSubKey(path))
                {
                if (key != null)
                {
                    var val = key.GetValue(keyName);
                    value = val;
                    return val != null;
                }
                }

                value = null;
                return false;
            }
            catch (Exception e)
            {
                GlobalExceptionHandler.LogError(e);
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Each location where a version is found adds one labelled entry, and the entries are
        /// joined with " - ". For example, if v4 holds a and v4R holds b, the result is "a in
        /// location 1 (...) - b in location 2 (...)". If no location holds a version, the result is
        /// "Unknown VSTO version".
        /// </summary>
        private static string GetVSTOVersion()
        {
            var versions = new List<string>();
            try
            {
                if (HasValue(@"SOFTWARE\Microsoft\VSTO Runtime Setup\v4", "Version", true, out var version))
                {
                    versions.Add($"{version} in location 1 (32-bit, VSTO installed from Office 2010 installation)");
                }
                if (HasValue(@"SOFTWARE\Microsoft\VSTO Runtime Setup\v4R", "Version", true, out version))
                {
                    versions.Add($"{version} in location 2 (32-bit, VSTO installed from redistributable)");
                }

                if (HasValue(@"SOFTWARE\Wow6432Node\Microsoft\VSTO Runtime Setup\v4", "Version", true, out version))
                {
                    versions.Add($"{version} in location 3 (64-bit, VSTO installed from Office 2010 installation)");
                }
                if (HasValue(@"SOFTWARE\Wow6432Node\Microsoft\VSTO Runtime Setup\v4R", "Version", true, out version))
                {
                    versions.Add($"{version} in location 4 (64-bit, VSTO installed from redistributable)");
                }
            }
            catch (Exception)
            {
                versions.Add("Error getting vsto version");
            }

            if (!versions.Any())
            {
                versions.Add("Unknown VSTO version");
            }

            return string.Join(" - ", versions);
        }
    }
}
