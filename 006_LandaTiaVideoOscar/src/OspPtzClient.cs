/*
 * Adapts IPtzClient to a native PTZ client in nativeClient; Dispose() calls ReleaseNative then
 * disposes nativeClient in a finally, while the finalizer calls only ReleaseNative.
 */
using System;
namespace LandaTia.Video.Oscar
{
using LandaTia.Video.Interfaces;
public partial class OspPtzClient : LandaTia.Video.Interfaces.IPtzClient
{
private OscarContext oscarContext = null;
private readonly NativePtzClient nativeClient;
private void Destroy() 
{
ReleaseNative();
}


[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) 
{
if (disposing)
{
try
{
ReleaseNative();

}
finally{
((System.IDisposable)nativeClient).Dispose();
}

}
else
{
ReleaseNative();

}

}

~OspPtzClient() {
    Dispose(false);
}

public void  Dispose() {
    Dispose(true);
    // Keeps the finalizer from repeating ReleaseNative after an explicit Dispose.
    GC.SuppressFinalize(this);
}}



}
