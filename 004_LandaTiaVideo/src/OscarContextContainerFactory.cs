using LandaTia.Video.Interfaces;

namespace LandaTia.Video
{
    /// <summary>
    ///     Factory for use with MEF to create an IOscarContextContainer
    /// </summary>
    public class OscarContextContainerFactory : IOscarContextContainerFactory
    {
        public IOscarContextContainer Create()
        {
            // Each call builds a new container with its own context and thread.
            return new OscarContextContainer();
        }
    }
}
