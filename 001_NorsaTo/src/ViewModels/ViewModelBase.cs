using System.ComponentModel;
using System.Diagnostics;

namespace NorsaTo.ViewModels
{
	/// <summary>
	/// ViewModelBase implements INotifyPropertyChanged
	/// </summary>
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Conditional("DEBUG") removes calls to this method from non-DEBUG builds.
		/// </summary>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName)
		{
			// Verify that the property name matches a real, 
			// public, instance property on this object.
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
			}
		}
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copied to a local first, so a handler removed between the null check and the call
			// cannot cause a null invocation.
			PropertyChangedEventHandler temp = PropertyChanged;
			if (temp != null)
			{
				PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
				temp(this, e);
			}

		}
		#endregion
	}
}
