/*
 * Wraps a native video stream in a stream controller and keeps an adapter around the caller's
 * token requester. It forwards the engine's Disconnected notification as this controller's
 * Disconnected event until ReleaseNative unhooks and releases both.
 */
using System;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public partial class OspStreamController
    {
        internal OspStreamController(OscarContext oscarContext, NativeVideoStream stream, IStreamTokenRequester requester)
        {
            this.oscarContext = oscarContext;
            // A new native controller is built over the engine stream of the given stream.
            this.nativeStream = new NativeStreamController(stream.op_MemberSelection());
            this.tokenRequesterAdapter = new TokenRequesterAdapter(requester);
            // This subscription is the only path by which engine disconnects reach
            // raise_Disconnected.
            this.nativeStream.op_MemberSelection().Disconnected += OnDisconnected;
        }

        internal TokenRequesterStub RequesterStub
        {
            // Valid only until ReleaseNative, which sets the adapter to null.
            get { return tokenRequesterAdapter.Stub; }
        }

        internal EngineStream Native
        {
            get { return nativeStream.op_MemberSelection(); }
        }

        private void OnDisconnected()
        {
            raise_Disconnected(this, EventArgs.Empty);
        }

        private void ReleaseNative()
        {
            if (nativeStream.isNotNull())
            {
                // Unsubscribing before the reset keeps a late engine disconnect from raising the
                // event on a released controller.
                nativeStream.op_MemberSelection().Disconnected -= OnDisconnected;
                nativeStream.reset();
            }
            // The null checks make ReleaseNative harmless to call more than once.
            if (tokenRequesterAdapter != null)
            {
                tokenRequesterAdapter.Dispose();
                tokenRequesterAdapter = null;
            }
        }
    }
}
