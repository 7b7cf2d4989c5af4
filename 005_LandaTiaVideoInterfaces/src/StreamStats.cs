/*
 * Holds a stream's average bit rate and frame rate; both stay settable after construction.
 */
namespace LandaTia.Video.Interfaces
{
	public class StreamStats
	{
		public StreamStats(double avgBitRate, double avgFrameRate)
		{
			AvgBitRate = avgBitRate;
			AvgFrameRate = avgFrameRate;
		}

		public double AvgBitRate { get; set; }
		public double AvgFrameRate { get; set; }
	}
}
