/*
 * Wraps an action as a WPF command that can always run, passing the command parameter to the
 * action unchanged.
 */
using System;
using System.Windows.Input;

namespace NorsaTo.ViewModels
{
	/// <summary>
	/// Runs an action; CanExecuteChanged follows CommandManager.RequerySuggested.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> execute;

		public RelayCommand(Action<object> execute)
		{
			this.execute = execute;
		}

		/// <summary>
		/// Handlers go straight onto the global RequerySuggested event, so they fire whenever WPF
		/// asks all commands to requery.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			execute(parameter);
		}
	}
}
