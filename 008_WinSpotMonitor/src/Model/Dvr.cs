/*
 * Holds a monitored recorder's connection details: address, port, protocol, login data, cloud
 * identity and permissions. Setting HostName resolves the name and stores the first address in
 * ResolvedIpAddress. A later change of that address raises IpAddressChanged with DvrId.
 * Credentials chooses between remote and locally entered login data. UniqueId yields CloudId for
 * cloud entries, otherwise DvrId as text.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security;
using log4net;
using LandaTia.Core;
using LandaTia.Core.Network;
using LandaTia.WebClient;

namespace WinSpotMonitor.Model
{
    public class Dvr
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Dvr));
        /// <summary>
        /// Joins user name and company id, so user "op" with company "7" becomes "op..7".
        /// </summary>
        public const string UserCompanyFormat = "{0}..{1}";
        public const int HttpsDefaultPort = 443;

        public EventHandler<long> IpAddressChanged;

        private string hostName;
        private IDnsHelper dnsHelper;

        public Dvr()
            : this(0)
        {
        }

        /// <summary>
        /// New instances default to HTTPS on port 443 with an empty permission list.
        /// </summary>
        public Dvr(long dvrId)
        {
            DvrId = dvrId;
            Permissions = new ReadOnlyCollection<string>(new System.Collections.Generic.List<string>());
            SecureHttp = true;
            Port = HttpsDefaultPort;
            ConnectionSettings = new DeviceConnectionSettingsDef();
        }

        public long DvrId { get; private set; }

        public string ServerName { get; set; }

        public string HostName
        {
            get { return hostName; }

            set
            {
                // hostName changes only when the name is non-empty and is either an IPv4 literal
                // or resolves to at least one address; otherwise the previous value stays.
                UpdateDvrHostName(value);
            }
        }

        public string ResolvedIpAddress { get; set; }
        
        private void UpdateDvrHostName(string name)
        {
            try
            {
                // Captured before any change, so the first successful resolution sets the address
                // without raising IpAddressChanged.
                bool dnsLookupNeverDone = ResolvedIpAddress == null;

                // A null or empty name leaves both hostName and ResolvedIpAddress untouched.
                if (string.IsNullOrEmpty(name)) return;
                if (!IsIpAddress(name))
                {
                    // If we only have the fully qualified host name, do dns lookup on it.
                    if (dnsHelper == null)
                        dnsHelper = new DotNetDnsHelper();
                    // The helper is created on first use and reused for later lookups.
                    IPAddress[] possibleIps = dnsHelper.GetHostAddresses(name);
                    if (possibleIps.Length > 0)
                    {
                        hostName = name;
                        // Only the first returned address is kept; the rest are ignored.
                        var newResolvedIp = possibleIps[0].ToString();
                        if (ResolvedIpAddress != newResolvedIp)
                        {
                            ResolvedIpAddress = newResolvedIp;
                            // Do not notify on the first resolution.
                            if (!dnsLookupNeverDone)
                            {
                                EventNotifier.NotifyEvent(this, IpAddressChanged, DvrId);
                            }
                        }
                    }                        
                }
                else
                {
                    hostName = name;
                    // An IPv4 literal serves as its own resolved address, with no lookup.
                    if (ResolvedIpAddress != HostName)
                    {
                        ResolvedIpAddress = HostName;
                        // Do not notify on the first resolution.
                        if (!dnsLookupNeverDone)
                        {
                            EventNotifier.NotifyEvent(this, IpAddressChanged, DvrId);
                        }
                    }
                }            
            }
            catch (Exception e)
            {
                // Lookup failures are logged and swallowed, so the setter never throws. Fields
                // assigned before the exception keep their new values.
                Log.Error(string.Format("Error resolving host name {0}: {1}", name, e));
            }
        }

        private bool IsIpAddress(string value)
        {
            IPAddress address;
            // IPv6 literals fail the family check and go through the DNS lookup path instead.
            bool isIP = IPAddress.TryParse(value, out address) &&
                        address.AddressFamily == AddressFamily.InterNetwork;
            if (isIP)
                return true;
            return false;
        }

        public int Port { get; set; }

        public bool SecureHttp { get; set; }

        //userName used to remotely log in
        public string UserName { get; set; }

        //userEnteredUserName is username that will not exist remotely just locally for the user can use to manage downed unit
        public string UserEnteredUserName { get; set; }

        //UserEnteredPassword is password that will not exist remotely just locally for the user can use to manage downed unit
        public SecureString UserEnteredPassword { get; set; }

        public string CloudId { get; set; }

        public string CompanyId { get; set; }

        public string CompanyName { get; set; }

        public bool IsFromCloud
        {
            get { return !string.IsNullOrWhiteSpace(CloudId); }
        }

        public ConnectionType ClientConnectionType { get; set; }

        public ReadOnlyCollection<string> Permissions { get; set; }

        public DeviceConnectionSettingsDef ConnectionSettings { get; set; }

        public DotNetCredential Credentials
        {
            get
            {
                // Locally entered credentials apply only when no remote UserName is set.
                if (string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserEnteredUserName))
                {
                    return new DotNetCredential(UserEnteredUserName, UserEnteredPassword);
                }

                string password = Password;

                // Without a company id the plain user name is used; otherwise the name is combined
                // with the company via UserCompanyFormat.
                if (string.IsNullOrEmpty(CompanyId))
                    return new DotNetCredential(UserName, password);
            
                return new DotNetCredential(string.Format(UserCompanyFormat, UserName, CompanyId), password);
            }
        }

        public string Name
        {
            // Falls back to the locally entered name when there is no remote one.
            get { return UserName ?? UserEnteredUserName; }
        }

        public string Password { get; set; }

        public string DisplayName
        {
            get { return ServerName ?? Name; }
        }

        public string UniqueId()
        {
            // IsFromCloud is true whenever CloudId has non-whitespace text.
            return IsFromCloud == true
                ? CloudId
                : DvrId.ToString(CultureInfo.CurrentCulture);
        }
    }
}
