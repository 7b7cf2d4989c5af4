/*
 * Declares a single method for obtaining a context container.
 */
namespace LandaTia.Video
{
    public interface IOscarContextContainerFactory
    {
        IOscarContextContainer Create();
    }
}
