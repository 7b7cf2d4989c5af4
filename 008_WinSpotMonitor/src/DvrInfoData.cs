/*
 * Pairs a DvrInfo with a DvrStatusChanged event, which NotifyStatusChanged raises through
 * EventNotifier with the given reactor and sender.
 */
using System;
using LandaTia.Core;
using LandaTia.Core.Exec;
using LandaTia.Video.Interfaces;

namespace WinSpotMonitor
{
    public class DvrInfoData 
    {
        public DvrInfoData(DvrInfo dvrInfo)
        {
            this.DvrInfo = dvrInfo;
        }

        public DvrInfo DvrInfo { get; private set; }

        public event EventHandler<ConnectionStatus> DvrStatusChanged;

        public void NotifyStatusChanged(IReactor reactor, object sender, ConnectionStatus status)
        {
            EventNotifier.NotifyEvent(reactor, sender, DvrStatusChanged, status);
        }
    }
}
