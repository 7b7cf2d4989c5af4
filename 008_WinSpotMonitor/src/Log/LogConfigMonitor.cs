using System;
using System.IO;
using log4net.Config;

namespace WinSpotMonitor.Log
{
    /// <summary>
    /// Configures log4net from log.config and again whenever the file changes; the video
    /// library's log follows it through OscarLogger ("oecore.*" loggers).
    /// </summary>
    public class LogConfigMonitor : IDisposable
    {
        private readonly FileInfo configFile;
        private readonly OscarLogger oscarLogger = new OscarLogger();
        private readonly FileSystemWatcher watcher;

        public LogConfigMonitor(string path)
        {
            configFile = new FileInfo(path);
            oscarLogger.Initialize();
            Configure();

            // Before the first run has created the program's folder there is nothing to watch.
            if (Directory.Exists(configFile.DirectoryName))
            {
                watcher = new FileSystemWatcher(configFile.DirectoryName, configFile.Name);
                watcher.Changed += OnConfigFileChanged;
                watcher.Created += OnConfigFileChanged;
                watcher.Renamed += OnConfigFileChanged;
                watcher.EnableRaisingEvents = true;
            }
        }

        public void Dispose()
        {
            if (watcher != null)
            {
                watcher.Dispose();
            }
        }

        private void OnConfigFileChanged(object sender, FileSystemEventArgs e)
        {
            Configure();
        }

        private void Configure()
        {
            lock (oscarLogger)
            {
                configFile.Refresh();
                if (configFile.Exists)
                {
                    XmlConfigurator.Configure(configFile);
                }
                oscarLogger.Configure();
            }
        }
    }
}
