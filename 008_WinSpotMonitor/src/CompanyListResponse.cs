/*
 * Defines the data contracts that company, device and camera JSON lists deserialize into, with
 * each DataMember name giving the JSON key a property reads. The list wrappers keep their lists in
 * name order: each setter, which the serializer also calls, stores a new list sorted by Name. A
 * camera accepts two key spellings for its id, its streams and its state, and both spellings feed
 * one backing field.
 */
using System;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using LandaTia.WebClient;
using System.Windows;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WinSpotMonitor
{
    [DataContract(IsReference = false)]
    public class CompanyDef
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public string ID { get; set; }
    }

    [DataContract(IsReference = false)]
    public class CompanyInfoDef
    {
        /// <summary>
        /// Maps the "content" key to the company list, which the setter re-sorts so callers read
        /// companies in name order.
        /// </summary>
        [DataMember(Name = "content")]
        public System.Collections.Generic.List<CompanyDef> Companies
        {
            get
            {
                return companies;
            }
            set
            {
                // OrderBy keeps the incoming order among equal names and puts null names first. A
                // null list throws ArgumentNullException. Because ToList builds a new list, later
                // changes to the caller's list do not show here.
                companies = value.OrderBy(s => s.Name).ToList();
            }
        }
        /// <summary>
        /// Stays null until the setter runs, for example when the response has no "content" key.
        /// </summary>
        private System.Collections.Generic.List<CompanyDef> companies;
    }

    [DataContract(IsReference = false)]
    public class DeviceDef
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public string ID { get; set; }

        [DataMember(Name = "host")]
        public string Host { get; set; }

        [DataMember(Name = "port")]
        public string Port { get; set; }

        [DataMember(Name = "rvtSeconds")]
        public string RvtSeconds { get; set; }

        /// <summary>
        /// A missing "expired" or "inService" key leaves the flag false.
        /// </summary>
        [DataMember(Name = "expired")]
        public bool Expired { get; set; }

        /// <summary>
        /// Null when the response carries no "connectSettings" object.
        /// </summary>
        [DataMember(Name = "connectSettings")]
        public DeviceConnectionSettingsDef ConnectionSettings { get; set; }

        [DataMember(Name = "inService")]
        public bool InService { get; set; }
    }

    [DataContract(IsReference = false)]
    public class DeviceConnectionSettingsDef
    {
        [DataMember(Name = "disableDirectConnect")]
        public bool DisableDirectConnect { get; set; }

        [DataMember(Name = "disableLsf")]
        public bool DisableLsf { get; set; }

        [DataMember(Name = "disableP2p")]
        public bool DisableP2p { get; set; }

        [DataMember(Name = "disableRelay")]
        public bool DisableRelay { get; set; }
    }

    [DataContract(IsReference = false)]
    public class CompanyDevicesDef
    {
        /// <summary>
        /// Sorted on assignment in the same way as the company list, so a null list throws and
        /// devices come back in name order.
        /// </summary>
        [DataMember(Name = "content")]
        public System.Collections.Generic.List<DeviceDef> Devices
        {
            get
            {
                return devices;
            }
            set
            {
                devices = value.OrderBy(s => s.Name).ToList();
            }
        }

        private System.Collections.Generic.List<DeviceDef> devices;
    }

    [DataContract(IsReference = false)]
    public class CameraDef
    {
        [DataMember(Name = "content")]
        public System.Collections.Generic.List<CameraInfoDef> Cameras
        {
            get
            {
                return cameras;
            }
            set
            {
                cameras = value.OrderBy(s => s.Name).ToList();
            }
        }
        private System.Collections.Generic.List<CameraInfoDef> cameras;
    }

    [DataContract(IsReference = false)]
    public class CameraInfoDef
    {
        [DataMember(Name = "id")]
        public string ID { get { return id; } set { id = value; } }

        /// <summary>
        /// A second, private mapping onto the same id field. A response using "uniqueId" fills ID
        /// just as "id" does, and when both keys are present the value read later is kept.
        /// </summary>
        [DataMember(Name = "uniqueId")]
        private string UniqueID { get { return id; } set { id = value; } }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "namedCameraStreams")]
        public System.Collections.Generic.List<StreamDef> Streams
        {
            get
            {
                return streams;
            }
            set
            {
                streams = value;
            }
        }

        /// <summary>
        /// Like uniqueId, lets the "cameraStreams" key fill the same list as "namedCameraStreams".
        /// These streams keep response order and are not sorted.
        /// </summary>
        [DataMember(Name = "cameraStreams")]
        private System.Collections.Generic.List<StreamDef> CameraStreams
        {
            get
            {
                return streams;
            }
            set
            {
                streams = value;
            }
        }

        [DataMember(Name = "state")]
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        /// <summary>
        /// Maps "serviceState" onto the state field, so State returns whichever of the two keys was
        /// read last.
        /// </summary>
        [DataMember(Name = "serviceState")]
        private string serviceState
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        [DataMember(Name = "status")]
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        /// <summary>
        /// Backing value shared by ID and the private UniqueID mapping; it is a private property
        /// and not itself a data member.
        /// </summary>
        private string id { get; set; }
        private System.Collections.Generic.List<StreamDef> streams;
        private string state;
        private string status;
    }

    /// <summary>
    /// The <see cref="StreamDef"/> class contains the Name and Uri for a single stream.
    /// </summary>
    [DataContract(IsReference = false)]
    public class StreamDef
    {
        /// <summary>
        /// Pairs the stream's logical name with the URL read from "streamUrl".
        /// </summary>
        [DataMember(Name = "logicalName")]
        public string StreamName;
        [DataMember(Name = "streamUrl")]
        public string rtspUrl;
    }
}
