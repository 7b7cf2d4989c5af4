/*
 * Adapts the IFisheyeControl interface to a native fisheye control held in nativeControl. Static
 * toNative and fromNative overloads translate mount type, mode and projection between the
 * interface enums and the landatia.fisheye enums, pairing members of the same name, and throw
 * OscarException for any value without a case. Disposal follows the standard pattern: Dispose()
 * runs Destroy and then disposes nativeControl, while the finalizer only calls ReleaseNative.
 */
using System;
namespace LandaTia.Video.Oscar
{
using LandaTia.Video.Interfaces;
public partial class FisheyeControlAdapter : LandaTia.Video.Interfaces.IFisheyeControl
{
private OscarContext oscarContext = null;
private readonly NativeFisheyeControl nativeControl;
private void Destroy() 
{
ReleaseNative();
}
/// <summary>
/// Only ceiling and wall mounts map; any other value, such as an out-of-range integer cast to the
/// enum, reaches the default and throws.
/// </summary>
static public landatia.fisheye.FisheyeMountType toNative(LandaTia.Video.Interfaces.FisheyeMountType value)
{
switch (value)
{
case LandaTia.Video.Interfaces.FisheyeMountType.FISHEYE_MOUNT_CEILING:
{
return landatia.fisheye.FisheyeMountType.FISHEYE_MOUNT_CEILING;
}

case LandaTia.Video.Interfaces.FisheyeMountType.FISHEYE_MOUNT_WALL:
{
return landatia.fisheye.FisheyeMountType.FISHEYE_MOUNT_WALL;
}

default:
{
throw new OscarException("Unsupported fisheye MountType");
}

}

}

/// <summary>
/// Covers the four modes portrait, landscape, panorama and quartet; fromNative below maps them
/// back, so a round trip returns the value it started from.
/// </summary>
static public landatia.fisheye.FisheyeMode toNative(LandaTia.Video.Interfaces.FisheyeMode value)
{
switch (value)
{
case LandaTia.Video.Interfaces.FisheyeMode.FISHEYE_MODE_PORTRAIT:
{
return landatia.fisheye.FisheyeMode.FISHEYE_MODE_PORTRAIT;
}

case LandaTia.Video.Interfaces.FisheyeMode.FISHEYE_MODE_LANDSCAPE:
{
return landatia.fisheye.FisheyeMode.FISHEYE_MODE_LANDSCAPE;
}

case LandaTia.Video.Interfaces.FisheyeMode.FISHEYE_MODE_PANORAMA:
{
return landatia.fisheye.FisheyeMode.FISHEYE_MODE_PANORAMA;
}

case LandaTia.Video.Interfaces.FisheyeMode.FISHEYE_MODE_QUARTET:
{
return landatia.fisheye.FisheyeMode.FISHEYE_MODE_QUARTET;
}

default:
{
throw new OscarException("Unsupported fisheye mode");
}

}

}

/// <summary>
/// Three projections map one to one, and the member is named EQUIROCTANGULAR in both enums.
/// </summary>
static public landatia.fisheye.FisheyeProjection toNative(LandaTia.Video.Interfaces.FisheyeProjection value)
{
switch (value)
{
case LandaTia.Video.Interfaces.FisheyeProjection.FISHEYE_PROJECTION_LINEAR:
{
return landatia.fisheye.FisheyeProjection.FISHEYE_PROJECTION_LINEAR;
}

case LandaTia.Video.Interfaces.FisheyeProjection.FISHEYE_PROJECTION_EQUIROCTANGULAR:
{
return landatia.fisheye.FisheyeProjection.FISHEYE_PROJECTION_EQUIROCTANGULAR;
}

case LandaTia.Video.Interfaces.FisheyeProjection.FISHEYE_PROJECTION_ORTHOGONAL:
{
return landatia.fisheye.FisheyeProjection.FISHEYE_PROJECTION_ORTHOGONAL;
}

default:
{
throw new OscarException("Unsupported fisheye projection type");
}

}

}

/// <summary>
/// Inverse of the mount-type toNative; a native value other than ceiling or wall throws rather than
/// being passed through.
/// </summary>
static public LandaTia.Video.Interfaces.FisheyeMountType fromNative(landatia.fisheye.FisheyeMountType value)
{
switch (value)
{
case landatia.fisheye.FisheyeMountType.FISHEYE_MOUNT_CEILING:
{
return LandaTia.Video.Interfaces.FisheyeMountType.FISHEYE_MOUNT_CEILING;
}

case landatia.fisheye.FisheyeMountType.FISHEYE_MOUNT_WALL:
{
return LandaTia.Video.Interfaces.FisheyeMountType.FISHEYE_MOUNT_WALL;
}

default:
{
throw new OscarException("Unsupported fisheye MountType");
}

}

}

static public LandaTia.Video.Interfaces.FisheyeMode fromNative(landatia.fisheye.FisheyeMode value)
{
switch (value)
{
case landatia.fisheye.FisheyeMode.FISHEYE_MODE_PORTRAIT:
{
return LandaTia.Video.Interfaces.FisheyeMode.FISHEYE_MODE_PORTRAIT;
}

case landatia.fisheye.FisheyeMode.FISHEYE_MODE_LANDSCAPE:
{
return LandaTia.Video.Interfaces.FisheyeMode.FISHEYE_MODE_LANDSCAPE;
}

case landatia.fisheye.FisheyeMode.FISHEYE_MODE_PANORAMA:
{
return LandaTia.Video.Interfaces.FisheyeMode.FISHEYE_MODE_PANORAMA;
}

case landatia.fisheye.FisheyeMode.FISHEYE_MODE_QUARTET:
{
return LandaTia.Video.Interfaces.FisheyeMode.FISHEYE_MODE_QUARTET;
}

default:
{
throw new OscarException("Unsupported fisheye mode");
}

}

}

static public LandaTia.Video.Interfaces.FisheyeProjection fromNative(landatia.fisheye.FisheyeProjection value)
{
switch (value)
{
case landatia.fisheye.FisheyeProjection.FISHEYE_PROJECTION_LINEAR:
{
return LandaTia.Video.Interfaces.FisheyeProjection.FISHEYE_PROJECTION_LINEAR;
}

case landatia.fisheye.FisheyeProjection.FISHEYE_PROJECTION_EQUIROCTANGULAR:
{
return LandaTia.Video.Interfaces.FisheyeProjection.FISHEYE_PROJECTION_EQUIROCTANGULAR;
}

case landatia.fisheye.FisheyeProjection.FISHEYE_PROJECTION_ORTHOGONAL:
{
return LandaTia.Video.Interfaces.FisheyeProjection.FISHEYE_PROJECTION_ORTHOGONAL;
}

default:
{
throw new OscarException("Unsupported fisheye projection type");
}

}

}

/// <summary>
/// disposing is true only when called from Dispose(); the finalizer passes false.
/// </summary>
[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) 
{
// Destroy runs first; the finally still disposes nativeControl if Destroy throws, so the wrapper
// is released either way.
if (disposing)
{
try
{
Destroy();

}
finally{
((System.IDisposable)nativeControl).Dispose();
}

}
else
{
// On the finalizer path nativeControl is not disposed, since other managed objects may already
// have been finalized; only ReleaseNative runs.
ReleaseNative();

}

}

~FisheyeControlAdapter() {
    Dispose(false);
}

public void Dispose() {
    Dispose(true);
    // Stops the finalizer from later calling Dispose(false) and running ReleaseNative a second
    // time.
    System.GC.SuppressFinalize(this);
}}



}
