/*
 * Runs the built InstallCleanUpgrade.exe under Mono in a fresh temporary folder that holds a
 * product store file and a registry tree, which is read through MONO_REGISTRY_PATH. The store maps
 * two product codes to upgrade codes, and each product has an uninstall key in both the plain
 * branch and the wow6432node branch. Run puts the chosen msiexec folder first on PATH and returns
 * the exit code together with the standard output. The tests check which products get uninstalled,
 * which store lines and keys disappear, and the exit code on failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SpotMonitor.Tests
{
    /// <summary>
    /// Runs the built InstallCleanUpgrade.exe on the stand-ins of WMI and msiexec (stubs/), with a
    /// product store and a Mono file registry of the test's own.
    /// </summary>
    public class InstallCleanUpgradeTests : IDisposable
    {
        /// <summary>
        /// {0} is empty or wow6432node/ and {1} is a product code; for example, Key("", "{p1}")
        /// ends in uninstall/installshield_{p1}.
        /// </summary>
        private const string UninstallKeys = "LocalMachine/software/{0}microsoft/windows/currentversion/uninstall/installshield_{1}";
        /// <summary>
        /// A new folder for each test instance, deleted with all its contents by Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "icu" + Guid.NewGuid().ToString("N"));
        private readonly string store;
        /// <summary>
        /// Not readonly, so a test can point PATH at its own msiexec before calling Run.
        /// </summary>
        private string msiexec = Path.Combine(BuiltPart.Root, "stubs", "msiexec");

        public InstallCleanUpgradeTests()
        {
            store = Path.Combine(dir, "store");
            Directory.CreateDirectory(dir);
            // The store holds upper-case codes, while the keys are created with lower-case product
            // codes.
            File.WriteAllLines(store, new[] { "{P1} {U1}", "{P2} {U2}" });
            foreach (string product in new[] { "{p1}", "{p2}" })
            {
                Directory.CreateDirectory(Key("", product));
                Directory.CreateDirectory(Key("wow6432node/", product));
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Key(string node, string product)
        {
            return Path.Combine(dir, "registry", string.Format(UninstallKeys, node, product));
        }

        private int Run(out string output, params string[] args)
        {
            // Each argument is wrapped in double quotes so that spaces and commas stay inside one
            // argument; quotes inside an argument are not escaped.
            var info = new ProcessStartInfo("mono",
                "\"" + Path.Combine(BuiltPart.Folder("002_InstallCleanUpgrade"), "InstallCleanUpgrade.exe") + "\" " +
                string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MSI_PRODUCT_STORE"] = store;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            // Joined with ':' as on Unix, so the tool finds this msiexec before any other on PATH.
            info.EnvironmentVariables["PATH"] = msiexec + ":" + info.EnvironmentVariables["PATH"];
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // while the test waits for it to exit.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void UninstallsTheProductsOfTheGivenUpgradeCodesAndForgetsThem()
        {
            string output;
            // "{U3}, ,{U1}" is one argument with a blank entry; only {U1} is in the store, so only
            // {P1} is uninstalled and loses its store line and both keys, while {P2} stays.
            Assert.Equal(0, Run(out output, "{U3}, ,{U1}", "{U4}"));
            Assert.Contains("Attempting to run: msiexec /qn /x {P1}", output);
            Assert.Equal(new[] { "{P2} {U2}" }, File.ReadAllLines(store));
            Assert.False(Directory.Exists(Key("", "{p1}")));
            Assert.False(Directory.Exists(Key("wow6432node/", "{p1}")));
            Assert.True(Directory.Exists(Key("", "{p2}")));
            Assert.True(Directory.Exists(Key("wow6432node/", "{p2}")));
        }

        [Fact]
        public void FailsAndForgetsNothingWhenTheUninstallFails()
        {
            // An msiexec of the test's own that fails as msiexec's 1603 does, modulo 256.
            msiexec = dir;
            // The script must be made executable before PATH lookup will run it.
            File.WriteAllText(Path.Combine(dir, "msiexec"), "#!/bin/sh\nexit 67\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "msiexec")).WaitForExit();
            string output;
            // The tool's -1 arrives as 255 because exit codes are kept modulo 256; the keys of
            // {P1} remain.
            Assert.Equal(255, Run(out output, "{U1}"));
            Assert.Contains("Error occured uninstalling and cleaning up previous installs", output);
            Assert.True(Directory.Exists(Key("", "{p1}")));
            Assert.True(Directory.Exists(Key("wow6432node/", "{p1}")));
        }

        [Fact]
        public void RunsNothingWhenNoProductMatches()
        {
            string output;
            // {u1} does not match the stored {U1}, so no msiexec line appears and the store keeps
            // both lines.
            Assert.Equal(0, Run(out output, "{u1}"));
            Assert.DoesNotContain("msiexec", output);
            Assert.Equal(2, File.ReadAllLines(store).Length);
        }

        [Fact]
        public void FailsWithMinusOneWhenTheQueryFails()
        {
            // Without the store file the product query fails, and the tool reports that before its
            // general failure message and exits with -1.
            File.Delete(store);
            string output;
            Assert.Equal(255, Run(out output, "{U1}"));
            Assert.Contains("Error occured detecting product codes", output);
            Assert.Contains("Error occured uninstalling and cleaning up previous installs", output);
        }
    }
}
