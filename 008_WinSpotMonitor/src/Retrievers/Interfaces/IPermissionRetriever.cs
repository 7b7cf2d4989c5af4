using System.Threading.Tasks;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.Retrievers.Interfaces
{
    /// <summary>
    /// Retrieves permissions from a DVR
    /// </summary>
    public interface IPermissionRetriever
    {
        /// <summary>
        /// Does a retrieval for a DVR asynchronously.
        /// </summary>
        /// <param name="dvr"></param>
        /// <returns>null if after the task, <code>wasDvrOffline</code> is true.</returns>
        Task<DvrInfo> RetrieveDvrPermissionsAsync(Dvr dvr);
    }

}
