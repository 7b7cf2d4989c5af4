/*
 * Holds the welcome view's state. The Show* methods on the main view model toggle IsCurrentView,
 * and NextCommand starts the install through PerformInstall, which switches to the progress view
 * unless the run is silent.
 */
using System.Windows.Input;

namespace NorsaTo.ViewModels
{
	public class WelcomeViewModel : ViewModelBase
	{
		private ICommand nextCommand;
		private MainWindowViewModel mainWindowViewModel;
		private bool isCurrentView;


		public WelcomeViewModel(MainWindowViewModel mainWindowViewModel)
		{
			this.mainWindowViewModel = mainWindowViewModel;
			this.IsCurrentView = false;
		}
		public bool IsCurrentView
		{
			get { return isCurrentView; }
			set { isCurrentView = value; OnPropertyChanged("IsCurrentView"); }
		}
		public ICommand NextCommand
		{
			get
			{
				if (nextCommand == null)
				{
					// The command is created on first access and reused. It has no CanExecute
					// condition.
					nextCommand = new RelayCommand(
							param =>
							{
								mainWindowViewModel.PerformInstall();
							}
					);
				}
				return nextCommand;
			}
		}
	}
}
