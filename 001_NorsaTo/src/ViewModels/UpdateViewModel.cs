/*
 * Holds the progress view's state. It stores whether the view is current and the progress value
 * written by the main view model's progress handlers, and it exposes IsUninstalling, which is read
 * live from the main view model.
 */
namespace NorsaTo.ViewModels
{
	public class UpdateViewModel : ViewModelBase
	{
		private MainWindowViewModel mainWindowViewModel;
		private bool isCurrentView;
		private double currentProgress = 0;
		public UpdateViewModel(MainWindowViewModel mainWindowViewModel)
		{
			this.mainWindowViewModel = mainWindowViewModel;
			this.IsCurrentView = false;
		}
		public bool IsCurrentView
		{
			get
			{
				return isCurrentView;
			}
			set
			{
				isCurrentView = value;
				OnPropertyChanged("IsCurrentView");
				// IsUninstalling has no notification of its own, so it is refreshed whenever the
				// view is switched in or out.
				OnPropertyChanged("IsUninstalling");
			}
		}
		public double CurrentProgress
		{
			get
			{
				return currentProgress;
			}
			set
			{
				currentProgress = value;
				OnPropertyChanged("CurrentProgress");
			}
		}
		public bool IsUninstalling
		{
			get { return mainWindowViewModel.IsUninstallation; }
		}

	}
}
