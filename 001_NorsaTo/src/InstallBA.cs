using System.IO;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using NorsaTo.ViewModels;
using NorsaTo.Views;

namespace NorsaTo
{
    /// <summary>
    /// Burn bootstrapper application entry; the engine calls Run on its own thread, which then owns
    /// the dispatcher and the UI.
    /// </summary>
    public class InstallBA : BootstrapperApplication
    {
        /// <summary>
        /// Static so views and view models reach the engine without being handed the model; set
        /// once in Run before any window is built.
        /// </summary>
        public static Model Model { get; private set; }
        public static Dispatcher Dispatcher { get; private set; }
        public static MainWindowView MainView { get; private set; }
        public static string AssemblyPath { get; private set; }

        /// <summary>
        /// The action is stored before Plan so later engine callbacks can read which action was
        /// requested.
        /// </summary>
        public static void Plan(LaunchAction action)
        {
            Model.PlannedAction = action;
            Model.Engine.Plan(Model.PlannedAction);
        }

        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Running the Install BA.");

            // Create Model and Dispatcher
            Model = new Model(this);
            // Captured before the window exists so later marshalling targets the thread that runs
            // the message loop.
            Dispatcher = Dispatcher.CurrentDispatcher;
            // Folder of this assembly; the welcome page reads its licence file from here.
            AssemblyPath = Path.GetDirectoryName(GetType().Assembly.Location);

            var viewModel = new MainWindowViewModel();

            // Begin detection
            Engine.Detect();

            // Forced to false, so the inner check below always passes and the window shows
            // whenever Display is Passive or Full.
            viewModel.SilentInstall = false;

            // If the UI is enabled, the user has opted to perform an action via the UI or the action requires the UI
            if (Model.Command.Display == Display.Passive ||
                Model.Command.Display == Display.Full)
            {
                if (viewModel.SilentInstall == false)
                {
                    Engine.Log(LogLevel.Verbose, "Creating UI.");

                    // Create the main window
                    MainView = new MainWindowView(viewModel);
                    MainView.Show();
                }
            }

            // Begin message loop
            Dispatcher.Run();

            // Reached only after Dispatcher.Run returns, when the main window closes and shuts the
            // dispatcher down; Result is the exit code handed to Burn.
            Engine.Quit(Model.Result);
        }
    }
}
