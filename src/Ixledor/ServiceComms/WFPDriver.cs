using Microsoft.Win32;

namespace Ixledor.ServiceComms
{
    public static class WFPDriver
    {
        /// <summary>
        /// A driver is installed when its service key exists.
        /// </summary>
        public static bool CheckWFPDriverInstalled(string driverPath)
        {
            using (RegistryKey key = Util.OpenDriverKey(driverPath))
            {
                return key != null;
            }
        }
    }
}
