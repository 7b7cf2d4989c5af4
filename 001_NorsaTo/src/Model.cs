using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace NorsaTo
{
    // Provides access to variables and functions going between the BA and UX classes
    public class Model
    {
        /// <summary>
        /// Cached on first read; the bundle version does not change while the engine runs.
        /// </summary>
        private Version version;

        private const string BurnBundleInstallDirectoryVariable = "InstallDir";
        private const string BurnBundleLayoutDirectoryVariable = "WixBundleLayoutDirectory";
        private const string BurnBundleVersionVariable = "WixBundleVersion";
        private const string BurnBundleLaunchTargetVariable = "LaunchTarget";
        private const string BurnBundleManufacturerVariable = "WixBundleManufacturer";
        private const string BurnBundleNameVariable = "WixBundleName";

        /// <summary>
        /// Telemetry starts as an empty list so callers can add to it without a null check.
        /// </summary>
        public Model(BootstrapperApplication bootstrapper)
        {
            // Initialize the backing fields
            Bootstrapper = bootstrapper;
            Telemetry = new List<KeyValuePair<string, string>>();
        }

        public BootstrapperApplication Bootstrapper { get; private set; }

        public Command Command { get { return this.Bootstrapper.Command; } }

        /// <summary>
        /// Gets the Engine.
        /// </summary>
        public Engine Engine { get { return this.Bootstrapper.Engine; } }

        /// <summary>
        /// Gets the Telemetry events for this session.
        /// </summary>
        public List<KeyValuePair<string,string>> Telemetry { get; private set; }

        /// <summary>
        /// Gets or sets the result for the BA.
        /// </summary>
        public int Result { get; set; }

        /// <summary>
        /// Gets the version of this bundle.
        /// </summary>
        public Version Version
        {
            get
            {
                if (null == this.version)
                {
                    this.version = this.Engine.VersionVariables[Model.BurnBundleVersionVariable];
                }

                return this.version;
            }
        }

        /// <summary>
        /// Gets or sets the install directory for the product.
        /// </summary>
        public string InstallDirectory
        {
            get
            {
                // Returns null when the bundle defines no InstallDir variable.
                if (!this.Engine.StringVariables.Contains(Model.BurnBundleInstallDirectoryVariable))
                {
                    return null;
                }

                var directory = this.Engine.StringVariables[Model.BurnBundleInstallDirectoryVariable];
                // Replaces a bracketed folder token with the engine's value, e.g.
                // "[ProgramFilesFolder]App" becomes "C:\Program Files (x86)\App". Only the first
                // matching token kind is replaced; 64-bit wins if both appear.
                if(directory.Contains("[ProgramFiles64Folder]"))
                {
                    return directory.Replace("[ProgramFiles64Folder]", Engine.StringVariables["ProgramFiles64Folder"]);
                }
                else if(directory.Contains("[ProgramFilesFolder]"))
                {
                    return directory.Replace("[ProgramFilesFolder]", Engine.StringVariables["ProgramFilesFolder"]);
                }
                else
                {
                    // No token present, so the stored value is returned unchanged.
                    return this.Engine.StringVariables[Model.BurnBundleInstallDirectoryVariable];
                }
            }
            set
            {
                // Writes the raw value; any bracketed token in it is only expanded on read.
                this.Engine.StringVariables[Model.BurnBundleInstallDirectoryVariable] = value;
            }
        }

        /// <summary>
        /// Gets the full path to the execuatble used to launch the product.
        /// </summary>
        public string LaunchTarget
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(Model.BurnBundleLaunchTargetVariable))
                {
                    return null;
                }

                return this.Engine.StringVariables[Model.BurnBundleLaunchTargetVariable];
            }
        }

        /// <summary>
        /// Gets the bundle manufacturer.
        /// </summary>
        public string BundleManufacturer
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(Model.BurnBundleManufacturerVariable))
                {
                    return null;
                }

                return this.Engine.StringVariables[Model.BurnBundleManufacturerVariable];
            }
        }

        /// <summary>
        /// Gets the bundle name.
        /// </summary>
        public string BundleName
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(Model.BurnBundleNameVariable))
                {
                    return null;
                }

                return this.Engine.StringVariables[Model.BurnBundleNameVariable];
            }
        }

        /// <summary>
        /// Gets or sets the current directory to use when laying out the bundle.
        /// </summary>
        public string LayoutDirectory
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(Model.BurnBundleLayoutDirectoryVariable))
                {
                    return null;
                }

                return this.Engine.StringVariables[Model.BurnBundleLayoutDirectoryVariable];
            }
            set
            {
                this.Engine.StringVariables[Model.BurnBundleLayoutDirectoryVariable] = value;
            }
        }

        /// <summary>
        /// Gets or sets the planned action.
        /// </summary>
        public LaunchAction PlannedAction { get; set; }

        /// <summary>
        /// Create an HttpWebRequest for the given address.
        /// </summary>
        /// <param name="uri">Required remote host/endpoint</param>
        /// <returns>HttpWebRequest</returns>
        public HttpWebRequest CreateWebRequest(string uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.UserAgent = "WixInstall" + this.Version.ToString();

            return request;
        }
    }
}
