using System;

namespace Ixledor.ServiceComms
{
    /// <summary>
    /// The product's folders, read from the environment on each use.
    /// </summary>
    public static class Directories
    {
        public static string RootData
        {
            get { return Environment.GetEnvironmentVariable("ProgramData") + @"\Ixledor"; }
        }

        public static string Install
        {
            get { return Environment.GetEnvironmentVariable("ProgramFiles") + @"\Ixledor"; }
        }
    }
}
