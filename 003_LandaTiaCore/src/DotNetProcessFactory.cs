/*
 * Wraps System.Diagnostics.Process behind IOeProcess and IProcessFactory, and the factory builds
 * DotNetOeProcess instances. Each instance subscribes to the real process's Exited only when Start
 * is called. It unsubscribes on Kill or on the first exit, and re-raises the event with itself as
 * sender.
 */
using System;
using System.Diagnostics;

namespace LandaTia.Core
{

    public interface IOeProcess
    {
        ProcessStartInfo StartInfo { get; set; }
        int ExitCode { get; }
        int Id { get; }

        bool Start();
        void Kill();

        event EventHandler Exited;
    }

    public interface IProcessFactory
    {
        void Start(string path);
        IOeProcess Create();
    }

    public class DotNetProcessFactory : IProcessFactory
    {
        public void Start(string path)
        {
            // A null path is ignored rather than passed to Process.Start.
            if (path != null)
            {
                Process.Start(path);
            }
        }

        public IOeProcess Create()
        {
            return new DotNetOeProcess();
        }
    }

    public class DotNetOeProcess : IOeProcess
    {
        private readonly Process wrappedProcess;

        public DotNetOeProcess()
        {
            // Without EnableRaisingEvents the underlying Process never raises Exited.
            wrappedProcess = new Process { EnableRaisingEvents = true };
        }

        public ProcessStartInfo StartInfo
        {
            get { return wrappedProcess.StartInfo; }
            set { wrappedProcess.StartInfo = value; }
        }

        public int ExitCode
        {
            // Process throws when ExitCode is read before the process has exited.
            get { return wrappedProcess.ExitCode; }
        }

        public int Id
        {
            get { return wrappedProcess.Id; }
        }

        public bool Start()
        {
            wrappedProcess.Exited += OnExited;
            return wrappedProcess.Start();
        }

        public void Kill()
        {
            // Unhooking before the kill means a killed process forwards no Exited to listeners.
            wrappedProcess.Exited -= OnExited;
            wrappedProcess.Kill();
        }

        public event EventHandler Exited;

        private void OnExited(object sender, EventArgs args)
        {
            wrappedProcess.Exited -= OnExited;
            if (Exited != null)
            {
                Exited(this, args);
            }
        }
    }
}
