/*
 * Checks the installer's bootstrapper application the way Burn loads it, under Mono and without
 * WPF. One test reads the built BootstrapperCore.config and calls the factory's private lookup to
 * find the class that the NorsaTo assembly names. The other builds BootstrapperCore's Engine by
 * reflection around Burn, an in-memory IBootstrapperEngine that serves string variables from a
 * dictionary, then checks that Model reads and writes bundle variables through it. Because every
 * model read goes to that dictionary, the test can edit variables between assertions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using NorsaTo;
using Xunit;

namespace SpotMonitor.Tests
{
    /// <summary>
    /// The installer UI as Burn loads it: the test plays Burn through BootstrapperCore's own factory
    /// and engine interface. InstallBA and the screens' view models name WPF types and are not run here.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Two HRESULT return codes: MoreData asks the caller for a bigger buffer, and NotFound
        /// reports an unknown variable.
        /// </summary>
        private const int MoreData = unchecked((int)0x800700EA);
        private const int NotFound = unchecked((int)0x80070490);

        /// <summary>
        /// Only the string variable calls keep state; the numeric, version, formatting and escaping
        /// calls report NotFound, and the rest do nothing.
        /// </summary>
        private class Burn : IBootstrapperEngine
        {
            public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

            public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
            {
                string value;
                if (!Strings.TryGetValue(wzVariable, out value))
                {
                    return NotFound;
                }
                // With no buffer, or with room for fewer characters than the value plus its
                // terminating zero, the method reports the needed size and MoreData; for example,
                // "SM" needs a pcchValue of 3.
                if (wzValue == IntPtr.Zero || pcchValue <= value.Length)
                {
                    pcchValue = value.Length + 1;
                    return MoreData;
                }
                // Writes the UTF-16 text with its terminator, so the copy is 2 × (length + 1)
                // bytes; pcchValue is left unchanged on success.
                byte[] text = Encoding.Unicode.GetBytes(value + "\0");
                Marshal.Copy(text, 0, wzValue, text.Length);
                return 0;
            }

            public void SetVariableString(string wzVariable, IntPtr wzValue)
            {
                // Reads the caller's zero-terminated UTF-16 string, and later gets return that new
                // value.
                Strings[wzVariable] = Marshal.PtrToStringUni(wzValue);
            }

            public void Log(LogLevel level, string wzMessage) { }

            public void GetPackageCount(out int pcPackages) { pcPackages = 1; }
            public int GetVariableNumeric(string wzVariable, out long pllValue) { pllValue = 0; return NotFound; }
            public int GetVariableVersion(string wzVariable, out long pqwValue) { pqwValue = 0; return NotFound; }
            public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) { return NotFound; }
            public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { return NotFound; }
            public void EvaluateCondition(string wzCondition, out bool pf) { pf = false; }
            public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { pnResult = 0; }
            public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { pnResult = 0; }
            public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { }
            public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { }
            public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { }
            public void SetVariableNumeric(string wzVariable, long llValue) { }
            public void SetVariableVersion(string wzVariable, long qwValue) { }
            public void CloseSplashScreen() { }
            public void Detect(IntPtr hwndParent) { }
            public void Plan(LaunchAction action) { }
            public int Elevate(IntPtr hwndParent) { return 0; }
            public void Apply(IntPtr hwndParent) { }
            public void Quit(int dwExitCode) { }
            public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { }
        }

        /// <summary>
        /// A bare application whose Run does nothing, used only to carry the engine to Model.
        /// </summary>
        private class Bundle : BootstrapperApplication
        {
            protected override void Run()
            {
            }
        }

        [Fact]
        public void BurnsHostFindsInstallBaThroughTheConfigAndTheAssemblyAttribute()
        {
            // The config must name NorsaTo as the host assembly, and the factory's private lookup
            // must resolve NorsaTo.InstallBA from that assembly.
            string config = System.IO.File.ReadAllText(System.IO.Path.Combine(BuiltPart.Folder("001_NorsaTo"), "BootstrapperCore.config"));
            Assert.Contains("<host assemblyName=\"NorsaTo\" />", config);
            MethodInfo find = typeof(BootstrapperApplicationFactory).GetMethod("GetBootstrapperApplicationTypeFromAssembly",
                BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal("NorsaTo.InstallBA", ((Type)find.Invoke(null, new object[] { "NorsaTo" })).FullName);
        }

        [Fact]
        public void TheModelReadsTheBundleVariablesFromTheEngine()
        {
            var burn = new Burn();
            burn.Strings["WixBundleName"] = "Spot Monitor";
            burn.Strings["InstallDir"] = "[ProgramFilesFolder]Spot Monitor";
            burn.Strings["ProgramFilesFolder"] = @"C:\Program Files (x86)\";
            // As BootstrapperApplicationFactory.Create hands Burn's engine to the application
            // (InstallBA itself names WPF types and does not load under Mono).
            var application = new Bundle();
            // Builds the engine with BootstrapperCore's non-public constructor around burn and
            // sets it on the application's Engine property, so Model talks to the dictionary
            // above.
            typeof(BootstrapperApplication).GetProperty("Engine").SetValue(application,
                Activator.CreateInstance(typeof(Engine), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { burn }, null));
            var model = new Model(application);

            Assert.Equal("Spot Monitor", model.BundleName);
            // [ProgramFilesFolder] is expanded from the variable of that name even though Burn's
            // FormatString returns NotFound, and a variable that Burn lacks reads as null.
            Assert.Equal(@"C:\Program Files (x86)\Spot Monitor", model.InstallDirectory);
            Assert.Null(model.LaunchTarget);
            // Dictionary changes show up in the next read, so the directory is not cached.
            burn.Strings["InstallDir"] = "[ProgramFiles64Folder]SM";
            burn.Strings["ProgramFiles64Folder"] = @"C:\Program Files\";
            Assert.Equal(@"C:\Program Files\SM", model.InstallDirectory);
            // The new directory must be stored in Burn, since removing InstallDir below makes it
            // read as null.
            model.InstallDirectory = @"D:\Video";
            Assert.Equal(@"D:\Video", model.InstallDirectory);
            // With InstallDir gone, GetVariableString returns NotFound and the directory reads as
            // null.
            burn.Strings.Remove("InstallDir");
            Assert.Null(model.InstallDirectory);
        }
    }
}
