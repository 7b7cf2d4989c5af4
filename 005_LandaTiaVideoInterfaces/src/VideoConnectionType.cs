/*
 * Connection routes returned by ICloudSession.ConnectToDevice, including NotConnected.
 */
namespace LandaTia.Video.Interfaces
{
	public enum VideoConnectionType
	{
		NotConnected,
		Direct,
		Peer2Peer,
		Relay,
		ManualNat,
		Local
	}
}
