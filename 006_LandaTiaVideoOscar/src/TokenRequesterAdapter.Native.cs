using System;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    internal partial class TokenRequesterAdapter
    {
        public TokenRequesterAdapter(IStreamTokenRequester requester)
        {
            this.requester = requester;
            this.requesterStub = new RequesterStubHandle(handleTokenRequest);
        }

        internal TokenRequesterStub Stub
        {
            get { return requesterStub.op_MemberSelection(); }
        }

        /// <summary>
        /// Hands the requester's answer back to the engine; an answer after release is dropped.
        /// </summary>
        private void handleRequestComplete(bool success, string token, TimeSpan expiry)
        {
            if (requesterStub.isNotNull())
            {
                requesterStub.op_MemberSelection().Complete(success, token, expiry);
            }
        }
    }
}
