using System;
using System.IO;
using Microsoft.Win32;

namespace Ixledor.ServiceComms
{
    public static class Util
    {
        /// <summary>
        /// The Start and Type values of the driver's service key; none when there is no key.
        /// </summary>
        public static string[] GetDriverStatus(string driverPath)
        {
            using (RegistryKey key = OpenDriverKey(driverPath))
            {
                if (key == null)
                {
                    return new string[0];
                }

                return new string[] { Convert.ToString(key.GetValue("Start")), Convert.ToString(key.GetValue("Type")) };
            }
        }

        /// <summary>
        /// Opens HKLM\SYSTEM\CurrentControlSet\Services\name, where a.sys has the name a; null when
        /// the key does not exist.
        /// </summary>
        internal static RegistryKey OpenDriverKey(string driverPath)
        {
            return Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + Path.GetFileNameWithoutExtension(driverPath));
        }
    }
}
