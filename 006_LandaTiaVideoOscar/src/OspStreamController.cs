/*
 * Adapts IStreamController to a native stream in nativeStream and exposes a Disconnected event
 * whose handlers are stored in _disconnected and invoked by raise_Disconnected. Disposal mirrors
 * the other adapters: Dispose() releases, then disposes nativeStream in a finally, and the
 * finalizer only releases.
 */
using System;
using System.Collections.Generic;
namespace LandaTia.Video.Oscar
{
using LandaTia.Video.Interfaces;
public partial class OspStreamController : LandaTia.Video.Interfaces.IStreamController
{
private EventHandler _disconnected;
private OscarContext oscarContext = null;
private readonly NativeStreamController nativeStream;
private TokenRequesterAdapter tokenRequesterAdapter = null;
private void Destroy() 
{
ReleaseNative();
}


public virtual event System.EventHandler Disconnected
{
// Synchronized locks the instance, so concurrent add and remove calls cannot lose a handler while
// the delegates are combined.
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
add
{
    _disconnected = (System.EventHandler)System.Delegate.Combine(_disconnected, value);
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
remove
{
    _disconnected = (System.EventHandler)System.Delegate.Remove(_disconnected, value);
}
}
protected virtual void raise_Disconnected(object sender, System.EventArgs e)
{
// Reads the field once, so a handler removed on another thread between the null check and the call
// cannot cause a null invocation.
System.EventHandler handler = _disconnected;
if (handler != null)
{
    handler(sender, e);
}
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
((System.IDisposable)nativeStream).Dispose();
}

}
else
{
ReleaseNative();

}

}

~OspStreamController() {
    Dispose(false);
}

public void  Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
}}



}
