/*
 * Supplies the About view with the running assembly's file version and a fixed license agreement
 * link.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace WinSpotMonitor.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {      
        public string Version {
            get
            {
                  return GetVersion();
            }
        }

        public AboutViewModel() :
            base()
        {
        }

        /// <summary>
        /// Reads the FileVersion resource of the executing assembly's file on each Version read; no
        /// value is cached.
        /// </summary>
        private string GetVersion()
        {
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            return fvi.FileVersion;
        }

        public string LicenseAgreementLink
        {
            get
            {
                return "https://licensing.vendor.example/";
            }
        }


    }
}
