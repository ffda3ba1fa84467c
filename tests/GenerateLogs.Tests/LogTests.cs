/*
 * Tests log generation and the driver registry lookups. Each test works in its own temporary
 * folder tree. Environment variables point the product's folders into that tree, and the driver's
 * service key is removed after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;
using Ixledor.GenerateLogs;
using Ixledor.ServiceComms;
using Microsoft.Win32;
using Xunit;

// The tests share the environment, the registry and the analytics address.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GenerateLogs.Tests
{
    public class LogTests : IDisposable
    {
        /// <summary>
        /// The key name ixledortest matches the file name, without extension, of the
        /// ixledortest.sys files the tests write. That is the name Util.OpenDriverKey opens.
        /// </summary>
        private const string DriverKey = @"SYSTEM\CurrentControlSet\Services\ixledortest";
        /// <summary>
        /// Each test gets a fresh instance, so the GUID gives each test its own folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "GenerateLogsTests" + Guid.NewGuid().ToString("N"));

        public LogTests()
        {
            // Creates the folders that the redirected user profile, ProgramData, ProgramFiles and
            // APPDATA variables point at. The code under test reads these variables on each use.
            foreach (string folder in new[] { "user", "pd/Ixledor", "pf/Ixledor", "appdata/Ixledor" })
            {
                Directory.CreateDirectory(Path.Combine(root, folder));
            }
            Environment.SetEnvironmentVariable("userProfile", Path.Combine(root, "user"));
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(root, "pd"));
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(root, "pf"));
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(root, "appdata"));
        }

        public void Dispose()
        {
            // The false argument makes a missing key no error, since not every test creates it.
            Registry.LocalMachine.DeleteSubKeyTree(DriverKey, false);
            Directory.Delete(root, true);
        }

        private string Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(root, name), text);
            return Path.Combine(root, name);
        }

        [Fact]
        public void GenerateLogFileZipsTheLogsAndSystemFacts()
        {
            // Puts a file in each place the log generation reads from: the user profile,
            // ProgramData\Ixledor, ProgramFiles\Ixledor, and the four product logs under
            // APPDATA\Ixledor.
            Write("user/ixledorlog.txt", "user log");
            Write("pd/Ixledor/settings.xml", "<settings/>");
            Write("pf/Ixledor/ixledortest.sys", "driver");
            foreach (string name in new[] { "app", "icon", "naming", "driver" })
            {
                Write("appdata/Ixledor/" + name + ".log", name + " log");
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DriverKey))
            {
                key.SetValue("Start", 3);
            }
            string zipFile = Path.Combine(root, "out.zip");

            // Returning true is taken to mean that the zip was written.
            Assert.True(Program.generateLogFile(zipFile));

            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                Func<string, string> text = name => new StreamReader(zip[name].OpenReader()).ReadToEnd();
                string driverStatus = text("DriverStatus.txt");
                Assert.NotEmpty(driverStatus);
                // The expected status text is non-empty but must not contain the driver's name.
                Assert.DoesNotContain("ixledortest", driverStatus);
                Assert.Equal("Other_" + (Environment.Is64BitOperatingSystem ? "64bit" : "32bit"), text("SystemInfo.txt"));
                Assert.Equal(typeof(Program).Assembly.GetName().Version.ToString(), text("version_number.txt"));
                // CompAndSave writes each process as id, space, name, so the test process's own id
                // followed by a space must be listed.
                Assert.Contains(System.Diagnostics.Process.GetCurrentProcess().Id + " ", text("processes.txt"));
                foreach (string name in new[] { "app", "icon", "naming", "driver" })
                {
                    Assert.Equal(name + " log", text(name + ".log"));
                }
                Assert.Equal("<settings/>", text("ProgramData/settings.xml"));
                Assert.Equal("user log", text("ixledorlog/ixledorlog.txt"));
            }
            // The working dump folder under the user profile must be removed once the zip is
            // saved.
            Assert.False(Directory.Exists(Path.Combine(root, "user", "Ixledor_Dump")));
        }

        [Fact]
        public void GenerateLogFileFailsWhenTheZipCannotBeSaved()
        {
            // The zip's folder does not exist, so saving fails. The progress window must still be
            // closed afterwards.
            Assert.False(Program.generateLogFile(Path.Combine(root, "missing", "out.zip")));
            Assert.Empty(Application.OpenForms.OfType<TempGUI>());
        }

        [Fact]
        public void DriverStatusComesFromTheServiceKey()
        {
            string driver = Write("pf/Ixledor/ixledortest.sys", "driver");
            // Before the key exists, there is no status and the driver counts as not installed.
            Assert.Empty(Util.GetDriverStatus(driver));
            Assert.False(WFPDriver.CheckWFPDriverInstalled(driver));

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DriverKey))
            {
                key.SetValue("Start", 3);
                key.SetValue("Type", 1);
            }

            // The DWORD values 3 and 1 come back through Convert.ToString as "3" and "1", in
            // Start, Type order.
            Assert.Equal(new[] { "3", "1" }, Util.GetDriverStatus(driver));
            Assert.True(WFPDriver.CheckWFPDriverInstalled(driver));
        }
    }
}
