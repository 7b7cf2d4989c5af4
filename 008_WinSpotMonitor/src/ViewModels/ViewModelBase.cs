using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WinSpotMonitor.ViewModels
{
    /// <summary>
    /// Property change notification for the view models; disposal as in DisposableBase.
    /// </summary>
    public abstract class ViewModelBase : DisposableBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null or empty name tells the bindings that every property changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void NotifyAllPropertiesChanged()
        {
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Sets the field and notifies when the value changed; onChanged runs after the notice.
        /// </summary>
        protected bool UpdateProperty<T>(ref T field, T value, Action onChanged = null, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            if (onChanged != null)
            {
                onChanged();
            }
            return true;
        }
    }
}
