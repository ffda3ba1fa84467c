/*
 * A command-line helper for collecting and saving diagnostic logs; Main installs global exception
 * handlers, then either opens a save dialog on a new STA thread or runs the error-report form.
 * Saving a log stages dump and log files in a temporary folder under the user profile, adds driver
 * status, OS info, program data and a version string, and writes everything into one zip at the
 * chosen path. The message and error helpers share the static mainForm: when it has a window
 * handle they marshal the message box onto its thread with Invoke, otherwise they show it directly
 * on the calling thread.
 */
using System;
using System.Windows.Forms;
using Ixledor.ServiceComms;
using System.IO.Compression;
using System.IO;
using System.Management;
using System.Threading;
using Ionic.Zip;
using System.Text;
using GenerateLogs.Properties;
using Ixledor.Analytics;

namespace Ixledor.GenerateLogs
{
    public class Program
    {
        /// <summary>
        /// Parameterless delegate type used to cast anonymous methods so they can be passed to
        /// Control.Invoke.
        /// </summary>
        private delegate void MethodDelegate();
        private static object lockObj = new object();

        /// <summary>
        /// Target for marshalling message boxes; while it is null or has no handle, every helper
        /// below shows its box on the current thread instead.
        /// </summary>
        public static Form mainForm = null;

        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger
            (typeof(Program));
        /// <summary>
        /// Created once when the type is initialised and shared by ShowError and
        /// ShowErrorForException for event reporting.
        /// </summary>
        private static Reporter reporter = Reporter.GetDefaultReporter();

        /// <summary>
        /// Handles exceptions raised on a Windows Forms UI thread; it logs them as fatal first so
        /// the record exists even if showing the box fails.
        /// </summary>
        public static void ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            log.Fatal("ThreadException", e.Exception);

            if (mainForm == null || !mainForm.IsHandleCreated)
            {
                MessageBox.Show(e.Exception.ToString(), "ThreadException", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            mainForm.Invoke((MethodDelegate)delegate
            {
                MessageBox.Show(e.Exception.ToString(), "ThreadException", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            });
        }

        /// <summary>
        /// Handles exceptions that escape any thread; e.IsTerminating is printed in the caption so
        /// the user can see whether the process is about to end.
        /// </summary>
        public static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            log.Fatal("UnhandledException", e.ExceptionObject as Exception);

            // This is a workaround for a nasty bug.
            // See http://stackoverflow.com/questions/4996680/exception-never-ending-looping-when-plugins-exists-in-the-main-app-folder-s
            if (e.ExceptionObject is FileNotFoundException &&
                    e.ExceptionObject.ToString().Contains("BalloonNotification"))
                return;

            if (mainForm == null || !mainForm.IsHandleCreated)
            {
                // The direct path puts the short brand name in the caption, while the marshalled
                // path below uses an Error icon instead of a Warning one.
                MessageBox.Show(e.ExceptionObject.ToString(), Brand.GetBrand().NameShort + " UnhandledException: " + e.IsTerminating.ToString() + " : "
                    , MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            mainForm.Invoke((MethodDelegate)delegate
            {
                MessageBox.Show(e.ExceptionObject.ToString(), "UnhandledException: " + e.IsTerminating.ToString()
                    , MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            });
        }

        /// <summary>
        /// Must run before any form or control is created, because SetUnhandledExceptionMode throws
        /// once a window exists on the thread; Main calls it first for that reason.
        /// </summary>
        public static void Init()
        {
            CreatePid();

            // CatchException routes UI-thread exceptions to the ThreadException handler instead of
            // the default dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += new ThreadExceptionEventHandler(ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
        }

        /// <summary>
        /// Writes build version, user, domain and runtime version to the debug log; a failure here
        /// only warns the user and logs, so startup continues.
        /// </summary>
        private static void CreatePid()
        {
            try
            {
                log.Debug("Logic version: " + BuildProps.Props.thisMajorRev + "." + BuildProps.Props.thisMinorRev + "." + BuildProps.Props.thisBugFixRev + "." + BuildProps.Props.thisSVNRev);
                log.Debug("Username: " + (Environment.UserName != null ? Environment.UserName : "<null>")
                    + ", Domain: " + (Environment.UserDomainName != null ? Environment.UserDomainName : "<null>"));
                log.Debug(".NET Version: " + Environment.Version);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to create PID. Your .NET Framework might be missing or invalid. " +
                    "Please reinstall to resolve potential issues",
                    Brand.GetBrand().NameShort + " Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                log.Error("Unable to create PID: Corrupt .NET Framework", ex);
            }
        }

        /// <summary>
        /// Logs the text as a warning, then shows it as an information box on the form's thread
        /// when possible.
        /// </summary>
        public static void ShowMessage(log4net.ILog logger, string text, string caption)
        {
            logger.Warn("IPCMain - showMessage: " + text + ": " + caption);

            if (mainForm == null || !mainForm.IsHandleCreated)
            {
                MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            mainForm.Invoke((MethodDelegate)delegate
            {
                MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            });
        }

        /// <summary>
        /// Logs, reports and displays an error; the code appears in hex in the log and caption but
        /// as a decimal string in the report, e.g. code 0x1F gives "(0x1F)" on screen and "31" to
        /// the reporter.
        /// </summary>
        public static void ShowError(Errors res, string caption, log4net.ILog logger)
        {
            logger.Error("Error: " + "(" + res.errorText + ")" + " " + string.Format("(0x{0:X})", res.errorCode) + " : " + caption);

            reporter.ReportEvent("Error", res.errorCode.ToString(), res.errorText, Reporter.ReportSource.ThistleApp);

            if (mainForm == null || !mainForm.IsHandleCreated)
            {
                MessageBox.Show(res.errorText, Brand.GetBrand().NameShort + " " + string.Format("(0x{0:X})", res.errorCode) + " : " + caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            mainForm.Invoke((MethodDelegate)delegate
            {
                MessageBox.Show(res.errorText, Brand.GetBrand().NameShort + " " + string.Format("(0x{0:X})", res.errorCode) + " : " + caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            });
        }

        /// <summary>
        /// Same as ShowError but passes the exception to the logger so its stack trace is recorded.
        /// </summary>
        public static void ShowErrorForException(Errors res, string caption, log4net.ILog logger, Exception ex)
        {
            logger.Error("Error: " + "(" + res.errorText + ")" + " " + string.Format("(0x{0:X})", res.errorCode) + " : " + caption, ex);

            reporter.ReportEvent("Error", res.errorCode.ToString(), res.errorText, Reporter.ReportSource.ThistleApp);

            if (mainForm == null || !mainForm.IsHandleCreated)
            {
                MessageBox.Show(res.errorText, Brand.GetBrand().NameShort + " " + string.Format("(0x{0:X})", res.errorCode) + " : " + caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            mainForm.Invoke((MethodDelegate)delegate
            {
                MessageBox.Show(res.errorText, Brand.GetBrand().NameShort + " " + string.Format("(0x{0:X})", res.errorCode) + " : " + caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            });
        }

        /// <summary>
        /// Delegate cached across calls; each CreateLog still builds and starts a new thread from
        /// it.
        /// </summary>
        private static ThreadStart createLogThread = null;

        /// <summary>
        /// Creates a log.
        /// </summary>
        public static void CreateLog()
        {
            try
            {
                // Builds the delegate lazily on the first call only.
                if (createLogThread == null)
                {
                    createLogThread = new ThreadStart(StartSaveFileDialog);
                }

                // The thread is a foreground thread by default, so the process stays alive after
                // Main returns until the dialog and log generation finish.
                Thread NewThread = new Thread(createLogThread);
                // SaveFileDialog needs a single-threaded apartment, so the thread must be set to
                // STA before Start.
                NewThread.SetApartmentState(ApartmentState.STA);
                NewThread.Start();
            }
            catch (Exception ex)
            {
                Errors err = new Errors();
                err.errorText = "Unable to save a log at this time, please try again later. (0xD3ADC0DE)";
                err.errorCode = 0xCF10C002;
                ShowErrorForException(err, "GeneratingLogThread", log, ex);
            }
        }

        /// <summary>
        /// Entry point.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        [STAThread]
        public static void Main(string[] args)
        {
            Init();

            // Only the first argument is examined; with no arguments or an unknown one, Main
            // returns after Init and does nothing else.
            if (args.Length > 0 && args[0] == "-log")
            {
                CreateLog();
            }

            if (args.Length > 0 && args[0] == "-sendError")
            {
                SendErrorReport();
            }
        }

        /// <summary>
        /// Turns text into UTF-8, deflates it, XORs every compressed byte with a fixed constant and
        /// returns the result as base64; a reader reverses it by base64-decoding, XORing with the
        /// same constant (XOR twice restores each byte) and inflating.
        /// </summary>
        private static string myCompress(string strCompress)
        {
            byte[] abRawData = new UTF8Encoding().GetBytes(strCompress);
            string strCompressed = string.Empty;

            using (MemoryStream mStream = new MemoryStream())
            {
                // leaveOpen is true so closing the deflate stream flushes its final block without
                // disposing mStream, which is still read afterwards.
                using (DeflateStream dStream = new DeflateStream(mStream, CompressionMode.Compress, true))
                {
                    dStream.Write(abRawData, 0, abRawData.Length);
                    // Closing before reading is required; without it the last compressed block
                    // would not yet be in mStream and the data would be truncated.
                    dStream.Close();
                    byte[] abCompressedData = new byte[mStream.Length];
                    mStream.Seek(0, SeekOrigin.Begin);
                    mStream.Read(abCompressedData, 0, (int)mStream.Length);

                    // obfuscate compressed stream
                    for (int i = 0; i < abCompressedData.Length; i++)
                    {
                        abCompressedData[i] = (byte)(abCompressedData[i] ^ 0x98);
                    }

                    // Base64 keeps the binary result usable as text for a zip entry; every 3 bytes
                    // become 4 characters.
                    strCompressed = Convert.ToBase64String(abCompressedData);
                }
            }

            return strCompressed;
        }

        /// <summary>
        /// Generates a log file.
        /// </summary>
        /// <param name="logFileName">The name of the file to save the result to.</param>
        /// <returns>True on success, false otherwise.</returns>
        public static bool generateLogFile(string logFileName)
        {
            TempGUI tempGUI = new TempGUI("Creating Log");

            IxledorNOWServiceClient.IxledorWCFClient wcfClient = new IxledorNOWServiceClient.IxledorWCFClient();

            try
            {
                string programData = Directories.RootData;
                string userProfile = Environment.GetEnvironmentVariable("userProfile");
                string pfLogFile = userProfile + @"\ixledorlog.txt";

                // Temporary staging folder; everything written here ends up at the root of the zip
                // and the folder is deleted once the zip is saved.
                string dumpDir = userProfile + @"\Ixledor_Dump";
                Directory.CreateDirectory(dumpDir);

                tempGUI.Show();
                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.SetStatusText("Packaging log, please wait..."); });
                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.LogGenerationProgress(1); });

                CompAndSave cs = new CompAndSave();
                cs.saveProcDumpLog(dumpDir);

                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.LogGenerationProgress(2); });

                try
                {
                    // A failed service call is only logged, so logs can still be collected when
                    // the service is not reachable.
                    wcfClient.GetDumpLog(dumpDir);
                }
                catch (Exception e)
                {
                    log.Error("WCF getDumpCall has failed", e);
                }

                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.LogGenerationProgress(3); });

                // Each package call writes into dumpDir, so they must finish before the folder is
                // added to the zip further down.
                LogComp logComp = new LogComp();

                logComp.packageAppLog(dumpDir);

                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.LogGenerationProgress(5); });

                logComp.packageIconLog(dumpDir);

                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.LogGenerationProgress(6); });

                logComp.packageNamingLog(dumpDir);

                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.LogGenerationProgress(7); });

                logComp.packageDriverLog(dumpDir);

                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.LogGenerationProgress(8); });

                // Text built here gets one line per .sys file in the install folder: its path,
                // each status word from Util.GetDriverStatus and then 1 or 0 for whether the WFP
                // check passes, e.g. "<path> <status> 1".
                string driverStatus = "Driver Status: \r\n";
                driverStatus += DateTime.Now.ToLongTimeString() + "\r\n";

                // Check if WFP driver exists
                try
                {
                    string[] fileList = Directory.GetFiles(Directories.Install, "*.sys");

                    foreach (string filePath in fileList)
                    {
                        try
                        {
                            driverStatus += filePath;

                            foreach (string status in Util.GetDriverStatus(filePath))
                            {
                                driverStatus += " " + status;
                            }

                            driverStatus += " " + (WFPDriver.CheckWFPDriverInstalled(filePath) ? 1 : 0);
                            driverStatus += "\r\n";
                        }
                        catch (Exception) { }

                    }
                }
                catch (Exception) { }


                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.LogGenerationProgress(11); });

                tempGUI.Invoke((MethodDelegate)delegate
                { tempGUI.LogGenerationProgress(12); });

                using (ZipFile zip = new ZipFile())
                {
                    try
                    {
                        // Unlike the other entries, the driver status is stored compressed, XORed
                        // and base64-encoded rather than as plain text.
                        zip.AddEntry("DriverStatus.txt", myCompress(driverStatus));
                    }
                    catch (Exception ex)
                    {
                        log.Error("Could not create logfilestream", ex);
                    }

                    tempGUI.Invoke((MethodDelegate)delegate
                    { tempGUI.LogGenerationProgress(13); });

                    // Add system info.
                    try
                    {
                        // The result combines OS family and bitness, e.g. Windows 7 on a 64-bit
                        // system gives "Seven_64bit" and an unrecognised 32-bit system gives
                        // "Other_32bit".
                        string osInfo = string.Empty;

                        if (BuildProps.IsWin7())
                        {
                            osInfo += "Seven";
                        }
                        else if (BuildProps.IsVista())
                        {
                            osInfo += "Vista";
                        }
                        else if (BuildProps.IsXP())
                        {
                            osInfo += "XP";
                        }
                        else
                        {
                            osInfo += "Other";
                        }

                        if (BuildProps.Is32BitOperatingSystem)
                        {
                            osInfo += "_32bit";
                        }
                        else if (BuildProps.Is64BitOperatingSystem)
                        {
                            osInfo += "_64bit";
                        }
                        else
                        {
                            osInfo += "_unknown";
                        }

                        zip.AddEntry("SystemInfo.txt", osInfo);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Could not create logfilestream", ex);
                    }

                    tempGUI.Invoke((MethodDelegate)delegate
                    { tempGUI.LogGenerationProgress(14); });

                    try
                    {
                        // An empty directory name in the archive places the dump folder's contents
                        // at the zip root.
                        zip.AddDirectory(dumpDir, "");
                    }
                    catch (Exception ex)
                    {
                        log.Error("Could not create logfilestream", ex);
                    }

                    tempGUI.Invoke((MethodDelegate)delegate
                    { tempGUI.LogGenerationProgress(15); });

                    try
                    {
                        zip.AddDirectory(programData, "ProgramData");
                    }
                    catch (Exception ex)
                    {
                        log.Error("Could not create logfilestream", ex);
                    }

                    tempGUI.Invoke((MethodDelegate)delegate
                    { tempGUI.LogGenerationProgress(16); });

                    try
                    {
                        if (File.Exists(pfLogFile))
                        {
                            // The file is stored as "ixledorlog" with no extension, and only when
                            // it exists.
                            zip.AddFile(pfLogFile, "ixledorlog");
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("Could not create logfilestream", ex);
                    }

                    tempGUI.Invoke((MethodDelegate)delegate
                    { tempGUI.LogGenerationProgress(17); });

                    tempGUI.Invoke((MethodDelegate)delegate
                    { tempGUI.LogGenerationProgress(18); });

                    try
                    {
                        // Add version number.
                        zip.AddEntry("version_number.txt", BuildProps.Props.FullVersionStr);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Could not create logfilestream", ex);
                    }

                    tempGUI.Invoke((MethodDelegate)delegate
                    { tempGUI.LogGenerationProgress(19); });

                    // Not wrapped in its own try: a save failure skips cleanup and the true return
                    // and reaches the outer catch.
                    zip.Save(logFileName);

                    // Closing here normally leaves the form without a handle, so the finally block
                    // only closes it when an exception skipped this line.
                    tempGUI.Invoke((MethodDelegate)delegate
                    { tempGUI.Close(); });
                }

                try
                {
                    // Cleanup
                    log.Debug("Removing temp log dump directory, logPath: " + dumpDir);
                    // Recursive delete; a failure is logged but the method still reports success
                    // because the zip has already been saved.
                    Directory.Delete(dumpDir, true);
                }
                catch (Exception ex)
                {
                    log.Error("Unable to delete dump directory", ex);
                }

                return true;
            }
            catch (Exception e)
            {
                log.Error("Could not create logfilestream", e);
                Console.WriteLine(e.ToString());
            }
            finally
            {
                // Runs on both success and failure paths, so the status window does not stay open
                // after an error.
                if (tempGUI != null && tempGUI.IsHandleCreated)
                    tempGUI.Invoke((MethodDelegate)delegate { tempGUI.Close(); });
            }

            return false;
        }

        /// <summary>
        /// Runs the error report form.
        /// </summary>
        public static void SendErrorReport()
        {
            // Both calls must come before the first window is created;
            // SetCompatibleTextRenderingDefault throws if a window already exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ErrorReport());

        }

        /// <summary>
        /// Runs on the STA thread started by CreateLog; it asks for a destination, generates the
        /// log and reports the outcome.
        /// </summary>
        private static void StartSaveFileDialog()
        {
            try
            {
                var dlgSaveFile = new SaveFileDialog();

                dlgSaveFile.DefaultExt = "zip";
                dlgSaveFile.Filter = "zip|*.zip";

                // Suggested name strips spaces from the brand name, e.g. "Acme Tool" with user
                // "sam" gives "AcmeTool_log_sam.zip".
                dlgSaveFile.FileName = Brand.GetBrand().NameShort.Replace(" ", string.Empty) + "_log_" + Environment.UserName + ".zip";

                var result = dlgSaveFile.ShowDialog();

                switch (result)
                {
                    case DialogResult.OK:
                    case DialogResult.Yes:
                        // A false result is turned into an exception so it reaches the same error
                        // display as any other failure below.
                        if (!generateLogFile(dlgSaveFile.FileName))
                        {
                            throw new Exception("Could not generate Log File");
                        }
                        else
                        {
                            ShowMessage(log, "Log saved to: " + dlgSaveFile.FileName, "Save Log");
                            // The /select switch opens the folder in Explorer with the saved zip
                            // highlighted.
                            System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + dlgSaveFile.FileName + "\"");
                        }

                        break;
                    // Cancel or any other dialog result leaves without generating anything.
                    default:
                        break;
                }
            }

            catch (Exception e)
            {
                Errors res = new Errors();
                res.errorText = "Unable to save a log at this time, please try again later. (0xD3ADC0DE)";
                res.errorCode = 0xCF10C002;
                ShowErrorForException(res, "GeneratingLogThread", log, e);
            }
        }
    }
}
