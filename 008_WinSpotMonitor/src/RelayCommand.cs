/*
 * Adapts a pair of delegates to a WPF command. Execute calls the action, and CanExecute calls the
 * predicate or returns true when none was given. CanExecuteChanged subscribers are forwarded to
 * CommandManager.RequerySuggested and also recorded, so that Dispose can unsubscribe every one of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using WinSpotMonitor.Interfaces;

namespace WinSpotMonitor
{
    public class RelayCommand : IRelayCommand
    {
        private readonly Predicate<object> canExecute;
        private readonly Action<object> execute;

        /// <summary>
        /// Without a predicate, the command can always be executed.
        /// </summary>
        public RelayCommand(Action<object> execute) : this(execute, null) { }

        /// <summary>
        /// Records each subscriber so that Dispose can remove it from
        /// CommandManager.RequerySuggested.
        /// </summary>
        private readonly List<EventHandler> canExecuteSubscribers = new List<EventHandler>();
        /// <summary>
        /// A null execute action throws here, so Execute needs no null check.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                this.canExecuteSubscribers.Add(value);
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
                this.canExecuteSubscribers.Remove(value);
            }
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }

        public void Dispose()
        {
            // A copy is walked, since each removal also drops the handler from the list.
            new List<EventHandler>(this.canExecuteSubscribers).ForEach(h => { CanExecuteChanged -= h; });
            this.canExecuteSubscribers.Clear();
        }
    }
}
