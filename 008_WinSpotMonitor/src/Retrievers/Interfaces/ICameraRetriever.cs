using System.Collections.Generic;
using System.Threading.Tasks;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.Retrievers.Interfaces
{
    /// <summary>
    /// Retrieves cameras from a DVR
    /// </summary>
    public interface ICameraRetriever
    {
        /// <summary>
        /// Does a retrieval for a DVR asynchronously.
        /// </summary>
        /// <param name="dvr"></param>
        /// <returns>null if after the task, <code>wasDvrOffline</code> is true.</returns>
        Task<List<ICameraData>> RetrieveCamerasForDvrAsync(Dvr dvr);
    }
}
