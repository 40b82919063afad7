/*
 * Each test gets a fresh temporary folder holding a copy of the built assembly, and Dispose
 * deletes it. Install runs the arcgis-desktop.sh script to lay out a Desktop install and its
 * registry entries in that folder, then Configure runs the copy under Mono with its registry
 * redirected there. Driver reads the copied driver, whose text the tests expect to be a driver
 * file name, showing which one was copied.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace GDAL_Driver_Configuration_Utility.Tests
{
    /// <summary>
    /// Runs the built program as a child process: as root (administrator under Mono) against the
    /// stand-in install in the test's own registry folder, and as nobody in a window under Xvfb.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private const string Title = "GDAL Driver Configuration Utility";
        /// <summary>
        /// Four levels up from the test output directory, then stubs/arcgis-desktop.sh.
        /// </summary>
        private static readonly string Stub = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "arcgis-desktop.sh"));

        /// <summary>
        /// xUnit builds a new instance per test, so no two tests share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string exe;

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
            exe = Path.Combine(folder, "GDAL_Driver_Configuration_Utility.exe");
            File.Copy(typeof(GdalConfigurator).Assembly.Location, exe);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static Process Start(string fileName, string arguments, string variable = null, string value = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            // Must be false for EnvironmentVariables to reach the child process.
            info.UseShellExecute = false;
            if (variable != null)
            {
                info.EnvironmentVariables[variable] = value;
            }
            return Process.Start(info);
        }

        private static int Run(string fileName, string arguments, string variable = null, string value = null)
        {
            Process process = Start(fileName, arguments, variable, value);
            process.WaitForExit();
            return process.ExitCode;
        }

        private string Install(string version)
        {
            // The script gets its path, the folder, the version and the folder again, and must
            // exit 0.
            Assert.Equal(0, Run("bash", string.Format("\"{0}\" \"{1}\" {2} \"{1}\"", Stub, folder, version)));
            // For "10.2" this gives folder/Desktop10.2/bin.
            return Path.Combine(folder, "Desktop" + version, "bin");
        }

        private int Configure()
        {
            // MONO_REGISTRY_PATH makes Mono read and write the registry under folder/registry.
            return Run("mono", "\"" + exe + "\"", "MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
        }

        private static string Driver(string bin)
        {
            return File.ReadAllText(Path.Combine(bin, "gdalplugins", "gdal_PICT.dll"));
        }

        [Fact]
        public void ConfiguresVersion10_2OnceOverRepeatedRuns()
        {
            string bin = Install("10.2");
            string formats = Path.Combine(bin, "RasterFormats.dat");
            string before = File.ReadAllText(formats);

            Assert.Equal(0, Configure());
            Assert.Equal("gdal_PICT18_10_2.dll", Driver(bin));
            string after = File.ReadAllText(formats);
            // The original text must stay as a prefix, so entries are only appended.
            Assert.StartsWith(before, after);
            foreach (string extension in new[] { "pmi", "psi", "pxi" })
            {
                // Splitting on one pattern gives 2 pieces only when it occurs exactly once.
                Assert.Equal(2, after.Split(new[] { "ex=\"*." + extension + "\"" }, StringSplitOptions.None).Length);
            }

            // A second run must leave RasterFormats.dat unchanged.
            Assert.Equal(0, Configure());
            Assert.Equal(after, File.ReadAllText(formats));
        }

        [Theory]
        [InlineData("10.0", "Version", "gdal_PICT16.dll")]
        [InlineData("10.1", "RealVersion", "gdal_PICT18_10_1.dll")]
        public void CopiesTheDriverOfTheRegisteredVersion(string version, string valueName, string driver)
        {
            string bin = Install(version);
            string values = Path.Combine(folder, "registry", "LocalMachine", "software", "esri", "desktop" + version, "values.xml");
            // Renames the registry value; for "Version" this leaves the file as it was.
            File.WriteAllText(values, File.ReadAllText(values).Replace("\"Version\"", "\"" + valueName + "\""));

            Assert.Equal(0, Configure());
            Assert.Equal(driver, Driver(bin));
        }

        [Fact]
        public void FailsWithoutAnInstallOrItsRasterFormats()
        {
            // Before Install there is no registry entry, so the run must fail.
            Assert.NotEqual(0, Configure());

            string bin = Install("10.2");
            File.Delete(Path.Combine(bin, "RasterFormats.dat"));
            Assert.NotEqual(0, Configure());
            // The driver is still copied even though the run fails.
            Assert.Equal("gdal_PICT18_10_2.dll", Driver(bin));
        }

        [Fact]
        public void OkRelaunchesTheProgram()
        {
            // Starts at display 90 and skips any number whose X lock file exists.
            int display = 90;
            while (File.Exists("/tmp/.X" + display + "-lock"))
            {
                display++;
            }
            string name = ":" + display;
            Process xvfb = Start("Xvfb", name);
            Process program = null;
            try
            {
                // Waits up to 100 × 100 ms = 10 s for the Xvfb socket.
                for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                {
                    Thread.Sleep(100);
                }
                // As nobody the program is not an administrator, so it shows its window.
                program = Start("runuser", "-u nobody -- mono \"" + exe + "\"", "DISPLAY", name);
                // Return triggers the form's AcceptButton, the OK button.
                Assert.Equal(0, Run("timeout", "60 xdotool search --sync --name \"" + Title + "\" windowfocus key Return", "DISPLAY", name));
                // Passes once two windows carry the title, the original and the relaunched one.
                Assert.Equal(0, Run("timeout", "60 bash -c 'until [ $(xdotool search --name \"" + Title + "\" | wc -l) = 2 ]; do sleep 0.5; done'", "DISPLAY", name));
            }
            finally
            {
                if (program != null)
                {
                    program.Kill();
                }
                Run("kill", xvfb.Id.ToString());
                xvfb.WaitForExit();
            }
        }
    }
}
