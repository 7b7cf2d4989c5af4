using Newtonsoft.Json;

namespace WinSpotMonitor.Model
{
    /// <summary>
    /// One stream of a camera as the DVR's /cameras lists it (the data of StreamDef).
    /// </summary>
    public class NamedCameraStream
    {
        [JsonProperty("logicalName")]
        public string LogicalName { get; set; }

        [JsonProperty("streamUrl")]
        public string StreamUrl { get; set; }

        /// <summary>
        /// The quality the logical name stands for ("HIGH" is HIGH_QUALITY); unknown names are
        /// AUTO_QUALITY.
        /// </summary>
        [JsonIgnore]
        public StreamName StreamName
        {
            get
            {
                StreamName name;
                return System.Enum.TryParse(LogicalName + "_QUALITY", true, out name) ? name : StreamName.AUTO_QUALITY;
            }
        }
    }
}
