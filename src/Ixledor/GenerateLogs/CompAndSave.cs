using System;
using System.Diagnostics;
using System.IO;

namespace Ixledor.GenerateLogs
{
    public class CompAndSave
    {
        /// <summary>
        /// Writes the running processes, one a line with id, name and memory, to processes.txt in
        /// the dump folder.
        /// </summary>
        public void saveProcDumpLog(string dumpDir)
        {
            using (StreamWriter writer = new StreamWriter(dumpDir + @"\processes.txt"))
            {
                foreach (Process process in Process.GetProcesses())
                {
                    try
                    {
                        writer.WriteLine(process.Id + " " + process.ProcessName + " " + process.WorkingSet64);
                    }
                    catch (InvalidOperationException)
                    {
                        // The process ended while the list was read.
                    }
                }
            }
        }
    }
}
