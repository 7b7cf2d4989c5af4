/*
 * Ways a client reaches a device; a cloud client with no session reports Relay.
 */
namespace LandaTia.WebClient
{
    public enum ConnectionType
    {
        NotConnected,
        Direct,
        ManualNat,
        Relay
    }
}
