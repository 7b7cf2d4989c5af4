using System;

namespace LandaTia.Video
{
	/// <summary>
	/// This class holds the necessary information to create an RTSP stream
	/// </summary>
	public class StreamInfo
	{ 
		private const int DefaultHttpPort = 80;
		private const int DefaultHttpsPort = 443;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="cameraId">String representation of the integer used to identify a camera</param>
		/// <param name="streamName">Usually Main or Minor corresponds to video quality</param>
		/// <param name="dvrIpAddress">The IP Address of the DVR</param>
		/// <param name="streamUrl">The url of the RTSP stream (only necessary when we don't have an IP Address)</param>
		/// <param name="port">The server port (only necessary when we don't have an IP Address)</param>
		/// <param name="secure">HTTP or HTTPS</param>
		public StreamInfo(string cameraId, string streamName, string dvrIpAddress, string streamUrl, int port, bool secure)
		{
			// Zero means "no port given" and picks the scheme's default, e.g. secure with port 0
			// gives 443 and insecure gives 80; any other value, even a negative one, is kept as
			// is.
			if (port != 0)
			{
				Port = port;
			}
			else
			{
				Port = secure ? DefaultHttpsPort : DefaultHttpPort;
			}
			Secure = secure;
			DvrIpAddress = dvrIpAddress;
			Id = cameraId;

			// A null streamUrl leaves RtspUrl null, so callers that use DvrIpAddress must not
			// expect a URL; a non-null but malformed string makes the Uri constructor throw.
			if (streamUrl != null)
			{
				RtspUrl = new Uri(streamUrl);
			}
			
			// Every property has a private setter, so the instance cannot change after
			// construction.
			StreamName = streamName;
		}
		/// <summary>
		/// TCP socket's IP Address for the server
		/// </summary>
		public string DvrIpAddress
		{
		    get;
		    private set;
		}

		/// <summary>
		/// Integer representing the channel to connect to (camera id); usually set using the provided camera's Id
		/// </summary>
		public string Id
		{
		    get;
		    private set;
		}

		/// <summary>
		/// Typically Main or Minor; corresponds to video quality
		/// </summary>
		public string StreamName
		{
		    get;
		    private set;
		}

		/// <summary>
		/// The RTSP URL for the camera; only used when an IP Address is not provided
		/// </summary>
		public Uri RtspUrl
		{
		    get;
		    private set;
		}

		/// <summary>
		/// The TCP server socket's port (auto discovered when IP Address is given); only used when an IP Address is not provided
		/// </summary>
		public int Port
		{
		    get;
		    private set;
		}

		/// <summary>
		/// HTTP or HTTPS
		/// </summary>
		public bool Secure
		{
		    get;
		    private set;
		}
	}
}
