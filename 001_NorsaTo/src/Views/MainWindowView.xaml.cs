using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using NorsaTo.ViewModels;

namespace NorsaTo.Views
{
    public partial class MainWindowView : Window
    {
        public MainWindowView(MainWindowViewModel viewModel)
        {
            this.DataContext = viewModel;

            this.Loaded += (sender, e) =>
            {
                // The splash screen is closed only once the window has loaded, so no gap appears
                // without a window on screen.
                InstallBA.Model.Engine.CloseSplashScreen();
            };

            // Closing the window ends the dispatcher loop, which lets Run continue to Engine.Quit.
            this.Closed += (sender, e) => this.Dispatcher.InvokeShutdown();

            InitializeComponent();

            // The handle is created here, before the window is shown, so Apply gets a parent
            // window for the engine's prompts.
            viewModel.ViewWindowHandle = new WindowInteropHelper(this).EnsureHandle();
        }

        private void Background_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
