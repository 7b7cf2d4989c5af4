/*
 * Fetches camera, company and device lists from the web service API and keeps the latest result of
 * each in a field exposed through a read-only property. Each fetch gets a response stream from
 * WebClientUtils for a relative path, deserializes the JSON with a DataContractJsonSerializer for
 * the target type, and replaces the stored object. GetNvrVersion is static and returns the raw
 * response string without touching instance state.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using LandaTia.WebClient;

namespace WinSpotMonitor
{   
    public class ApiControls
    {
        /// <summary>
        /// These start as empty objects, so the properties never return null before the first
        /// fetch.
        /// </summary>
        private CameraDef cameras = new CameraDef();
        private CompanyInfoDef companies = new CompanyInfoDef();
        private CompanyDevicesDef devices = new CompanyDevicesDef();        
        /// <summary>
        /// Passed to every instance request; GetNvrVersion uses CancellationToken.None instead.
        /// </summary>
        private readonly CancellationToken cancelToken;
        private const int DefaultTimeoutMilliseconds = 5000;

        public CameraDef Cameras { get { return cameras; } }
        public CompanyInfoDef Companies { get { return companies; } }
        public CompanyDevicesDef Devices { get{ return devices; } }

        public ApiControls()
            : base()
        {}

        public async Task<bool> GetCameras(IWebServiceClient client)
        {
            using (Stream response = await WebClientUtils.GetResponseStream(client, RequestType.ApiCall, "/cameras", cancelToken))
            {
                // create a Json serializer for the type you want to deserialize
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(cameras.GetType());

                cameras = (CameraDef)serializer.ReadObject(response);
            }
            
            return true;
        }

        /// <summary>
        /// Works like the parameterless overload but scoped to one device, e.g. deviceId "42"
        /// requests "/device/42/cameras".
        /// </summary>
        public async Task<bool> GetCameras(IWebServiceClient client, string deviceId)
        {
            using (Stream response = await WebClientUtils.GetResponseStream(client, RequestType.ApiCall,
                string.Format("/device/{0}/cameras", deviceId), cancelToken))
            {
                // create a Json serializer for the type you want to deserialize
                var serializer = new DataContractJsonSerializer(cameras.GetType());

                cameras = (CameraDef)serializer.ReadObject(response);
            }

            return true;
        }

        public async static Task<string> GetNvrVersion(IWebServiceClient client)
        {
            var version = await WebClientUtils.GetResponseString(client, RequestType.ApiCall, "/version", CancellationToken.None);

            return version;
        }

        public async Task GetCompanies (IWebServiceClient client)
        {
            // Reset before the request, so if the request or parsing throws, Companies is left as
            // a new empty object rather than the previous list.
            companies = new CompanyInfoDef();

            using (Stream response = await WebClientUtils.GetResponseStream(client, RequestType.ApiCall, "/companies", cancelToken))
            {
                // create a Json serializer for the type you want to deserialize
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(companies.GetType());

                companies = (CompanyInfoDef)serializer.ReadObject(response);
            }
        }

        public async Task GetDevices(IWebServiceClient client)
        {
            // Same reset as in GetCompanies: a failed fetch leaves an empty device list.
            devices = new CompanyDevicesDef();

            using (Stream response = await WebClientUtils.GetResponseStream(client, RequestType.ApiCall, "/devices", cancelToken))
            {
                // create a Json serializer for the type you want to deserialize
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(devices.GetType());

                devices = (CompanyDevicesDef)serializer.ReadObject(response);
            }
        }
    }
}
