/*
 * Each test builds its own folder holding a copy of the built watchdog, a copy of cat under a
 * random name and a rewritten WSMWatchdog.exe.config, so runs never share a process name, marker
 * or config. StartChecked writes the marker, opens the check listener and starts the watchdog,
 * then waits for the copy of cat to run. Answer serves the checks on a background thread and hands
 * each received request back through a BlockingCollection. Dispose kills the watchdog and any copy
 * by name, stops the listener and removes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SpotMonitor.Tests
{
    /// <summary>
    /// Runs the built WSMWatchdog.exe with a config of the test's own: the watched program is a copy of
    /// /bin/cat under a unique name, the marker lies in a temporary folder and the test answers on
    /// 127.0.0.1:8896 as the program's WatchdogServer would. The watchdog runs in a PID namespace of its
    /// own, so it lists only itself and what it starts: under Mono, ProcessName throws for any process
    /// that exits while the watchdog lists processes, which ends its check cycle.
    /// </summary>
    public class WatchdogTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "wd" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Eight hex digits of a GUID give the copy of cat a name no other process has, so Running
        /// matches only processes the watchdog started.
        /// </summary>
        private readonly string name = "wdt" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string marker;
        private Process watchdog;
        private TcpListener listener;

        public WatchdogTests()
        {
            string built = BuiltPart.Folder("009_WSMWatchdog");
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(built))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            File.Copy("/bin/cat", Path.Combine(dir, name));

            marker = Path.Combine(dir, "runwd");
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The marker path is written relative to CommonApplicationData: one "..\\" per '/'
            // climbs back to the root, then the marker follows without its leading slash. For
            // /usr/share that gives "..\\..\\" followed by the marker path.
            string relative = string.Concat(Enumerable.Repeat("..\\", common.Count(c => c == '/'))) + marker.TrimStart('/');
            string config = File.ReadAllText(Path.Combine(dir, "WSMWatchdog.exe.config"));
            config = Regex.Replace(config, "key=\"ExecutableName\" value=\"[^\"]*\"", "key=\"ExecutableName\" value=\"" + name + "\"");
            config = Regex.Replace(config, "key=\"ApplicationName\" value=\"[^\"]*\"", "key=\"ApplicationName\" value=\"" + name + "\"");
            config = Regex.Replace(config, "key=\"ProgramActiveFile\" value=\"[^\"]*\"", "key=\"ProgramActiveFile\" value=\"" + relative + "\"");
            // Paths the config places under Spot Monitor in CommonApplicationData point into the
            // test folder instead.
            config = config.Replace("%envFolderPath{CommonApplicationData}\\Spot Monitor", dir);
            File.WriteAllText(Path.Combine(dir, "WSMWatchdog.exe.config"), config);
        }

        public void Dispose()
        {
            if (watchdog != null && !watchdog.HasExited)
            {
                watchdog.Kill();
            }
            // Copies of cat may outlive the watchdog, so they are killed by name as well.
            foreach (Process process in Process.GetProcesses().Where(p => Named(p, name)))
            {
                process.Kill();
            }
            watchdog?.WaitForExit(5000);
            listener?.Stop();
            Directory.Delete(dir, true);
        }

        private static bool Named(Process process, string processName)
        {
            // ProcessName throws InvalidOperationException once the process has exited, and such a
            // process counts as not matching.
            try
            {
                return process.ProcessName == processName;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private void StartWatchdog()
        {
            // --fork runs mono as a child inside the new namespace, and --kill-child ends that
            // child when Dispose kills unshare.
            var info = new ProcessStartInfo("unshare", "--pid --fork --mount-proc --kill-child mono " + Path.Combine(dir, "WSMWatchdog.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                WorkingDirectory = dir
            };
            // MONO_IOMAP=all lets Mono resolve the backslash paths of the config on this file
            // system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            watchdog = Process.Start(info);
        }

        private bool Running()
        {
            return Process.GetProcesses().Any(p => Named(p, name));
        }

        /// <summary>
        /// Answers each SWSMCheck with the next reply; null closes the connection without one.
        /// </summary>
        private static BlockingCollection<string> Answer(TcpListener listener, params string[] replies)
        {
            var received = new BlockingCollection<string>();
            // One connection per reply: read a single request of up to 1024 bytes, send the reply
            // unless it is null, record the request, then close. Once the replies run out the
            // thread ends, and later checks are never accepted.
            new Thread(() =>
            {
                foreach (string reply in replies)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        var buffer = new byte[1024];
                        int length = stream.Read(buffer, 0, buffer.Length);
                        if (reply != null)
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                        received.Add(Encoding.ASCII.GetString(buffer, 0, length));
                    }
                }
            }) { IsBackground = true }.Start();
            return received;
        }

        private static void WaitFor(Func<bool> condition, int seconds)
        {
            // Polls every 200 ms until the condition holds or the seconds pass, without asserting;
            // callers assert afterwards.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// With the marker in place, answers the watchdog's checks with the replies and waits until the
        /// watchdog has started the watched program.
        /// </summary>
        private BlockingCollection<string> StartChecked(params string[] replies)
        {
            // The marker must exist before the watchdog starts, and the listener is opened first
            // so the watchdog's first check can connect.
            File.WriteAllText(marker, "");
            listener = new TcpListener(IPAddress.Loopback, 8896);
            listener.Start();
            BlockingCollection<string> received = Answer(listener, replies);
            StartWatchdog();
            // Allows 40 seconds for the watchdog to start the copy of cat, then asserts that it
            // runs.
            WaitFor(Running, 40);
            Assert.True(Running());
            return received;
        }

        [Fact]
        public void CheckCycleLeavesAnAnsweringProgramAndKillsItOnVideoLoss()
        {
            BlockingCollection<string> received = StartChecked("SWSMOK\n", "SWSMVideoLoss\n");

            string check;
            Assert.True(received.TryTake(out check, 40000));
            Assert.Equal("SWSMCheck\n", check);
            // One second after the SWSMOK answer the program must still run; the second check,
            // answered SWSMVideoLoss, must end it within five seconds.
            Thread.Sleep(1000);
            Assert.True(Running());

            Assert.True(received.TryTake(out check, 40000));
            WaitFor(() => !Running(), 5);
            Assert.False(Running());
        }

        [Fact]
        public void CheckCycleStartsAMissingProgramAndKillsOneThatGivesNoAnswer()
        {
            // The single null reply closes the first check unanswered, and the watchdog must then
            // kill the program it started.
            BlockingCollection<string> received = StartChecked((string)null);

            string check;
            Assert.True(received.TryTake(out check, 40000));
            WaitFor(() => !Running(), 5);
            Assert.False(Running());
        }

        [Fact]
        public void WithoutTheMarkerNothingIsStarted()
        {
            StartWatchdog();
            // Thirteen seconds without the marker: the watchdog must keep running, yet it never
            // starts the program.
            Thread.Sleep(13000);
            Assert.False(watchdog.HasExited);
            Assert.False(Running());
        }
    }
}
