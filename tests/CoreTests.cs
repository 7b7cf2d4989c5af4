/*
 * Checks the shared core helpers one at a time, each test standing alone. They cover the reactor
 * and its timer, event notification, running external processes and log cleanup. They also cover
 * time ranges, epoch conversion, URI building, DNS and interface lookups, credentials with their
 * bearer headers, and the callback-based UDP socket. Timing tests wait on events with timeouts of
 * several seconds, and sleep only to show that nothing more happens afterwards. The process tests
 * run /bin/sh, so they need a Unix-like host.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LandaTia.Core;
using LandaTia.Core.Exec;
using LandaTia.Core.Network;
using Xunit;

namespace SpotMonitor.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Collects the headers a session applies, keyed by name, so a test can read back the
        /// Authorization value.
        /// </summary>
        private class HeaderTarget : IAuthSessionHttpTarget
        {
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

            public void AddAuthSessionHeader(string name, string value)
            {
                Headers[name] = value;
            }
        }

        /// <summary>
        /// Returns an unstarted process that runs command through /bin/sh -c. The command goes
        /// inside double quotes as it is, so it must not contain double quotes itself.
        /// </summary>
        private static IOeProcess Shell(string command)
        {
            IOeProcess process = new DotNetProcessFactory().Create();
            process.StartInfo = new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"") { UseShellExecute = false };
            return process;
        }

        [Fact]
        public void ReactorRunsWorkOnItsSchedulerAndTimerRepeatsUntilKilled()
        {
            var reactor = new TaskReactor(TaskScheduler.Default);
            var ran = new ManualResetEventSlim();
            reactor.Schedule(ran.Set);
            Assert.True(ran.Wait(5000));
            Assert.Same(TaskScheduler.Default, reactor.TaskScheduler);
            Assert.True(Math.Abs((reactor.TimeProvider.UtcNow - DateTime.UtcNow).TotalSeconds) < 1);

            // Cancelled at once, before its 50 ms delay ends. The check that it never ran comes
            // last, after the timer part has taken well over 50 ms.
            var cancel = new CancellationTokenSource();
            bool cancelledRan = false;
            reactor.Schedule(() => cancelledRan = true, TimeSpan.FromMilliseconds(50), cancel.Token);
            cancel.Cancel();

            var timer = new ReactorTimer(reactor);
            int count = 0;
            var thrice = new ManualResetEventSlim();
            // The final true makes the timer repeat every 20 ms. Interlocked keeps the count right
            // if two firings overlap on pool threads.
            timer.Set(TimeSpan.FromMilliseconds(20), () =>
            {
                if (Interlocked.Increment(ref count) == 3)
                {
                    thrice.Set();
                }
            }, true);
            Assert.True(thrice.Wait(5000));
            timer.Kill();
            Assert.False(timer.IsSet);
            int atKill = count;
            Thread.Sleep(150);
            // One firing already under way when Kill is called may still finish. The count may
            // grow by one over the next 150 ms, but no more.
            Assert.InRange(count, atKill, atKill + 1);
            Assert.False(cancelledRan);
        }

        [Fact]
        public void OneShotTimerFiresOnceAndANewSetReplacesTheOld()
        {
            var timer = new ReactorTimer(new TaskReactor(TaskScheduler.Default));
            int first = 0, second = 0;
            timer.Set(TimeSpan.FromMilliseconds(100), () => first++);
            // The second Set replaces the first before it fires, so only the 20 ms action runs.
            // Once it has fired, the one-shot timer is no longer set.
            timer.Set(TimeSpan.FromMilliseconds(20), () => second++);
            SpinWait.SpinUntil(() => second == 1, 5000);
            Thread.Sleep(200);
            Assert.Equal(0, first);
            Assert.Equal(1, second);
            Assert.False(timer.IsSet);
        }

        [Fact]
        public void EventNotifierCallsDirectlyOrThroughTheReactor()
        {
            object seenSender = null;
            EventArgs seenArgs = null;
            EventNotifier.NotifyEvent(this, (s, e) => { seenSender = s; seenArgs = e; });
            Assert.Same(this, seenSender);
            Assert.Same(EventArgs.Empty, seenArgs);
            // A null handler is accepted; the test only needs this call not to throw.
            EventNotifier.NotifyEvent(this, null);

            var done = new ManualResetEventSlim();
            int value = 0;
            // This overload runs the handler through the reactor, so the value is read only after
            // done has been set.
            EventNotifier.NotifyEvent(new TaskReactor(TaskScheduler.Default), this,
                (object s, int v) => { value = v; done.Set(); }, 7);
            Assert.True(done.Wait(5000));
            Assert.Equal(7, value);
        }

        [Fact]
        public void AsyncProcessRunnerCompletesFaultsAndCancels()
        {
            var late = new CancellationTokenSource();
            // Cancelling after the process has ended leaves the finished task as RanToCompletion.
            Task done = AsyncProcessRunner.RunAsync(Shell("exit 0"), late.Token);
            Assert.True(done.Wait(10000));
            late.Cancel();
            Assert.Equal(TaskStatus.RanToCompletion, done.Status);

            var failure = Assert.Throws<AggregateException>(() =>
                AsyncProcessRunner.RunAsync(Shell("exit 3"), CancellationToken.None).Wait(10000));
            Assert.Equal(3, Assert.IsType<ProcessException>(failure.InnerException).ExitCode);

            var cancel = new CancellationTokenSource();
            // sleep 30 is still running when the token is cancelled, so the task ends Canceled
            // long before the process would end. Wait on a cancelled task throws, which the next
            // line expects.
            Task running = AsyncProcessRunner.RunAsync(Shell("sleep 30"), cancel.Token);
            cancel.Cancel();
            Assert.Throws<AggregateException>(() => running.Wait(10000));
            Assert.True(running.IsCanceled);
        }

        [Fact]
        public void FileCleanupKeepsTheNewestMatchingFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                for (int i = 0; i < 5; i++)
                {
                    string file = Path.Combine(dir, i + ".log");
                    File.WriteAllText(file, "x");
                    // Write times one minute apart make 0.log the oldest and 4.log the newest, so
                    // the order by age is certain.
                    File.SetLastWriteTime(file, DateTime.Now.AddMinutes(i));
                }
                File.WriteAllText(Path.Combine(dir, "keep.txt"), "x");

                // Keeping 2 of the five .log files deletes 0, 1 and 2.log and returns an empty
                // string. keep.txt does not match the pattern and stays.
                Assert.Equal(string.Empty, FileCleanup.DeleteFiles(dir, 2, "*.log"));
                Assert.Equal(new[] { "3.log", "4.log", "keep.txt" },
                    Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray());

                // Errors come back as message text rather than exceptions. A count of 0 is
                // refused, and a missing directory is reported by name.
                Assert.StartsWith("Invalid parameter", FileCleanup.DeleteFiles(dir, 0, "*.log"));
                Assert.EndsWith("does not exist.", FileCleanup.DeleteFiles(Path.Combine(dir, "none"), 1, "*.log"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TimeRangesAreHalfOpenAndUnboundedSidesHaveNoDuration()
        {
            // Half-open range from 10:00 to 11:00: the start is inside it and the end is not.
            DateTime t = new DateTime(2020, 1, 1, 10, 0, 0);
            var range = new TimeRange(t, t.AddHours(1));
            Assert.True(range.Contains(t));
            Assert.False(range.Contains(t.AddHours(1)));
            Assert.True(range.Contains(range));
            // Ranges that only meet at 11:00 do not overlap, while one shared minute is enough.
            Assert.False(range.Overlaps(new TimeRange(t.AddHours(1), t.AddHours(2))));
            Assert.True(range.Overlaps(new TimeRange(t.AddMinutes(59), t.AddHours(2))));
            // Union runs from the earliest start to the latest end, gap included: 10:00 to 15:00,
            // although 11:00 to 14:00 lies in neither range.
            Assert.Equal(new TimeRange(t, t.AddHours(5)), range.Union(new TimeRange(t.AddHours(4), t.AddHours(5))));
            Assert.Equal(TimeSpan.FromHours(1), range.Duration);

            // A range with no start is unbounded, and Duration gives TimeSpan.MaxValue instead of
            // a difference.
            var open = new TimeRange(TimeRange.UnboundedStartTime, t);
            Assert.False(open.HasStart);
            Assert.False(open.IsBounded);
            Assert.Equal(TimeSpan.MaxValue, open.Duration);
        }

        [Fact]
        public void DateTimeUtilConvertsEpochTimestamps()
        {
            // 15007000 ticks are 1.5007 s after the epoch. The Apex timestamp is in microseconds
            // but keeps only whole milliseconds: 1500 ms becomes 1500000, and the 0.7 ms is
            // dropped. Whole seconds truncate to 1.
            DateTime t = DateTimeUtil.Epoch.AddTicks(15007000);
            Assert.Equal(1500000, DateTimeUtil.DateTimeToApexTimestamp(t));
            Assert.Equal(1, DateTimeUtil.DateTimeToSeconds(t));
            Assert.Equal(DateTimeUtil.Epoch.AddMilliseconds(1500), DateTimeUtil.ApexTimestampToDateTime(1500000));
            Assert.Equal(DateTimeUtil.Epoch.AddSeconds(2), DateTimeUtil.AddMillisecondsToEpoch(2000));
            Assert.Equal(DateTimeUtil.Epoch.AddSeconds(2.5), DateTimeUtil.AddSecondsToEpoch(2.5));
            // SecondsDifferent compares whole seconds. t is at 1.5007 s, so adding 500 ms reaches
            // 2.0007 s, a new second, while adding 400 ms stays at 1.9007 s.
            Assert.True(DateTimeUtil.SecondsDifferent(t, t.AddMilliseconds(500)));
            Assert.False(DateTimeUtil.SecondsDifferent(t, t.AddMilliseconds(400)));
            Assert.Equal(3600000000L, DateTimeUtil.MicrosecondsPerHour);
        }

        [Fact]
        public void UriHelpersJoinAndBuildAddresses()
        {
            // JoinUri trims at most one slash on each side of a join and puts one back. "a/" and
            // "/b" give "a/b", but "a" and "//x" keep a doubled slash.
            Assert.Equal("a/b/c", UriUtils.JoinUri("a/", "/b", "c"));
            Assert.Equal("a//x", UriUtils.JoinUri("a", "//x"));
            Assert.Equal(new Uri("http://h/api/cameras"), UriUtils.JoinUri(new Uri("http://h/api/"), "cameras"));

            Assert.Equal(new Uri("http://host:8080/echo?ping&name"), UriFactory.Create("host", 8080, "echo?ping?name"));
            // A host that already has a scheme keeps it, and port 0 leaves the scheme's default
            // port.
            Assert.Equal(new Uri("https://host/?ping"), UriFactory.Create("https://host", 0, "?ping", true));
            Assert.Equal(new Uri("http://host/"), UriFactory.Create("host", null));
            // An empty host is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => UriFactory.Create("", "x"));
        }

        [Fact]
        public void NetworkHelpersResolveLocalhostAndSkipLoopbackInterfaces()
        {
            Assert.Contains(new DotNetDnsHelper().GetHostAddresses("localhost"), IPAddress.IsLoopback);
            // A name under .invalid never resolves, so the helper lets the SocketException through
            // instead of returning an empty list.
            Assert.Throws<SocketException>(() => new DotNetDnsHelper().GetHostAddresses("no-such-host.invalid"));
            List<IPAddress> addresses = new DefaultNetworkInterfaceInfo().GetInterfacesAddresses();
            Assert.NotEmpty(addresses);
            // The interface list leaves out loopback and 169.254 link-local addresses. The test
            // needs the host to have at least one other address.
            Assert.DoesNotContain(addresses, a => IPAddress.IsLoopback(a) || a.ToString().StartsWith("169.254"));
        }

        [Fact]
        public void StreamUtilsMakesAUtf8Stream()
        {
            using (var reader = new StreamReader(StreamUtils.MakeStream("héllo")))
            {
                Assert.Equal("héllo", reader.ReadToEnd());
            }
            // "héllo" is 6 bytes in UTF-8 because é takes two.
            Assert.Equal(6, StreamUtils.MakeStream("héllo").Length);
        }

        [Fact]
        public void CredentialsKeepTheirMfaTokenAndTokenSessionSetsTheBearerHeader()
        {
            var credential = new DotNetCredential("user", "pass") { MfaToken = "123456" };
            // For this URI and scheme, GetCredential returns the same object, MFA token included.
            DotNetCredential resolved = credential.GetCredential(new Uri("http://h/"), "Basic");
            Assert.Same(credential, resolved);
            Assert.Equal("pass", resolved.Password);
            Assert.True(resolved.HasMfaToken);
            // An empty MFA token counts as none.
            Assert.False(new DotNetCredential("u", "p") { MfaToken = "" }.HasMfaToken);

            var target = new HeaderTarget();
            using (var session = new TokenAuthSession("abc"))
            {
                // With no second argument the header is X-Bearer and the token. A second argument
                // is appended after a semicolon, the form the server splits to find a company ID.
                session.Apply(target, null);
                Assert.Equal("X-Bearer abc", target.Headers["Authorization"]);
                session.Apply(target, "t1");
                Assert.Equal("X-Bearer abc;t1", target.Headers["Authorization"]);
            }
        }

        [Fact]
        public void AsyncSocketSendsAndReceivesADatagramAndCallsEachCallbackOnceThoughItThrows()
        {
            var factory = new GenericAsyncSocketFactory();
            using (IAsyncSocket receiver = factory.Create(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            using (IAsyncSocket sender = factory.Create(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                receiver.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                sender.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                var calls = new List<string>();
                // One signal per callback. Each callback throws after signalling, to show that a
                // throwing callback neither stops the other nor gets called again.
                var called = new CountdownEvent(2);
                EndPoint from = null;
                receiver.ReceiveFrom((buffer, length, socket, endpoint, ex) =>
                {
                    from = endpoint;
                    lock (calls) calls.Add("received " + Encoding.ASCII.GetString(buffer, 0, length));
                    called.Signal();
                    throw new InvalidOperationException("receive callback");
                });
                sender.SendTo(Encoding.ASCII.GetBytes("ping"), receiver.LocalEndPoint, (length, ex) =>
                {
                    lock (calls) calls.Add("sent " + length);
                    called.Signal();
                    throw new InvalidOperationException("send callback");
                });
                // The test host's config keeps a pool thread's exception from ending the run.
                Assert.True(called.Wait(5000));
                // Gives any repeated callback time to add an entry before the list is checked.
                Thread.Sleep(500);
                lock (calls)
                {
                    // Sorted, so the check does not depend on which callback ran first.
                    Assert.Equal(new[] { "received ping", "sent 4" }, calls.OrderBy(c => c));
                }
                // The receive callback is given the sender's bound endpoint.
                Assert.Equal(sender.LocalEndPoint, from);
            }
        }

        [Fact]
        public void AsyncSocketHandsErrorsToTheCallback()
        {
            // Disposed before use, so SendTo has to report the failure through the callback's ex
            // argument. The assertion right after the call needs that callback to have run before
            // SendTo returned.
            var socket = new GenericAsyncSocketFactory().Create(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Dispose();
            SystemException error = null;
            socket.SendTo(new byte[1], new IPEndPoint(IPAddress.Loopback, 9), (length, ex) => error = ex);
            Assert.NotNull(error);
        }
    }
}
