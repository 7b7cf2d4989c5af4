/*
 * A disposable cloud session that connects to devices by device and company id.
 */
using System;
using System.Threading.Tasks;

namespace LandaTia.Video.Interfaces
{
    public interface ICloudSession : IDisposable
    {
        Uri LoginUrl { get; }

        /// <summary>
        /// The result tells which route was reached, one of the VideoConnectionType values.
        /// </summary>
        Task<VideoConnectionType> ConnectToDevice(string deviceId, string companyId);

        void SetAllowIce(string deviceId, bool allowIce);

        void AddHttpHeader(string name, string value);
    }
}
