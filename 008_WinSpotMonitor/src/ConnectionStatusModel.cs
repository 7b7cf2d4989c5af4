/*
 * Holds two bindable status pairs, one for the connection and one for the device, each made of a
 * text and a ConnectionStatusState. Every property write goes through UpdateProperty with the
 * property's own name, so bound views see each change. The text properties can be set directly.
 * The state properties have private setters, so each state changes only through the constructor,
 * SetStatus or SetDeviceStatus.
 */
using System.Runtime.CompilerServices;
using WinSpotMonitor.ViewModels;

namespace WinSpotMonitor
{
    public class ConnectionStatusModel : ViewModelBase
    {
        private string statusText;

        private ConnectionStatusState connectionStatusState;

        private string deviceStatusText;

        private ConnectionStatusState deviceConnectionStatusState;

        /// <summary>
        /// Only the connection pair is set here; the device text and state keep their default
        /// values until SetDeviceStatus is called.
        /// </summary>
        public ConnectionStatusModel(string statusText, ConnectionStatusState connectionStatusState)
        {
            this.StatusText = statusText;
            this.ConnectionStatusState = connectionStatusState;
        }

        /// <summary>
        /// Text is set before state, so a view reacting to the state change already sees the new
        /// text.
        /// </summary>
        public void SetStatus(string statusText, ConnectionStatusState connectionStatusState)
        {
            this.StatusText = statusText;
            this.ConnectionStatusState = connectionStatusState;
        }

        public string StatusText
        {
            get { return statusText; }
            set { this.UpdateProperty(ref statusText, value, null, "StatusText"); }
        }

        public ConnectionStatusState ConnectionStatusState
        {
            get { return connectionStatusState; }
            private set { this.UpdateProperty(ref connectionStatusState, value, null, "ConnectionStatusState"); }
        }

        /// <summary>
        /// Counterpart of SetStatus for the device pair; it leaves the connection pair untouched.
        /// </summary>
        public void SetDeviceStatus(string statusText, ConnectionStatusState connectionStatusState)
        {
            this.DeviceStatusText = statusText;
            this.DeviceConnectionStatusState = connectionStatusState;
        }

        public string DeviceStatusText
        {
            get { return deviceStatusText; }
            set { this.UpdateProperty(ref deviceStatusText, value, null, "DeviceStatusText"); }
        }

        public ConnectionStatusState DeviceConnectionStatusState
        {
            get { return deviceConnectionStatusState; }
            private set { this.UpdateProperty(ref deviceConnectionStatusState, value, null, "DeviceConnectionStatusState"); }
        }
    }
}
