using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using VistaGlazz.Business;

namespace VistaGlazz.Utilities
{
    /// <summary>
    /// Helpers shared by the program and its diagnostic.
    /// </summary>
    public static class CommonUtilities
    {
        #region Native Methods

        [DllImport("kernel32.dll")]
        private static extern bool GetProductInfo(int osMajorVersion, int osMinorVersion, int spMajorVersion, int spMinorVersion, out int productType);

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value that indicates whether the operating system is 64-bit.
        /// </summary>
        public static bool IsSystem64Bit
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the SHA1 hash as upper-case hex pairs joined by "-", such as "C4-1B-96-...".
        /// </summary>
        public static string ComputeSha1Hash(byte[] data)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(data));
            }
        }

        /// <summary>
        /// Returns the supported Windows edition this program runs on: Windows NT 6.0 build 6000
        /// (RTM) or 6001 (SP1), of the machine's bitness. Anything else is Unsupported.
        /// </summary>
        public static OSVersion DetermineOS()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT || os.Version.Major != 6 || os.Version.Minor != 0)
                return OSVersion.Unsupported;
            switch (os.Version.Build)
            {
                case 6000:
                    return IsSystem64Bit ? OSVersion.Vista64RTM : OSVersion.Vista32RTM;
                case 6001:
                    return IsSystem64Bit ? OSVersion.Vista64SP1 : OSVersion.Vista32SP1;
                default:
                    return OSVersion.Unsupported;
            }
        }

        /// <summary>
        /// Frees a file in use by restarting the theme service, which holds the theme files, then
        /// deletes it if tryDelete is set.
        /// </summary>
        public static void FixAndCleanFile(string path, bool tryDelete)
        {
            if (FileInUse(path))
                RestartThemeService();
            if (tryDelete)
                File.Delete(path);
        }

        /// <summary>
        /// Gets a value that indicates whether the file exists and can't be opened for exclusive
        /// access. A missing file is not in use.
        /// </summary>
        public static bool FileInUse(string path)
        {
            if (!File.Exists(path))
                return false;
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the description given to the enum member, or its name if it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(
                value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute));
            return description == null ? value.ToString() : description.Description;
        }

        /// <summary>
        /// Returns the Windows product type from GetProductInfo on Windows 6.0 and later, and -1
        /// on any other system.
        /// </summary>
        public static int GetOSEdition()
        {
            OperatingSystem os = Environment.OSVersion;
            int edition;
            if (os.Platform != PlatformID.Win32NT || os.Version.Major < 6
                || !GetProductInfo(os.Version.Major, os.Version.Minor, os.Version.MajorRevision, os.Version.MinorRevision, out edition))
                return -1;
            return edition;
        }

        /// <summary>
        /// Returns the version of the VistaGlazz assembly.
        /// </summary>
        public static Version GetProgramVersion()
        {
            return typeof(CommonUtilities).Assembly.GetName().Version;
        }

        /// <summary>
        /// Stops and starts the Windows theme service, waiting for each, so that it lets go of the
        /// theme files.
        /// </summary>
        public static void RestartThemeService()
        {
            RunNet("stop Themes");
            RunNet("start Themes");
        }

        #endregion

        #region Private Methods

        private static void RunNet(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("net", arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process net = Process.Start(info))
            {
                net.WaitForExit();
            }
        }

        #endregion
    }
}
