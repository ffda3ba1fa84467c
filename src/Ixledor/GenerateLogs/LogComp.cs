/*
 * Each public method copies one fixed log name from APPDATA\Ixledor into the given dump folder,
 * all through packageLog.
 */
using System;
using System.IO;

namespace Ixledor.GenerateLogs
{
    /// <summary>
    /// Copies the product's logs from its per-user folder into the dump folder; a log that is not
    /// there is skipped.
    /// </summary>
    public class LogComp
    {
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger
            (typeof(LogComp));

        public void packageAppLog(string dumpDir)
        {
            packageLog("app.log", dumpDir);
        }

        public void packageIconLog(string dumpDir)
        {
            packageLog("icon.log", dumpDir);
        }

        public void packageNamingLog(string dumpDir)
        {
            packageLog("naming.log", dumpDir);
        }

        public void packageDriverLog(string dumpDir)
        {
            packageLog("driver.log", dumpDir);
        }

        private void packageLog(string logName, string dumpDir)
        {
            string logFile = Environment.GetEnvironmentVariable("APPDATA") + @"\Ixledor\" + logName;

            if (!File.Exists(logFile))
            {
                log.Debug("No log to package: " + logFile);
                return;
            }

            // The copy keeps the log's name and overwrites a file of that name already in the dump
            // folder. It throws if dumpDir does not exist.
            File.Copy(logFile, dumpDir + @"\" + logName, true);
        }
    }
}
