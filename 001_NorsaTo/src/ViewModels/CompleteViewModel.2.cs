using System.Windows;

namespace NorsaTo.ViewModels
{
	/// <summary>
	/// Backs the completion screen. ShowCompleteView sets at most one of InstallComplete and
	/// UnInstallComplete; both false means the run failed.
	/// </summary>
	public class CompleteViewModel : ViewModelBase
	{
		private MainWindowViewModel mainWindowViewModel;
		private bool isCurrentView;

		public CompleteViewModel(MainWindowViewModel mainWindowViewModel)
		{
			this.mainWindowViewModel = mainWindowViewModel;
			this.IsCurrentView = false;
		}
		public bool IsCurrentView
		{
			get { return isCurrentView; }
			set { isCurrentView = value; OnPropertyChanged("IsCurrentView"); }
		}

		private bool _InstallComplete;
		public bool InstallComplete
		{
			get
			{
				return _InstallComplete;
			}
			set
			{
				_InstallComplete = value;
				OnPropertyChanged("InstallComplete");
			}
		}
		private bool _unInstallComplete;
		public bool UnInstallComplete
		{
			get
			{
				return _unInstallComplete;
			}
			set
			{
				_unInstallComplete = value;
				OnPropertyChanged("UnInstallComplete");
			}
		}

	}
}
