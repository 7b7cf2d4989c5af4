/*
 * A disposable PTZ client; each nullable argument to PanTiltZoom may be left null.
 */
using System;

namespace LandaTia.Video.Interfaces
{
    public interface IPtzClient : IDisposable
    {
        void StartConnect();
        void SetBearerToken(string token);
        void PanTiltZoom(double? pan, double? tilt, double? zoom, bool? excludeSequence);
    }
}
