using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's managed host creates this class as the bundle's user interface.
[assembly: BootstrapperApplication(typeof(NorsaTo.InstallBA))]
