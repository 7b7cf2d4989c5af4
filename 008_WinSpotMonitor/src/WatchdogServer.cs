using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Text;
using log4net;

namespace WinSpotMonitor
{
    /// <summary>
    /// Answers each localhost connection with one pending status line and may act on a close or
    /// check command read from it; all state is static, so one watchdog serves the whole process.
    /// </summary>
    public class WatchdogServer
    {
        /// <summary>
        /// Compared against local time on each incoming connection, not on a timer, so a restart
        /// notice is only reported when a client next connects.
        /// </summary>
        private static System.DateTime nextDailyRestartTime;
        private static bool dailyRestartEnabled = false;
        private static int dailyRestartFrequency = 1;
        private static int dailyRestartHour = 3;
        // Thread signal.
        private static readonly ManualResetEvent TcpClientConnected = new ManualResetEvent(false);
        private static MainWindow ParentWindow;
        private const string MessageOk = "SWSMOK\n";
        private const string MessageVideoLoss = "SWSMVideoLoss\n";
        private const string MessageVideoRestored = "SWSMVideoRestored\n";
        private const string MessageDailyRestart = "SWSMDailyRestart\n";
        private const string MessageClose = "SWSMClose\n";
        private const string MessageAck = "SWSMAck\n";
        private const string MessageCheck = "SWSMCheck\n";
        /// <summary>
        /// Holds the reply for the next connection; an alert replaces it and it falls back to the
        /// OK line once sent, so each non-OK status goes out exactly once.
        /// </summary>
        private static byte[] message = System.Text.Encoding.ASCII.GetBytes(MessageOk);
        public static void StartWatchdog(int listenPort, MainWindow parentWindow)
        {
            ParentWindow = parentWindow;
            // Bound to the loopback address only, so the watchdog is reachable solely from this
            // machine.
            TcpListener server = new TcpListener(IPAddress.Parse(Constants.LOCAL_HOST), listenPort);

            // Start listening for client requests.
            server.Start();
            BeginTcpServer(server);
        }

        /// <summary>
        /// Next restart is midnight today plus the given days and hour, e.g. days 1, hour 3 gives
        /// 03:00 tomorrow; days 0 with an hour already past makes it due at the next connection.
        /// </summary>
        public static void SetNextDailyRestartTime(bool enabled, int days, int hour)
        {
            dailyRestartEnabled = enabled;
            DateTime today = DateTime.Now;
            today = today.Date;
            nextDailyRestartTime = today.Add(new TimeSpan(days, hour, 0, 0));
            dailyRestartFrequency = days;
            dailyRestartHour = hour;
        }

        public static void SendVideoLossAlert()
        {
            // Overwrites any status not yet sent, so a restored or restart notice still waiting is
            // lost.
            message = System.Text.Encoding.ASCII.GetBytes(MessageVideoLoss);
        }

        internal static void SendVideoRestored()
        {
            message = System.Text.Encoding.ASCII.GetBytes(MessageVideoRestored);

        }

        private static void BeginTcpServer(TcpListener listener)
        {
            // Set the event to nonsignaled state.
            TcpClientConnected.Reset();

            // Only one accept is outstanding at a time; the callback re-arms it after replying.
            listener.BeginAcceptTcpClient(TcpClientCallback, listener);
        }

        private static void TcpClientCallback(IAsyncResult ar)
        {
            if (dailyRestartEnabled)
            {
                if (System.DateTime.Now.CompareTo(nextDailyRestartTime) >= 0)  //if current time is past restart time
                {
                    message = System.Text.Encoding.ASCII.GetBytes(MessageDailyRestart);
                    // Recomputed from today's date, so the next restart lands the configured
                    // number of days later rather than drifting by how late the check ran.
                    SetNextDailyRestartTime(dailyRestartEnabled, dailyRestartFrequency, dailyRestartHour);
                }
            }

            TcpListener listener = (TcpListener)ar.AsyncState;
            
            TcpClient client = listener.EndAcceptTcpClient(ar);

            NetworkStream netStream = client.GetStream();
            Byte[] bytes = new Byte[1024];
            netStream.ReadTimeout = 1000;

            // A single read of up to 1024 bytes; a command split across packets will not match any
            // case.
            try
            {
                netStream.Read(bytes, 0, bytes.Length);
            }
            catch (System.IO.IOException)
            {
                // No command within the timeout, or the client went away: the status line is
                // still sent.
            }
         
            string commandString = Encoding.ASCII.GetString(bytes);
            
            // The buffer is zero-filled, so trailing NULs are trimmed before matching; the
            // trailing newline is part of each command constant.
            switch (commandString.TrimEnd('\0'))
            {
                case MessageCheck:
                    //Redisplay message icon
                    ParentWindow.UseNotifyIcon(false);
                    break;
                case MessageClose:
                    //close program
                    message = System.Text.Encoding.ASCII.GetBytes(MessageAck); //tell DVR I received close message
                    // The window belongs to the UI thread; closing is queued there.
                    ParentWindow.Dispatcher.BeginInvoke(new Action(ParentWindow.UserClosing));
                    break;
                default:
            
                    break;
            }

            // A close command's acknowledgement is written while UserClosing waits on the UI thread.
            byte[] sent = message;
            try
            {
                netStream.Write(sent, 0, sent.Length);
            }
            catch (System.IO.IOException)
            {
                // The client went away before the reply; the listener is re-armed all the same.
            }
            
            client.Close();
            
            BeginTcpServer(listener);

            // Re-arming happens before this reset, so a connection accepted in between may see the
            // status a second time. Only the status just sent is reset: an alert set since then
            // stays for the next connection.
            if (Encoding.ASCII.GetString(sent) != MessageOk) //reset message after it is sent once
            {
                Interlocked.CompareExchange(ref message, System.Text.Encoding.ASCII.GetBytes(MessageOk), sent);
            }
        }
    }
}
