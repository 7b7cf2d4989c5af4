/*
 * Picks URL building: ApiCall adds the client's API root, Generic does not.
 */
namespace LandaTia.WebClient
{
    public enum RequestType
    {
        Generic,
        ApiCall
    }
}
