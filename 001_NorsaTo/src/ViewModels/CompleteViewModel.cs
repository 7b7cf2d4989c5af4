/*
 * Backs the installer's final screen. It exposes whether an install or an uninstall completed and
 * derives a failure flag from both. It forwards the error text and the close request to the
 * MainWindowViewModel it was given, and raises change notifications so that bindings refresh.
 */
using System.Windows;
using System.Windows.Input;

namespace NorsaTo.ViewModels
{
    public class CompleteViewModel: ViewModelBase
    {
        private MainWindowViewModel mainWindowViewModel;
        private ICommand closeCommand;
        private bool isCurrentView;
        private bool installComplete;
        private bool uninstallComplete;

        public CompleteViewModel(MainWindowViewModel mainWindowViewModel)
        {
            this.mainWindowViewModel = mainWindowViewModel;
            this.IsCurrentView = false;
        }

        // View resources
        public ResourceDictionary ViewResources { get; set; }

        // Complete setup resources
        public bool IsCurrentView { get { return isCurrentView; } set { isCurrentView = value; OnPropertyChanged("IsCurrentView"); } }
        /// <summary>
        /// Setting either completion flag also notifies InstallationFailed and ErrorMessage,
        /// because those two are computed and have no setters to raise events of their own.
        /// </summary>
        public bool InstallComplete { get { return installComplete; } set { installComplete = value; OnPropertyChanged("InstallComplete"); OnPropertyChanged("InstallationFailed"); OnPropertyChanged("ErrorMessage"); } }
        public bool UnInstallComplete { get { return uninstallComplete; } set { uninstallComplete = value; OnPropertyChanged("UnInstallComplete"); OnPropertyChanged("InstallationFailed"); OnPropertyChanged("ErrorMessage"); } }
        /// <summary>
        /// This is true whenever neither flag is set, including on a fresh instance before any
        /// result arrives.
        /// </summary>
        public bool InstallationFailed { get { return !InstallComplete && !UnInstallComplete; } }
        public string ErrorMessage { get { return mainWindowViewModel.ErrorMessage; } }

        // Commands
        public ICommand CloseCommand
        {
            get
            {
                if (this.closeCommand == null)
                {
                    // The command is created on first access and reused afterwards, and closing is
                    // left to the main window's view model.
                    this.closeCommand = new RelayCommand(param => this.mainWindowViewModel.OnRequestClose());
                }

                return this.closeCommand;
            }
        }
    }
}
