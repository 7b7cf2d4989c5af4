/*
 * Keeps a configured application running and responsive, and shows a tray icon. A one-shot timer
 * fires a check about every 10 seconds while a marker file in the common application data folder
 * exists. If a process with the configured name is found, the check sends it a probe over a
 * loopback TCP socket and kills it when the reply is not OK, the probe fails, or a video-loss
 * report passes a rate limit. If no such process is found, the check launches the executable from
 * the watchdog's own directory. After a kill, later ticks look for the Windows error-reporting
 * process and kill it. The tray icon's Open item launches the application, and its Exit item sends
 * the application a close message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using System.Configuration;
using System.Collections.Generic;
using Timer = System.Timers.Timer;
using log4net;
using log4net.Config;
using System.Diagnostics.CodeAnalysis;

namespace WSMWatchdog
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class Program
	{
		/// <summary>
		/// Every probe and close message goes to this loopback address on port 8896.
		/// </summary>
		private static readonly IPAddress Localhost = IPAddress.Parse("127.0.0.1");

		private static readonly log4net.ILog Log = LogManager.GetLogger(typeof (Program));
		private static readonly string WerApplicationName = "WerFault";
		/// <summary>
		/// Set when the monitored application is killed; while it is true, each tick that passes
		/// the marker-file check also looks for the error-reporting process.
		/// </summary>
		private static bool CheckWerFault = false;
		/// <summary>
		/// Times of video-loss events that caused a restart. Only the check callback touches this
		/// list, and the one-shot timer keeps that callback from overlapping itself.
		/// </summary>
		private static List<DateTime> listVideoLoss = new List<DateTime>();

		/// <summary>
		/// Milliseconds between checks. AutoReset is false and the callback re-enables the timer at
		/// its end, so this gap runs from the end of one check to the start of the next.
		/// </summary>
		private const int CheckDelay = 10000;
		private const int StreamReadTimeout = 10000;
		/// <summary>
		/// Messages are newline-terminated ASCII. A reply is compared as a whole string, so it must
		/// match exactly, including the trailing newline.
		/// </summary>
		private const string MessageOk = "SWSMOK\n";
		private const string MessageVideoLoss = "SWSMVideoLoss\n";
		private const string MessageVideoRestored = "SWSMVideoRestored\n";
		private const string MessageClose = "SWSMClose\n";
		private const string MessageAck = "SWSMAck\n";
		private const string MessageCheck = "SWSMCheck\n";

		private static Timer checkTimer = new Timer(CheckDelay);
        /// <summary>
        /// The tray icon shown at startup is hidden 250 ms later, and the check callback shows it
        /// again once the application is running or started.
        /// </summary>
        private static Timer hideTrayIconTimer = new Timer(250);
		private static NotifyIcon notifyIcon;

	    private static string executableName = ConfigurationManager.AppSettings["ExecutableName"];
        private static string applicationName = ConfigurationManager.AppSettings["ApplicationName"];
	    /// <summary>
	    /// Built from the common application data folder plus the configured file name. While this
	    /// file is missing, the callback neither probes nor launches anything.
	    /// </summary>
	    private static string programActiveFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + ConfigurationManager.AppSettings["ProgramActiveFile"];

		private static string startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		private static bool restartApplication = false;

		/// <summary>
		/// Counts the ticks since the last kill on which the error-reporting process was looked
		/// for.
		/// </summary>
		private static int checkWerFaultCounter = 0;

		public static ManualResetEvent TcpClientConnected = new ManualResetEvent(false);

		private static void checkTimer_Callback(Object source, System.Timers.ElapsedEventArgs e)
		{
			// Keeps the timer stopped while the check runs. The early return below and the final
			// line both re-enable it.
			checkTimer.Enabled = false;

			if (!File.Exists(programActiveFile))
			{
				checkTimer.Enabled = true;
				return;
			}

			if (IsProcessOpen(applicationName))
			{
				try
				{
					// Shows the icon again after the startup hide timer has hidden it.
					notifyIcon.Visible = true;
					restartApplication = false;

					using(TcpClient tcpClient = new TcpClient())
					{
						try
						{
							Byte[] sendBytes = Encoding.ASCII.GetBytes(MessageCheck);

						    tcpClient.Connect(Localhost, 8896);
						    NetworkStream stream = tcpClient.GetStream();

						    stream.Write(sendBytes, 0, sendBytes.Length);

						    Byte[] receiveByte = new byte[1024];
						    stream.ReadTimeout = StreamReadTimeout;
						    // A single Read returns whatever bytes arrived first, up to 1024. If
						    // nothing arrives within the read timeout, Read throws, and the catch
						    // below marks the application for a restart.
						    stream.Read(receiveByte, 0, receiveByte.Length);

						    // The buffer starts zero-filled, so trimming trailing NULs leaves only
						    // the received text. For example, "SWSMOK\n" followed by 1017 zero
						    // bytes becomes exactly MessageOk.
						    string message = Encoding.ASCII.GetString(receiveByte).TrimEnd('\0');

						    if (message != MessageOk)
						    {
						        switch (message)
						        {
                                    case MessageVideoLoss:

                                        // Rate limit on video-loss restarts: ignored when two
                                        // losses were already acted on within the last 60 minutes.
                                        // Losses over 24 hours old are forgotten; a VideoRestored
                                        // reply clears the list.
                                        listVideoLoss.RemoveAll(time => DateTime.Now.Subtract(time).TotalHours > 24);
                                        // Example: losses at 10:00 and 10:30 were acted on. A loss
                                        // at 10:45 sees two entries within 60 minutes, so it is
                                        // ignored and not recorded. A loss at 11:05 sees only the
                                        // 10:30 entry, so it is accepted.
                                        if (listVideoLoss.Count(time => DateTime.Now.Subtract(time).TotalMinutes < 60.0) >= 2)
                                        {
                                            break;
                                        }

                                        listVideoLoss.Add(DateTime.Now);
                                        restartApplication = true;
                                        Console.WriteLine($"Application {applicationName} has sent a video loss event.");
                                        Log.Info($"Application {applicationName} has sent a video loss event.");
                                        break;

						            // A restore report clears the loss history and does not
						            // trigger a restart.
						            case MessageVideoRestored:
                                        listVideoLoss.Clear();
                                        break;

                                    // Any other reply, including an empty one when the peer closes
                                    // without sending data, forces a restart.
                                    default:
                                        restartApplication = true;
                                        break;
						        }
							}
						}
						catch (Exception exception)
						{
						    // A refused connection, a read timeout or any other socket error
						    // counts as unresponsive.
						    restartApplication = true;

							Console.WriteLine(exception);
							Log.Error("Error Message: " + exception.Message);
						}
					}
				}
				catch (Exception exception)
				{
					Console.WriteLine(exception);
					Log.Error("Error Message: " + exception.Message);
				}

				// A restart here only kills the process. The relaunch happens on a later tick,
				// when the process is no longer found by name.
				if(restartApplication)
				{
					try
					{
                        Log.Info($"Application {applicationName} is open but is not responsive.");
						KillProcess(applicationName);

					    // Arms the error-reporting search, which starts in this same tick below
					    // with the counter at zero.
					    CheckWerFault = true;
					    checkWerFaultCounter = 0;

                        Log.Info($"Application {applicationName} has been closed.");
					}
					catch(Exception exception)
					{
                        Console.WriteLine(@"An error occured when closing " + applicationName);
                        Log.Error(@"An error occured when closing " + applicationName);
						Log.Error("Error Message: " + exception.Message);
					}
				}
			}
			else
			{
				try
				{
					StartSpotMonitor();

					Log.Info(@"Starting application " + executableName);
					notifyIcon.Visible = true;
				}
				catch(Exception exception)
				{
                    Console.WriteLine(@"An error occured when starting " + applicationName);
                    Log.Error(@"An error occured when starting " + applicationName);
					Log.Error("Error Message: " + exception.Message);
				}
			}

		    if (CheckWerFault)
		    {
		        Log.Info(@"Checking for " + WerApplicationName);

		        if (IsProcessOpen(WerApplicationName))
		        {
		            try
		            {
		                Log.Info($"Application {WerApplicationName} is open.");
		                KillProcess(WerApplicationName, true);

		                Log.Info($"Application {WerApplicationName} has been closed.");
		            }
		            catch (Exception exception)
		            {
		                Console.WriteLine(@"An error occured when closing " + WerApplicationName);
		                Log.Error(@"An error occured when closing " + WerApplicationName);
		                Log.Error("Error Message: " + exception.Message);
		            }

		            // Once found, the search stops. The counter is reset only by the next kill or
		            // by the limit below.
		            CheckWerFault = false;
		        }

		        ++checkWerFaultCounter;

		        // Counting starts on the kill tick, so the search covers that tick and up to five
		        // more ticks that pass the marker-file check.
		        if (checkWerFaultCounter >= 6)
		        {
		            CheckWerFault = false;
		            checkWerFaultCounter = 0;
		        }
		    }

			// Re-arms the one-shot timer, so the next check starts about 10 seconds after this one
			// ends.
			checkTimer.Enabled = true;
		}

		private static void StartSpotMonitor()
		{
			// Uses the watchdog's own folder as both the working directory and the location of the
			// executable.
			Process p = new Process();

			p.StartInfo.WorkingDirectory = startupPath;
			p.StartInfo.FileName = startupPath + "\\" + executableName;
			
			p.Start();
		}

		public static void Main()
		{
			// Loads the log4net settings from the application configuration before the first log
			// call.
			XmlConfigurator.Configure();
			Log.Info(@"initialized logging");

            checkTimer.Elapsed += checkTimer_Callback;
			// The timer fires once per arming; the callback re-enables it.
			checkTimer.AutoReset = false;
			checkTimer.Enabled = true;

			notifyIcon = new NotifyIcon();
            notifyIcon.Click += notifyIcon_Click;
            notifyIcon.DoubleClick += notifyIcon_Click;
            notifyIcon.Icon = Properties.Resources.spot_monitor_icon;
			notifyIcon.ContextMenu = new ContextMenu();
			notifyIcon.ContextMenu.MenuItems.Add("Open", notifyContextMenuOpen_Click);
			notifyIcon.ContextMenu.MenuItems.Add("Exit", notifyContextMenuExit_Click);
			notifyIcon.Text = @"Spot Monitor";
			// The icon is shown at startup, and hideTrayIconTimer hides it 250 ms later.
			notifyIcon.Visible = true;

		    hideTrayIconTimer.Elapsed += hideTrayIconTimer_Callback;
			hideTrayIconTimer.AutoReset = false;
			hideTrayIconTimer.Enabled = true;

			// Runs a message loop with no form, which keeps the tray icon and its menu handling
			// events.
			Application.Run();
		}

        private static void hideTrayIconTimer_Callback(object sender, System.Timers.ElapsedEventArgs e)
        {
            notifyIcon.Visible = false;
        }

		/// <summary>
		/// Hides the icon and asks the monitored application to close over the same socket
		/// protocol. The watchdog process itself keeps running.
		/// </summary>
		private static void notifyContextMenuExit_Click(object sender, EventArgs e)
		{
			try
			{
				using(TcpClient tcpClient = new TcpClient())
				{
					try
					{
                        notifyIcon.Visible = false;

						Byte[] sendBytes = Encoding.ASCII.GetBytes(MessageClose);

					    tcpClient.Connect(Localhost, 8896);
					    NetworkStream stream = tcpClient.GetStream();

					    stream.Write(sendBytes, 0, sendBytes.Length);

						Byte[] receiveByte = new byte[1024];
                        stream.ReadTimeout = StreamReadTimeout;
                        stream.Read(receiveByte, 0, receiveByte.Length);

						string message = Encoding.ASCII.GetString(receiveByte).TrimEnd('\0');

						// Every reply ends the same way; waiting for it only delays the handler by
						// up to the 10 second read timeout.
						switch(message)
						{
							case MessageAck:
							case MessageOk:
								break;

							default:
							    break;
						}
					}
					catch(Exception exception)
					{
						Console.WriteLine(exception);
						Log.Error("Error Message: " + exception.Message);
					}
				}
			}
			catch(Exception exception)
			{
				Console.WriteLine(exception);
				Log.Error("Error Message: " + exception.Message);
			}
		}

		/// <summary>
		/// Launches the executable without checking whether it is already running, so it can start
		/// a second instance.
		/// </summary>
		private static void notifyContextMenuOpen_Click(object sender, EventArgs e)
		{
			try
			{
				StartSpotMonitor();

				Log.Info(@"Opening application " + executableName);
			}
			catch(Exception exception)
			{
                Console.WriteLine(@"An error occured when opening " + applicationName);
                Log.Error(@"An error occured when opening " + applicationName);
				Log.Error("Error Message: " + exception.Message);
			}
		}

        private static void notifyIcon_Click(object sender, EventArgs e)
        {
            // The cast assumes mouse event data. Right clicks are ignored here, so they open the
            // context menu without launching the application.
            if(((MouseEventArgs) e).Button != MouseButtons.Right)
            { 
			    try
			    {
				    StartSpotMonitor();

				    Log.Info(@"Opening application " + executableName);
			    }
			    catch(Exception exception)
			    {
				    Console.WriteLine(@"An error occured when opening " + applicationName);
				    Log.Error(@"An error occured when opening " + applicationName);
				    Log.Error("Error Message: " + exception.Message);
			    }
            }
		}

		/// <summary>
		/// Matches ProcessName exactly and case-sensitively; that name excludes the ".exe"
		/// extension.
		/// </summary>
		static bool IsProcessOpen(string name)
		{
			foreach(Process process in Process.GetProcesses())
			{
				if(process.ProcessName.Equals(name))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// By default only the first matching process in enumeration order is killed. If nothing
		/// matches, the method does nothing.
		/// </summary>
		static void KillProcess(string name, bool closeAllInstances = false)
		{
		    foreach (Process process in Process.GetProcesses())
		    {
		        if (!process.ProcessName.Equals(name))
		            continue;

		        process.Kill();

		        if (!closeAllInstances)
		            break;
		    }
		}
	}
}
