/*
 * Contract for applying a stream quality, passed as a string, to a division.
 */
namespace WinSpotMonitor.Interfaces
{
    public interface IDivisionControl
    {
        void SetStreamQuality(string streamQuality);
    }
}
