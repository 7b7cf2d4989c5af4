/*
 * Wraps a native CRC-32 object held in nativeCrc and reads its checksum through Value; disposal or
 * finalization resets the native side, and only Dispose(true) also disposes the nativeCrc wrapper.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
namespace LandaTia.Video.Oscar
{
public class Crc32: System.IDisposable
{
private readonly NativeCrc32 nativeCrc;
private void Destroy() 
{
nativeCrc.reset();
}

private void ReleaseNative() 
{
nativeCrc.reset();
}

public unsafe uint Value {
        get {
                uint result = NativeModule.GetCrc32Value(nativeCrc.op_MemberSelection());
                // Keeps this object reachable until the native call returns, so the finalizer
                // cannot reset nativeCrc while GetCrc32Value is still using it.
                GC.KeepAlive(this);
                return result;
        }
}

[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) 
{
if (disposing)
{
try
{
nativeCrc.reset();

}
finally{
((System.IDisposable)nativeCrc).Dispose();
}

}
else
{
nativeCrc.reset();

}

}

~Crc32() {
    Dispose(false);
}

public void Dispose() {
    Dispose(true);
    System.GC.SuppressFinalize(this);
}
}

}
