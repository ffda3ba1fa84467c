/*
 * Holds one shared instance that splits the assembly's four-part version into fields. Static
 * checks compare Environment.OSVersion against fixed Windows NT version numbers and report the OS
 * bitness.
 */
using System;

namespace Ixledor.ServiceComms
{
    /// <summary>
    /// The version of this build, read from the assembly's version, and the system it runs on.
    /// </summary>
    public class BuildProps
    {
        /// <summary>
        /// Built once, when the type is first used, from the version of the assembly that contains
        /// this class.
        /// </summary>
        public static readonly BuildProps Props = new BuildProps(typeof(BuildProps).Assembly.GetName().Version);

        public readonly int thisMajorRev;
        public readonly int thisMinorRev;
        public readonly int thisBugFixRev;
        public readonly int thisSVNRev;
        public readonly string FullVersionStr;

        private BuildProps(Version version)
        {
            thisMajorRev = version.Major;
            thisMinorRev = version.Minor;
            // Version.Build is the third part and Revision the fourth. For example, 2.1.5.1234
            // gives 2, 1, 5 and 1234, and FullVersionStr "2.1.5.1234".
            thisBugFixRev = version.Build;
            thisSVNRev = version.Revision;
            FullVersionStr = version.ToString();
        }

        public static bool IsXP()
        {
            // 5.1 is 32-bit XP, and 5.2 is XP x64 and Server 2003. Both count as XP here.
            return IsWindows(5, 1) || IsWindows(5, 2);
        }

        public static bool IsVista()
        {
            return IsWindows(6, 0);
        }

        public static bool IsWin7()
        {
            return IsWindows(6, 1);
        }

        public static bool Is32BitOperatingSystem
        {
            get { return !Environment.Is64BitOperatingSystem; }
        }

        public static bool Is64BitOperatingSystem
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        private static bool IsWindows(int major, int minor)
        {
            OperatingSystem os = Environment.OSVersion;
            // On any platform other than Win32NT, this returns false for every pair, so all three
            // checks are false.
            return os.Platform == PlatformID.Win32NT && os.Version.Major == major && os.Version.Minor == minor;
        }
    }
}
