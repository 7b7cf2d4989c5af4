/*
 * Deserializes a camera entry with Json.NET, accepting either of two key names for id, state and
 * streams by routing the alternate names through private setter-only properties into the public
 * ones. It also looks up a camera stream by requested quality.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace WinSpotMonitor.Model
{
    /// <summary>
    /// A camera as the DVR's /cameras lists it (the data of CameraInfoDef): "id" or "uniqueId",
    /// "state" or "serviceState", "namedCameraStreams" or "cameraStreams".
    /// </summary>
    public class CameraData : ICameraData
    {
        [JsonProperty("state")]
        public CameraState State { get; set; }

        [JsonProperty("status")]
        public CameraStatus Status { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("namedCameraStreams")]
        public List<NamedCameraStream> NamedCameraStreams { get; set; }

        /// <summary>
        /// Json.NET uses private members that carry JsonProperty. When both "id" and "uniqueId"
        /// appear, the one read later wins; the same applies to the pairs below.
        /// </summary>
        [JsonProperty("uniqueId")]
        private string UniqueId
        {
            set { Id = value; }
        }

        [JsonProperty("serviceState")]
        private CameraState ServiceState
        {
            set { State = value; }
        }

        [JsonProperty("cameraStreams")]
        private List<NamedCameraStream> CameraStreams
        {
            set { NamedCameraStreams = value; }
        }

        /// <summary>
        /// Gives the matching stream's LogicalName, or null when no stream matches.
        /// </summary>
        public string GetRecordedStreamName(StreamName streamName)
        {
            NamedCameraStream stream = GetStream(streamName);
            return stream != null ? stream.LogicalName : null;
        }

        /// <summary>
        /// The stream of the requested quality, else null.
        /// </summary>
        public NamedCameraStream GetStream(StreamName requestedStreamName)
        {
            if (NamedCameraStreams == null)
            {
                return null;
            }
            // The first stream whose StreamName equals the request; a duplicate later in the list
            // is never returned.
            return NamedCameraStreams.FirstOrDefault(s => s.StreamName == requestedStreamName);
        }
    }
}
