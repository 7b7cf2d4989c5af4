using System;
using System.Windows.Input;

namespace WinSpotMonitor.Interfaces
{
    /// <summary>
    /// A command whose Dispose detaches its CanExecuteChanged subscribers.
    /// </summary>
    public interface IRelayCommand : ICommand, IDisposable
    {
    }
}
