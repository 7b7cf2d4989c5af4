/*
 * A runtime context with a Run and Stop lifecycle and a stream token requester factory. It also
 * carries GPU decoder limits, adapter selection, texture downscale filtering, audio availability
 * and a way to write diagnostics to a path.
 */
using System;
using System.Collections.Generic;

namespace LandaTia.Video.Interfaces
{
    public interface IOscarContext : IDisposable
    {
        void Run();
        void Stop();
        IStreamTokenRequesterFactory StreamTokenRequesterFactory { get; set; }

        bool AudioAvailable { get; }
        bool GpuEnabled { get; set; }
        int MaxGpuDecoders { get; set; }
        TextureFilterType DownscaleFilterType { get; set; }
        int MaxAnisotropy { get; set; }


        List<string> VideoAdapters { get; }
        int GpuAdapterId { get; set; }

        void WriteDiagnostics(string path);
    }
}
