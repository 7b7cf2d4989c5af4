/*
 * Drives the setup window from the WiX bootstrapper engine's events. The constructor subscribes
 * the handlers. The detection handlers record whether the core package is present, being updated
 * or being downgraded, and OnDetectComplete uses those flags to choose between an uninstall, an
 * automatic plan, a silent install or the welcome view. OnPlanComplete starts Apply. The progress
 * handlers combine cache and execute percentages and hand Cancel back to the engine once the user
 * confirms cancelling. OnApplyComplete stores the exit status and then either shows the complete
 * view or shuts down the dispatcher. The Show* methods mark exactly one of the three child view
 * models as current.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace NorsaTo.ViewModels
{
	/// <summary>
	/// Handles state management for the installation for UI changes
	/// </summary>
	public class MainWindowViewModel : ViewModelBase
	{
		private ICommand closeCommand;
		public delegate void Action();
		/// <summary>
		/// Written by OnRequestClose under lock(this), and read by the progress handlers and
		/// OnExecuteError to answer the engine with Cancel.
		/// </summary>
		private bool canceled;
		private InstallationState installState;
		private DetectionState detectState;
		/// <summary>
		/// Divisor for the combined progress, set by OnApplyPhaseCount before cache or execute
		/// progress arrives.
		/// </summary>
		private int phaseCount;
		private int overallCacheProgress;
		private int overallExecuteProgress;
		/// <summary>
		/// These flags are only ever set to true by the detection handlers. ShowWelcomeView and
		/// OnDetectComplete read them after detection ends.
		/// </summary>
		private bool isUpdate = false;
		private bool isMsiDetected = false;
		private bool isDowngrade = false;
		private const string COREMSIPACKAGEID = "SWSMPackage";

		public MainWindowViewModel()
		{
			WelcomeViewModel = new WelcomeViewModel(this);
			UpdateViewModel = new UpdateViewModel(this);
			CompleteViewModel = new CompleteViewModel(this);

			// All later behaviour runs from these subscriptions, so the engine must not start
			// detection before this constructor finishes.
			InstallBA.Model.Bootstrapper.DetectBegin += OnDetectBegin;
			InstallBA.Model.Bootstrapper.DetectComplete += OnDetectComplete;
			InstallBA.Model.Bootstrapper.ApplyComplete += OnApplyComplete;
			InstallBA.Model.Bootstrapper.ApplyPhaseCount += OnApplyPhaseCount;
			InstallBA.Model.Bootstrapper.ExecuteProgress += OnExecuteProgress;
			InstallBA.Model.Bootstrapper.CacheAcquireProgress += OnCacheAcquireProgress;
			InstallBA.Model.Bootstrapper.PlanComplete += OnPlanComplete;
			InstallBA.Model.Bootstrapper.Error += OnExecuteError;
			InstallBA.Model.Bootstrapper.DetectRelatedMsiPackage += Bootstrapper_DetectRelatedMsiPackage;
			InstallBA.Model.Bootstrapper.DetectPackageComplete += Bootstrapper_DetectPackageComplete;

			this.ProductName = InstallBA.Model.BundleName;
		}

		void Bootstrapper_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
		{
			// Only events for the core package id count. A major upgrade or minor update marks an
			// update, and a downgrade marks a newer installed version.
			if (e.PackageId == COREMSIPACKAGEID)
			{
				if (e.Operation == RelatedOperation.MajorUpgrade || e.Operation == RelatedOperation.MinorUpdate)
				{
					isUpdate = true;
				}
			}
			
			if (e.PackageId == COREMSIPACKAGEID && e.Operation == RelatedOperation.Downgrade)
			{
				isDowngrade = true;
			}
		}

		void Bootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
		{
			// Any other state leaves the flag unchanged, so once it is set it stays set for the
			// session.
			if (e.PackageId == COREMSIPACKAGEID && e.State == PackageState.Present)
			{
				isMsiDetected = true;
			}
		}

		void OnPlanComplete(object sender, PlanCompleteEventArgs e)
		{
			if (e.Status >= 0)
			{
				// The state before Applying is saved so that OnExecuteError can return to it when
				// the user declines a prompt during apply.
				PreApplyState = InstallState;
				InstallState = InstallationState.Applying;
				InstallBA.Model.Engine.Apply(ViewWindowHandle);
			}
			else
			{
				InstallState = InstallationState.Failed;
			}
		}

		void OnExecuteError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
		{
			// Shares the lock with OnRequestClose, so the cancel answer and this check do not
			// interleave.
			lock (this)
			{
				ErrorMessage = e.ErrorMessage;
				if (!this.Canceled)
				{
					// A UserCancelled code while applying sends the UI back to the saved state,
					// and any other error marks the install failed.
					if (this.InstallState == InstallationState.Applying && e.ErrorCode == (int)Error.UserCancelled)
					{
						this.InstallState = this.PreApplyState;
					}
					else
					{
						installState = InstallationState.Failed;
					}
				}
				else
				{
					// If the user requested cancel, ignore the error and tell the engine to quit.
					e.Result = Result.Cancel;
				}
			}
		}

		public WelcomeViewModel WelcomeViewModel
		{
			get; private set;
		}
		public UpdateViewModel UpdateViewModel
		{
			get; private set;
		}
		public CompleteViewModel CompleteViewModel
		{
			get; private set;
		}
		public string ErrorMessage
		{
			get; private set;
		}
		public string ProductName
		{
			get;
		}
		public string NewLogPath
		{
			get;
			set;

		}
		public bool SilentInstall
		{
			get; set;
		}
		private bool isCloseEnabled;
		public bool IsCloseEnabled
		{
			get { return isCloseEnabled; }
			set
			{
				if (this.isCloseEnabled != value)
				{
					this.isCloseEnabled = value;
					this.OnPropertyChanged("IsCloseEnabled");
				}
			}
		}
		public IntPtr ViewWindowHandle
		{
			get; internal set;
		}

		internal void ShowWelcomeView()
		{
			this.IsCloseEnabled = true;
			this.WelcomeViewModel.IsCurrentView = true;
			this.UpdateViewModel.IsCurrentView = false;
			this.CompleteViewModel.IsCurrentView = false;

			// Both branches queue their dialog on the UI dispatcher with BeginInvoke, so this
			// method returns before the message box appears.
			if (InstallBA.Model.Command.Action == LaunchAction.Install && isDowngrade)
			{
				InstallBA.Model.Engine.Log(LogLevel.Verbose, "Downgrade detected");
				InstallBA.Dispatcher.BeginInvoke(new Action(() =>
				{
					MessageBox.Show(InstallBA.MainView, string.Format("A newer version of {0} is already installed.", ProductName), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
					this.OnRequestClose();
				}));
			}
			else if (InstallBA.Model.Command.Action == LaunchAction.Install && !isUpdate && isMsiDetected)
			{
				InstallBA.Dispatcher.BeginInvoke(new Action(() =>
				{
					InstallBA.Model.Engine.Log(LogLevel.Verbose, "Current installer version detected");
					if (MessageBox.Show(InstallBA.MainView, string.Format("{0} of version {1} is already installed, would you like to uninstall?", ProductName,InstallBA.Model.Version), "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
					{
						// IsUninstallation is set before ShowUpdateView, because
						// UpdateViewModel.IsCurrentView raises IsUninstalling and the view then
						// reads the new value.
						IsUninstallation = true;
						ShowUpdateView();
						InstallBA.Model.Engine.Log(LogLevel.Verbose, "Invoking uninstall for currently installed bundle");
						InstallBA.Plan(LaunchAction.Uninstall);
					}
					else
					{
						this.OnRequestClose();
					}
				}));
			}
		}
		internal void ShowUpdateView()
		{
			this.IsCloseEnabled = false;
			this.WelcomeViewModel.IsCurrentView = false;
			this.UpdateViewModel.IsCurrentView = true;
			this.CompleteViewModel.IsCurrentView = false;
		}
		internal void ShowCompleteView(bool installFailed = false)
		{
			this.IsCloseEnabled = true;
			this.WelcomeViewModel.IsCurrentView = false;
			this.UpdateViewModel.IsCurrentView = false;
			this.CompleteViewModel.IsCurrentView = true;
			// Success needs both no failure flag and the Applied state; otherwise both completion
			// flags are cleared so the view shows failure.
			if (!installFailed && this.InstallState == InstallationState.Applied)
			{
				if (IsUninstallation)
				{
					this.CompleteViewModel.UnInstallComplete = true;

				}
				else
				{
					this.CompleteViewModel.InstallComplete = true;
				}
			}
			else
			{
				this.CompleteViewModel.UnInstallComplete = false;
				this.CompleteViewModel.InstallComplete = false;

			}
		}
		public void PerformInstall()
		{
			// A silent install stays on the current view and goes straight to planning.
			if (!SilentInstall)
			{
				this.ShowUpdateView();
			}
			InstallBA.Plan(LaunchAction.Install);
		}
		public ICommand CloseCommand
		{
			get
			{
				if (closeCommand == null)
				{
					// Created on first access and reused after that.
					closeCommand = new RelayCommand(param => OnRequestClose());
				}
				return closeCommand;
			}
		}
		public void OnRequestClose()
		{
			// While applying, closing only asks to cancel and records the answer in Canceled.
			// The progress handlers and OnExecuteError then return Cancel to the engine, and the
			// window stays open.
			if (installState == InstallationState.Applying)
			{
				lock (this)
				{
					Canceled = MessageBoxResult.Yes == MessageBox.Show(InstallBA.MainView, "Are you sure you want to cancel?", "Setup", MessageBoxButton.YesNo, MessageBoxImage.Error);
				}
			}
			else
			{
				// After a non-uninstall session, the executable in the install directory is
				// launched. A launch failure is only logged, so the window still closes.
				if (!IsUninstallation)
				{
					try
					{
						Process.Start(new ProcessStartInfo()
						{
							FileName = Path.Combine(InstallDirectory, "WSMWatchdog.exe"),
							WorkingDirectory = InstallDirectory,
							UseShellExecute = true 
						});
					}
					catch (Exception e)
					{
						InstallBA.Model.Engine.Log(LogLevel.Verbose, "Failed to launch on exit: " + e.Message);
					}
				}
				InstallBA.MainView.Close();
			}
		}
		public bool Canceled
		{
			get
			{
				return canceled;
			}
			set
			{
				if (canceled != value)
				{
					canceled = value;
					OnPropertyChanged("Canceled");
				}
			}
		}
		public DetectionState DetectState
		{
			get
			{
				return detectState;
			}
			set
			{
				if (detectState != value)
				{
					detectState = value;
					OnPropertyChanged("DetectState");
				}
			}
		}
		/// <summary>
		/// PropertyChanged is raised only when the value actually changes.
		/// </summary>
		public InstallationState InstallState
		{
			get
			{
				return installState;
			}
			set
			{
				if (installState != value)
				{
					installState = value;
					OnPropertyChanged("InstallState");
				}
			}
		}
		public InstallationState PreApplyState
		{
			get;
			set;
		}
		/// <summary>
		/// This has no backing field; it reads and writes the shared model's directory.
		/// </summary>
		public string InstallDirectory
		{
			get
			{
				return InstallBA.Model.InstallDirectory;
			}
			set
			{
				if (InstallBA.Model.InstallDirectory != value)
				{
					InstallBA.Model.InstallDirectory = value;
					OnPropertyChanged("InstallDirectory");
				}
			}
		}
		public bool IsUninstallation
		{
			get;
			internal set;
		}

		private void OnDetectBegin(object sender, DetectBeginEventArgs e)
		{
			// PlannedAction is reset to Unknown at the start of each detection.
			this.DetectState = e.Installed ? DetectionState.Present : DetectionState.Absent;
			InstallBA.Model.PlannedAction = LaunchAction.Unknown;
		}
		private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
		{
			// An uninstall command is planned whatever the detection status. Otherwise a
			// successful detection picks the path: a non-full, non-silent display plans without
			// the welcome view, a silent run installs, and a full display shows the welcome view.
			this.InstallState = InstallationState.Waiting;
			if (InstallBA.Model.Command.Action == LaunchAction.Uninstall)
			{
				this.IsUninstallation = true;
				this.ShowUpdateView();
				InstallBA.Model.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for uninstall");
				InstallBA.Plan(LaunchAction.Uninstall);
			}
			else if (e.Status >= 0)
			{
				if (InstallBA.Model.Command.Display != Display.Full && !SilentInstall)
				{
					// In the non-interactive path, a downgrade closes the installer and an already
					// present core package without an update is uninstalled. These are the same
					// checks ShowWelcomeView makes, but without dialogs.
					if (InstallBA.Model.Command.Action == LaunchAction.Install && isDowngrade)
					{
						InstallBA.Model.Engine.Log(LogLevel.Verbose, "Downgrade detected, exiting installer");
						this.OnRequestClose();
					}
					else if (InstallBA.Model.Command.Action == LaunchAction.Install && !isUpdate && isMsiDetected)
					{
						InstallBA.Model.Engine.Log(LogLevel.Verbose, "Invoking uninstall for currently installed bundle in non-interactive mode");
						InstallBA.Plan(LaunchAction.Uninstall);
					}
					else
					{
						InstallBA.Model.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
						InstallBA.Plan(InstallBA.Model.Command.Action);
					}
				}
				else if (SilentInstall)
				{
					PerformInstall();
				}
				else
				{
					this.ShowWelcomeView();
				}
			}
			else
			{
				this.InstallState = InstallationState.Failed;
				// On a failed detection, a silent run closes and an interactive run shows the
				// failed complete view.
				if (SilentInstall)
				{
					this.OnRequestClose();
				}
				else
				{
					this.ShowCompleteView(true);
				}
			}
			// Makes WPF re-query CanExecute on its commands after the state change, run through
			// the UI dispatcher.
			InstallBA.Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
		}
		private void OnApplyPhaseCount(object sender, ApplyPhaseCountArgs e)
		{
			this.phaseCount = e.PhaseCount;
		}
		private void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
		{
			this.overallCacheProgress = e.OverallPercentage;
			e.Result = Canceled ? Result.Cancel : Result.Ok;
			// Uses integer division. For example, with 2 phases, cache at 100 and execute at 51,
			// the sum 151 divided by 2 gives 75.
			this.UpdateViewModel.CurrentProgress = (this.overallCacheProgress + this.overallExecuteProgress) / this.phaseCount;
		}
		private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
		{
			this.overallExecuteProgress = e.OverallPercentage;
			e.Result = Canceled ? Result.Cancel : Result.Ok;
			this.UpdateViewModel.CurrentProgress = (this.overallCacheProgress + this.overallExecuteProgress) / this.phaseCount;
		}

		private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
		{
			// The apply status (0 on success) is the exit code that InstallBA hands to Burn.
			InstallBA.Model.Result = e.Status;

			// Only a full, non-silent display shows the result view. Every other run ends the
			// dispatcher loop so the process can exit.
			if (InstallBA.Model.Command.Display == Display.Full && !SilentInstall)
			{
				// Both the callback's Result and its Status must be non-negative to count as
				// applied.
				if (e.Result >= 0 && e.Status >= 0)
				{
					this.InstallState = InstallationState.Applied;
					this.ShowCompleteView();
				}
				else
				{
					this.InstallState = InstallationState.Failed;
					this.ShowCompleteView(true);
				}
			}
			else
			{
				InstallBA.Dispatcher.InvokeShutdown();
			}
		}
	}
}
