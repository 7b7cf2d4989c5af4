/*
 * Exposes the native engine context's audio, GPU and volume settings as properties that read and
 * write the engine directly on every access. It also exposes the engine itself to the library and
 * dumps the settings to a file for diagnostics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public partial class OscarContext
    {
        public OscarContext()
        {
            nativeContext = new NativeContext();
        }

        public virtual bool AudioAvailable
        {
            get { return nativeContext.op_MemberSelection().AudioAvailable; }
        }

        public virtual bool GpuEnabled
        {
            get { return nativeContext.op_MemberSelection().GpuEnabled; }
            set { nativeContext.op_MemberSelection().GpuEnabled = value; }
        }

        public virtual int MaxGpuDecoders
        {
            get { return nativeContext.op_MemberSelection().MaxGpuDecoders; }
            set { nativeContext.op_MemberSelection().MaxGpuDecoders = value; }
        }

        public virtual int GpuAdapterId
        {
            get { return nativeContext.op_MemberSelection().GpuAdapterId; }
            set { nativeContext.op_MemberSelection().GpuAdapterId = value; }
        }

        public virtual double GlobalAudioVolume
        {
            get { return nativeContext.op_MemberSelection().Volume; }
            set { nativeContext.op_MemberSelection().Volume = value; }
        }

        /// <summary>
        /// Gives other library types, such as CloudSession and VideoPlaybackGroup, access to the
        /// engine context.
        /// </summary>
        internal EngineContext Native
        {
            get { return nativeContext.op_MemberSelection(); }
        }

        /// <summary>
        /// Writes the context's settings and video adapters to a text file.
        /// </summary>
        public virtual void WriteDiagnostics(string path)
        {
            // WriteAllLines creates the file or overwrites it, one "Name=value" line per setting.
            // Adapters are joined by ";", as in "VideoAdapters=A;B", and an empty list gives
            // "VideoAdapters=".
            File.WriteAllLines(path, new[]
            {
                "GpuEnabled=" + GpuEnabled,
                "MaxGpuDecoders=" + MaxGpuDecoders,
                "GpuAdapterId=" + GpuAdapterId,
                "AudioAvailable=" + AudioAvailable,
                "VideoAdapters=" + string.Join(";", VideoAdapters)
            });
        }

        private List<string> getAdapterList()
        {
            // Returns the engine's own adapter list object.
            return nativeContext.op_MemberSelection().Adapters;
        }
    }
}
