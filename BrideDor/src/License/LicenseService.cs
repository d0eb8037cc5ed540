/*
 * Stores a licence key file in a per-user folder and an all-users folder, and reads licence
 * details from it into static properties. WriteFile copies one stream to both locations. Reading
 * prefers the per-user copy and falls back to the all-users one. ParseKeyFile fills Version,
 * Product, seats, expiry, licensee and serial number from the file's General section, and takes
 * the raw key from its lines that start with #. CheckVersion then compares the licence Version
 * with MajorVersionNumber, which the host sets, and OnLicenseStatusChanged raises the shared
 * event.
 */
using log4net;
using System;
using System.IO;
using System.Linq;

namespace BrideDor.License
{
    public class LicenseService
    {
        #region Public Properties

        // ===========================================================================
        /// <summary>
        /// Event is fired if a valid license is installed
        /// </summary>
        // ===========================================================================
        public static event EventHandler LicenseStatusChanged;


        /// <summary>
        /// The host sets these; only MajorVersionNumber is read here, by CheckVersion.
        /// </summary>
        public static int MajorVersionNumber { get; set; }

        public static int MinorVersionNumber { get; set; }

        public static int BuildVersionNumber { get; set; }


        public static int RevisionVersionNumber { get; set; }

        // ===========================================================================
        /// <summary>
        /// Licensee Version (First Digit)
        /// </summary>
        // ===========================================================================
        public static int Version { get; private set; }

        // ===========================================================================
        /// <summary>
        /// Name of the Product
        /// </summary>
        // ===========================================================================
        public static string Product { get; private set; }

        // ===========================================================================
        /// <summary>
        /// Licensee is trial license
        /// </summary>
        // ===========================================================================
        public static bool IsTrial { get; set; }

        // ===========================================================================
        /// <summary>
        /// Licensee is expired trial license
        /// </summary>
        // ===========================================================================
        public static bool IsExpired { get; set; }

        // ===========================================================================
        /// <summary>
        /// Get or Sets SN (Serien Nummer) of the license key
        /// </summary>
        // ===========================================================================
        public static string LicenseSerialNumber { get; private set; }

        // ===========================================================================
        /// <summary>
        /// Get or Sets Name of the License
        /// </summary>
        // ===========================================================================
        public static string LicenseName { get; private set; }

        // ===========================================================================
        /// <summary>
        /// Get or Sets number of Seats
        /// </summary>
        // ===========================================================================
        public static int LicenseSeats { get; private set; }

        // ===========================================================================
        /// <summary>
        /// Get or Sets Expiration Date of the License
        /// </summary>
        // ===========================================================================
        public static DateTime LicenseExpirationDate { get; private set; }

        // ===========================================================================
        /// <summary>
        /// Get or Set the raw license key without the headers
        /// </summary>
        // ===========================================================================
        public static string LicenseKey { get; private set; }


        public static void OnLicenseStatusChanged(EventArgs e)
        {
            // The event is static, so the sender is always null and handlers must not rely on it.
            LicenseStatusChanged?.Invoke(null, e);
        }

        #endregion

        #region Private Methods

        static LicenseService()
        {
        }
        static readonly ILog _log = LogManager.GetLogger("LicenseService");

        static readonly string nameFile = "PWA_license.key";
        static readonly string moduleName = $"newpwa";
        /// <summary>
        /// Both folder paths end in a backslash, so the plain concatenation in WriteFile gives the
        /// same paths as _fileNameCurrent and _fileNameAll.
        /// </summary>
        static readonly string directoryAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + $@"\{moduleName}\";
        static readonly string directoryProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + $@"\{moduleName}\";
        static readonly string _fileNameCurrent = Path.Combine(directoryAppData, nameFile);
        static readonly string _fileNameAll = Path.Combine(directoryProgramData, nameFile);
        /// <summary>
        /// The stream must be seekable. It is rewound before each copy, so the second file gets the
        /// full content instead of nothing after the first copy has read it to the end. File.Create
        /// overwrites any existing key file in each folder.
        /// </summary>
        public static void WriteFile(Stream stream)
        {
            // Missing folders are created first, because File.Create does not create directories.
            if (!Directory.Exists(directoryProgramData))
            {
                Directory.CreateDirectory(directoryProgramData);
            }

            if (!Directory.Exists(directoryAppData))
            {
                Directory.CreateDirectory(directoryAppData);
            }

            var filenameCurrent = directoryAppData + nameFile;
            var filenameAll = directoryProgramData + nameFile;
            using (FileStream fileStream = File.Create(filenameCurrent))
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(fileStream);
            }

            using (FileStream fileStream = File.Create(filenameAll))
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(fileStream);
            }
        }
        private static bool ParseKeyFile()
        {
            var retval = true;
            try
            {
                // read out license key information.
                var fileName = GetKeyFileName();
                var iniFile = new IniFile(fileName, ";");

                const string dataSection = "General";

                // int.Parse throws on a missing Version or Seats value, since the default is an
                // empty string. The catch then returns false, and any properties assigned before
                // the failing line keep their new values.
                Version = int.Parse(iniFile.GetValue(dataSection, "Version", ""));
                Product = iniFile.GetValue(dataSection, "Product", "");
                LicenseKey = GetLicenseKey(fileName);
                LicenseSeats = int.Parse(iniFile.GetValue(dataSection, "Seats", ""));
                LicenseExpirationDate = DateTime.MinValue;
                // An empty or missing Expire means the licence never expires and is stored as
                // DateTime.MaxValue. Otherwise the value must match yyyy-MM-dd exactly, or parsing
                // throws and the method returns false.
                if (string.IsNullOrEmpty(iniFile.GetValue(dataSection, "Expire", "")))
                {
                    LicenseExpirationDate = DateTime.MaxValue;
                }
                else
                {
                    LicenseExpirationDate = DateTime.ParseExact(iniFile.GetValue(dataSection, "Expire", ""),
                        "yyyy-MM-dd", null);
                }
                LicenseName = iniFile.GetValue(dataSection, "Licensee", "");
                LicenseSerialNumber = iniFile.GetValue(dataSection, "KeyNo", "");
            }
            catch (Exception ex)
            {
                _log.Error($"Error on {nameof(ParseKeyFile)}", ex);
                retval = false;
            }

            return retval;
        }

        private static string GetKeyFileName()
        {
            // The per-user file wins whenever it exists. Otherwise the all-users path is returned
            // even if that file is missing too, and the failing read is then caught by
            // ParseKeyFile's try block.
            if (!File.Exists(_fileNameCurrent))
            {
                return _fileNameAll;
            }

            return _fileNameCurrent;
        }

        private static string GetLicenseKey(string filename)
        {

            // The key is taken from the lines that begin with #. With three such lines, #A, #B and
            // #C, the second-to-last gives B. TrimStart removes every leading #, and fewer than
            // two such lines give an empty key.
            var lines = File.ReadAllLines(filename).Where(x => x.StartsWith("#")).ToArray();
            if (lines.Length >= 2)
            {
                return lines[lines.Length - 2].TrimStart('#');
            }

            return string.Empty;
        }

        internal static bool CheckVersion()
        {
            // Only the major number is compared, so minor, build and revision never affect the
            // result. Version stays 0 until ParseKeyFile assigns it.
            if (Version != MajorVersionNumber)
                return false;
            else
                return true;

        }

        #endregion


    }
}
