/*
 * Keeps one instance of a WPF application per user by holding a named mutex and relaying later
 * launches' command lines over a named pipe of the same name. The first instance starts a
 * background thread that loops accepting one pipe connection at a time, reads the sent lines and
 * dispatches them to the application's UI thread. A later instance writes its arguments to the
 * pipe and returns false. Cleanup stops the loop by setting a flag and then connecting once with
 * no arguments so the blocked wait returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Window messages of NativeMethods.MessageHandler.
    /// </summary>
    public enum WM
    {
        NULL = 0x0000
    }

    /// <summary>
    /// Lets one instance of the application run. The first instance holds a named mutex and
    /// listens on a named pipe; a later launch sends its command line through the pipe, the first
    /// instance hands it to ISingleInstanceApp.SignalExternalCommandLineArgs, and the later
    /// launch exits.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : class, ISingleInstanceApp
    {
        /// <summary>
        /// Used both for a client's pipe connect wait and for how long Cleanup waits for the
        /// listener thread.
        /// </summary>
        private const int ConnectTimeoutMs = 5000;

        private static Mutex singleInstanceMutex;
        private static string channelName;
        private static Thread listener;
        /// <summary>
        /// Volatile, because Cleanup sets it on one thread and the listener thread reads it.
        /// </summary>
        private static volatile bool stopping;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // Appending the user name makes the mutex and pipe per user, so different users each
            // get a first instance.
            string applicationIdentifier = uniqueName + Environment.UserName;
            bool firstInstance;
            // Passing true requests initial ownership; firstInstance is true only when this call
            // created the mutex.
            var mutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (!firstInstance)
            {
                mutex.Dispose();
                // Passes this process's full command line, including the executable path as its
                // first entry.
                SignalFirstInstance(applicationIdentifier, Environment.GetCommandLineArgs());
                return false;
            }

            singleInstanceMutex = mutex;
            channelName = applicationIdentifier;
            stopping = false;
            // A background thread does not keep the process alive if Cleanup is never called.
            listener = new Thread(Listen) { IsBackground = true, Name = "SingleInstance" };
            listener.Start();
            return true;
        }

        public static void Cleanup()
        {
            // Does nothing in a process that is not the first instance or has already cleaned up.
            if (singleInstanceMutex == null)
            {
                return;
            }

            // The flag must be set before the wake-up connect, or the listener would dispatch the
            // empty message as a launch.
            stopping = true;
            SignalFirstInstance(channelName, new string[0]);
            listener.Join(ConnectTimeoutMs);
            // ReleaseMutex must run on the thread that owns the mutex, which is the thread that
            // called InitializeAsFirstInstance.
            singleInstanceMutex.ReleaseMutex();
            singleInstanceMutex.Dispose();
            singleInstanceMutex = null;
        }

        private static void SignalFirstInstance(string name, IList<string> args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    // A timeout is swallowed below; other connect or write failures propagate.
                    client.Connect(ConnectTimeoutMs);
                    // One argument per line; the client closing the pipe marks the end of the
                    // message.
                    var writer = new StreamWriter(client);
                    foreach (string arg in args)
                    {
                        writer.WriteLine(arg);
                    }
                    writer.Flush();
                }
            }
            catch (TimeoutException)
            {
                // The first instance is closing.
            }
        }

        private static void Listen()
        {
            while (!stopping)
            {
                var args = new List<string>();
                // A new server stream per connection, because each client is read until it closes
                // the pipe.
                using (var server = new NamedPipeServerStream(channelName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    var reader = new StreamReader(server);
                    string line;
                    // ReadLine returns null once the client disconnects, ending this message.
                    while ((line = reader.ReadLine()) != null)
                    {
                        args.Add(line);
                    }
                }

                // The flag is checked again because Cleanup's wake-up connect arrives after
                // stopping was set.
                if (!stopping)
                {
                    try
                    {
                        ActivateFirstInstance(args);
                    }
                    catch (Exception)
                    {
                        // The application could not be brought forward; it keeps running.
                    }
                }
            }
        }

        private static void ActivateFirstInstance(IList<string> args)
        {
            Application application = Application.Current;
            if (application != null)
            {
                // Dispatching moves the call from the listener thread to the application's UI
                // thread. The cast through object requires Application.Current to be a
                // TApplication.
                application.Dispatcher.BeginInvoke(new Action(() =>
                    ((TApplication)(object)application).SignalExternalCommandLineArgs(args)));
            }
        }
    }
}
