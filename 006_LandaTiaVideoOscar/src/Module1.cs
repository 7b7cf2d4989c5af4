internal partial class Module1
{
    /// <summary>
    /// Hands ownership of the buffer stored in e's first pointer slot to the caller and clears that
    /// slot, so later calls that read the slot through e, such as GetPointer or FreePointer, see
    /// null instead of the detached buffer.
    /// </summary>
    internal static unsafe sbyte* DetachPointer(msclr.interop.details.ew* e)
    {
        var p = *(sbyte**)e;
        *(sbyte**)e = null;
        return p;
    }
    
    /// <summary>
    /// Reads the buffer pointer from e's first slot without changing it, so e still owns the
    /// buffer.
    /// </summary>
    internal static unsafe sbyte* GetPointer(msclr.interop.details.ew* e)
    {
        return *(sbyte**)e;
    }
    
    /// <summary>
    /// Frees the buffer in e's first slot through FreeMemory but leaves the slot unchanged, so the
    /// stale pointer stays visible through GetPointer afterwards.
    /// </summary>
    internal static unsafe void FreePointer(msclr.interop.details.ew* e)
    {
        FreeMemory(*(sbyte**)e);
    }
    
    /// <summary>
    /// Stores the block returned by daf for _size bytes in e's first slot, replacing whatever
    /// pointer was there, and returns e so the call can be chained.
    /// </summary>
    internal static unsafe msclr.interop.details.ew* AllocatePointer(msclr.interop.details.ew* e, ulong _size)
    {
        *(sbyte**)e = ((sbyte*)(daf(_size)));
        return e;
    }
    
    /// <summary>
    /// The gz and hd storage are both released through czh and the ha and he storage through czi,
    /// each by reinterpreting the object as the _Bxty storage of hd or he.
    /// </summary>
    internal static unsafe void DestroyGzStorage(std.gz* e)
    {
        czh(((std.hd._Bxty*)(e)));
    }
    
    internal static unsafe void DestroyHaStorage(std.ha* e)
    {
        czi(((std.he._Bxty*)(e)));
    }
    
    internal static unsafe void DestroyHdStorage(std.hd* e)
    {
        czh(((std.hd._Bxty*)(e)));
    }
    
    internal static unsafe void DestroyHeStorage(std.he* e)
    {
        czi(((std.he._Bxty*)(e)));
    }
    
    /// <summary>
    /// Runs the czd cleanup on the handle viewed as std.gt, then uses bit 0 of A_0 to decide
    /// whether the 16-byte block itself is freed: A_0 = 1 cleans up and frees, A_0 = 0 only cleans
    /// up and leaves the memory to its owner.
    /// </summary>
    internal static unsafe void* DestroyAsyncHandle(landatia.AsyncHandle* e, uint A_0)
    {
        czd(((std.gt*)(e)));
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 16);
        }
        
        return e;
    }
    
    /// <summary>
    /// Same cleanup as DestroyAsyncHandle with the free step left out, for handles whose memory is
    /// owned elsewhere.
    /// </summary>
    internal static unsafe void FinalizeAsyncHandle(landatia.AsyncHandle* e)
    {
        czd(((std.gt*)(e)));
    }
    
    /// <summary>
    /// Placement form of new: the size is ignored and the caller's address comes back unchanged, so
    /// no memory is allocated and the caller keeps ownership of _Where.
    /// </summary>
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, r.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Prepares the storage through daj as a std.gu and returns the same pointer for chaining.
    /// </summary>
    internal static unsafe std.gt* InitializeGtStorage(std.gt* e)
    {
        daj(((std.gu*)(e)));
        return e;
    }
    
    /// <summary>
    /// Writes null into the first pointer-sized slot of e; nothing it pointed to is released here.
    /// </summary>
    internal static unsafe void ResetCwHandle(LandaTia.cw* e)
    {
        *(LandaTia.cw**)e = ((LandaTia.cw*)(null));
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, x.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Cleans up through ckj, then frees the 208-byte object only when bit 0 of A_0 is set; the
    /// returned pointer is e either way.
    /// </summary>
    internal static unsafe void* DestroyCloudClientFactory(landatia.CloudClientFactory* e, uint A_0)
    {
        ckj(e);
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 208);
        }
        
        return e;
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, aa.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Frees the frame's 272-byte block; the deleter object e is not read.
    /// </summary>
    internal static unsafe void ReleaseMediaFrame(LandaTia.Video.Oscar.NullDeleter* e, landatia.MediaFrame* frame)
    {
        delete(((void*)(frame)), 272);
    }
    
    /// <summary>
    /// Releases the deleter through ReleaseFrameDeleter by viewing it as a landatia.FrameDeleter.
    /// </summary>
    internal static unsafe void FinalizeFrameDeleter(LandaTia.Video.Oscar.NullDeleter* e)
    {
        ReleaseFrameDeleter(((landatia.FrameDeleter*)(e)));
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, h.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Returns how many wide characters converting _count bytes of _str needs, plus one slot for a
    /// terminator, by calling MultiByteToWideChar with a null output buffer and zero size so it
    /// only measures.
    /// </summary>
    internal static unsafe ulong GetWideCharCount(sbyte* _str, ulong _count)
    {
        // The count is later cast to int for MultiByteToWideChar, so anything above int.MaxValue
        // is rejected here instead of wrapping to a negative length.
        if ((_count > 2147483647L))
        {
            throw new System.ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        }
        
        var _retval = ((ulong)(MultiByteToWideChar(3, 0, _str, ((int)(_count)), null, 0)));
        // A zero result is a failure only for non-empty input; for _count = 0 the result is 0 and
        // the method returns 1, room for the terminator alone. Five single-byte characters give 5
        // and the method returns 6.
        if (((_retval == 0) 
                    && (_count != 0)))
        {
            throw new System.ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
        }
        
        return (_retval + 1);
    }
    
    /// <summary>
    /// Builds a managed string through cld from the data pointer given by deh and the length given
    /// by GetStringLength, so the length is passed explicitly rather than found by scanning for a
    /// terminator.
    /// </summary>
    internal static unsafe string ReadStdString(std.dz* _from_obj)
    {
        return cld(deh(_from_obj), GetStringLength(_from_obj));
    }
    
    /// <summary>
    /// Stores value as microseconds since the Unix epoch: 621355968000000000 is the DateTime tick
    /// count of 1970-01-01 00:00 and a tick is 100 ns, so subtracting it and dividing by 10 gives
    /// microseconds. Value.Kind is not consulted.
    /// </summary>
    internal static unsafe landatia.Time* WriteNativeTime(landatia.Time* e, System.DateTime value)
    {
        var ticks = (value.Ticks - 621355968000000000L);
        // Example: one microsecond past the epoch has ticks 621355968000000010; minus the epoch
        // that is 10 ticks, divided by 10 that is 1. Integer division drops leftover ticks, so 15
        // ticks also give 1.
        SetTimeTicks(e, ((ulong)((ticks / 10L))));
        return e;
    }
    
    /// <summary>
    /// Inverse of WriteNativeTime: returns null when IsTimeValid reports false, otherwise converts
    /// microseconds back to ticks and adds the epoch offset.
    /// </summary>
    internal static unsafe System.Nullable<System.DateTime> ReadNativeTime(landatia.Time* value)
    {
        if ((IsTimeValid(value) == false))
        {
            return default(System.Nullable<System.DateTime>);
        }
        
        var ticks = (((long)(GetTimeValue(value))) * 10L);
        // The result is always marked Utc, whatever Kind the DateTime that was written had.
        var result = new System.DateTime((ticks + 621355968000000000L), System.DateTimeKind.Utc);
        return result;
    }
    
    /// <summary>
    /// Durations are stored as whole microseconds; a TimeSpan of 15 ticks is stored as 1 and reads
    /// back as 10 ticks, so sub-microsecond parts do not survive a round trip.
    /// </summary>
    internal static unsafe landatia.Duration* WriteNativeDuration(landatia.Duration* e, System.TimeSpan value)
    {
        SetDurationTicks(e, (value.Ticks / 10L));
        return e;
    }
    
    internal static unsafe System.TimeSpan ReadNativeDuration(landatia.Duration* value)
    {
        var result = new System.TimeSpan((GetDurationTicks(value) * 10L));
        return result;
    }
    
    /// <summary>
    /// Each double edge is cast to int, which truncates toward zero: Left 3.7 becomes 3 and Left
    /// -1.5 becomes -1.
    /// </summary>
    internal static unsafe landatia.qo* WriteNativeIntRect(landatia.qo* e, System.Windows.Rect value)
    {
        SetRectCoordinates(e, ((int)(value.Left)), ((int)(value.Top)), ((int)(value.Right)), ((int)(value.Bottom)));
        return e;
    }
    
    /// <summary>
    /// Keeps the four edges as doubles, so no precision is lost on the way out.
    /// </summary>
    internal static unsafe landatia.qp* WriteNativeDoubleRect(landatia.qp* e, System.Windows.Rect value)
    {
        SetRectBounds(e, value.Left, value.Top, value.Right, value.Bottom);
        return e;
    }
    
    internal static unsafe System.Windows.Rect ReadNativeDoubleRect(landatia.qp* value)
    {
        // The Rect(double, double, double, double) constructor takes x, y, width and height, so
        // ddz, ddy, ddx and ddw fill those four in that order; it throws ArgumentException if the
        // width or height value is negative.
        var result = new System.Windows.Rect(ddz(value), ddy(value), ddx(value), ddw(value));
        return result;
    }
    
    internal static unsafe System.Windows.Rect ReadNativeIntRect(landatia.qo* value)
    {
        // Same construction as ReadNativeDoubleRect, with the four int values from dee, ded, dec
        // and deb widened to double first.
        var result = new System.Windows.Rect(((double)(dee(value))), ((double)(ded(value))), ((double)(dec(value))), ((double)(deb(value))));
        return result;
    }
    
    /// <summary>
    /// A landatia.Uri is released as a std.dz through ReleaseStringStorage, so its storage must
    /// begin with that string layout.
    /// </summary>
    internal static unsafe void ReleaseUri(landatia.Uri* e)
    {
        ReleaseStringStorage(((std.dz*)(e)));
    }
    
    /// <summary>
    /// Builds an IPEndPoint only for IPv4 and IPv6 addresses and returns null for every other
    /// address type.
    /// </summary>
    internal static unsafe System.Net.IPEndPoint ReadNativeEndPoint(landatia.SocketAddress* value)
    {
        if (((GetSocketAddressType(value) == landatia.inet.AddressType.IPv4) 
                    || (GetSocketAddressType(value) == landatia.inet.AddressType.IPv6)))
        {
            // The managed byte array is sized from GetSocketAddressLength and filled from the
            // pointer dej returns; IPAddress(byte[]) accepts only 4 or 16 bytes and throws
            // ArgumentException for any other length.
            var address = new byte[((int)(GetSocketAddressLength(value)))];
            var pAddress = new System.IntPtr(((void*)(dej(value))));
            System.Runtime.InteropServices.Marshal.Copy(pAddress, address, 0, ((int)(GetSocketAddressLength(value))));
            // The value from GetSocketAddressFamily is passed as the endpoint's port argument;
            // IPEndPoint throws ArgumentOutOfRangeException if it is outside 0 to 65535.
            return new System.Net.IPEndPoint(new System.Net.IPAddress(address), GetSocketAddressFamily(value));
        }
        
        return null;
    }
    
    internal static unsafe landatia.pv* WriteNativeSize(landatia.pv* e, System.Windows.Size size)
    {
        // Width and height are truncated toward zero when cast to int, so 640.9 becomes 640.
        ddv(e, ((int)(size.Width)), ((int)(size.Height)));
        return e;
    }
    
    internal static unsafe System.Windows.Size ReadNativeSize(landatia.pv* value)
    {
        var result = new System.Windows.Size(((double)(ddu(value))), ((double)(ddt(value))));
        return result;
    }
    
    internal static unsafe landatia.qm* WriteNativePoint(landatia.qm* e, System.Windows.Point value)
    {
        // X and Y are truncated to int the same way and handed to SetRectSize.
        SetRectSize(e, ((int)(value.X)), ((int)(value.Y)));
        return e;
    }
    
    /// <summary>
    /// Only Stretch is matched; every other FillMode value, including any added later, becomes Fit.
    /// FromNativeFillMode mirrors this, so Stretch and Fit round-trip and other values collapse to
    /// Fit.
    /// </summary>
    internal static landatia.fillmode.FillMode ToNativeFillMode(LandaTia.Video.Interfaces.FillMode fillMode)
    {
        return fillMode == LandaTia.Video.Interfaces.FillMode.Stretch ? landatia.fillmode.FillMode.Stretch : landatia.fillmode.FillMode.Fit;
    }
    
    internal static LandaTia.Video.Interfaces.FillMode FromNativeFillMode(landatia.fillmode.FillMode fillMode)
    {
        return fillMode == landatia.fillmode.FillMode.Stretch ? LandaTia.Video.Interfaces.FillMode.Stretch : LandaTia.Video.Interfaces.FillMode.Fit;
    }
    
    /// <summary>
    /// Stopped, Playing and Paused map one to one; any other value, Unknown included, becomes
    /// Unknown on the native side, and FromNativePlaybackState applies the same rule in reverse.
    /// </summary>
    internal static landatia.VideoPlayer.PlaybackState ToNativePlaybackState(LandaTia.Video.Interfaces.PlaybackState state)
    {
        return state switch
        {
            LandaTia.Video.Interfaces.PlaybackState.Stopped => landatia.VideoPlayer.PlaybackState.Stopped,
            LandaTia.Video.Interfaces.PlaybackState.Playing => landatia.VideoPlayer.PlaybackState.Playing,
            LandaTia.Video.Interfaces.PlaybackState.Paused => landatia.VideoPlayer.PlaybackState.Paused,
            _ => landatia.VideoPlayer.PlaybackState.Unknown,
        };
    }
    
    internal static LandaTia.Video.Interfaces.PlaybackState FromNativePlaybackState(landatia.VideoPlayer.PlaybackState state)
    {
        return state switch
        {
            landatia.VideoPlayer.PlaybackState.Stopped => LandaTia.Video.Interfaces.PlaybackState.Stopped,
            landatia.VideoPlayer.PlaybackState.Playing => LandaTia.Video.Interfaces.PlaybackState.Playing,
            landatia.VideoPlayer.PlaybackState.Paused => LandaTia.Video.Interfaces.PlaybackState.Paused,
            _ => LandaTia.Video.Interfaces.PlaybackState.Unknown,
        };
    }
    
    /// <summary>
    /// The four named states map one to one in both directions, and any value outside them falls
    /// back to Unknown.
    /// </summary>
    internal static landatia.mediastat.MediaStatus ToNativeMediaStatus(LandaTia.Video.Interfaces.MediaStatus status)
    {
        return status switch
        {
            LandaTia.Video.Interfaces.MediaStatus.Stopped => landatia.mediastat.MediaStatus.Stopped,
            LandaTia.Video.Interfaces.MediaStatus.Starting => landatia.mediastat.MediaStatus.Starting,
            LandaTia.Video.Interfaces.MediaStatus.Started => landatia.mediastat.MediaStatus.Started,
            LandaTia.Video.Interfaces.MediaStatus.Stopping => landatia.mediastat.MediaStatus.Stopping,
            _ => landatia.mediastat.MediaStatus.Unknown,
        };
    }
    
    internal static LandaTia.Video.Interfaces.MediaStatus FromNativeMediaStatus(landatia.mediastat.MediaStatus status)
    {
        return status switch
        {
            landatia.mediastat.MediaStatus.Stopped => LandaTia.Video.Interfaces.MediaStatus.Stopped,
            landatia.mediastat.MediaStatus.Starting => LandaTia.Video.Interfaces.MediaStatus.Starting,
            landatia.mediastat.MediaStatus.Started => LandaTia.Video.Interfaces.MediaStatus.Started,
            landatia.mediastat.MediaStatus.Stopping => LandaTia.Video.Interfaces.MediaStatus.Stopping,
            _ => LandaTia.Video.Interfaces.MediaStatus.Unknown,
        };
    }
    
    /// <summary>
    /// One-way conversion of native stream errors; each named error keeps its name and any unlisted
    /// value is reported as Unknown.
    /// </summary>
    internal static LandaTia.Video.Interfaces.MediaErrorType ToMediaErrorType(landatia.streamerror.StreamError value)
    {
        return value switch
        {
            landatia.streamerror.StreamError.None => LandaTia.Video.Interfaces.MediaErrorType.None,
            landatia.streamerror.StreamError.Unknown => LandaTia.Video.Interfaces.MediaErrorType.Unknown,
            landatia.streamerror.StreamError.ConnectionFailed => LandaTia.Video.Interfaces.MediaErrorType.ConnectionFailed,
            landatia.streamerror.StreamError.AuthenticationFailed => LandaTia.Video.Interfaces.MediaErrorType.AuthenticationFailed,
            landatia.streamerror.StreamError.PlayerNotPlaying => LandaTia.Video.Interfaces.MediaErrorType.PlayerNotPlaying,
            landatia.streamerror.StreamError.UnrecognizedFormat => LandaTia.Video.Interfaces.MediaErrorType.UnrecognizedFormat,
            landatia.streamerror.StreamError.StreamingTimedOut => LandaTia.Video.Interfaces.MediaErrorType.StreamingTimedOut,
            landatia.streamerror.StreamError.StreamingStopped => LandaTia.Video.Interfaces.MediaErrorType.StreamingStopped,
            _ => LandaTia.Video.Interfaces.MediaErrorType.Unknown,
        };
    }
    
    /// <summary>
    /// OAuth2 maps to Sdr, WebApiAuthenticationCode to Wac and WebApiLegacy to Wal; any other
    /// connection type becomes Unknown.
    /// </summary>
    internal static LandaTia.Video.Interfaces.VideoConnectionType ToVideoConnectionType(landatia.cloudconn.CloudConnectionType value)
    {
        return value switch
        {
            landatia.cloudconn.CloudConnectionType.OAuth2 => LandaTia.Video.Interfaces.VideoConnectionType.Sdr,
            landatia.cloudconn.CloudConnectionType.WebApiAuthenticationCode => LandaTia.Video.Interfaces.VideoConnectionType.Wac,
            landatia.cloudconn.CloudConnectionType.WebApiLegacy => LandaTia.Video.Interfaces.VideoConnectionType.Wal,
            _ => LandaTia.Video.Interfaces.VideoConnectionType.Unknown,
        };
    }
    
    /// <summary>
    /// Nearest and Linear map directly and every other value falls back to Bilinear, in both
    /// directions, so an unrecognised filter never reaches the other side unchanged.
    /// </summary>
    internal static landatia.TextureFilterType ToNativeTextureFilter(LandaTia.Video.Interfaces.TextureFilterType value)
    {
        return value switch
        {
            LandaTia.Video.Interfaces.TextureFilterType.Nearest => landatia.TextureFilterType.Nearest,
            LandaTia.Video.Interfaces.TextureFilterType.Linear => landatia.TextureFilterType.Linear,
            _ => landatia.TextureFilterType.Bilinear,
        };
    }
    
    internal static LandaTia.Video.Interfaces.TextureFilterType FromNativeTextureFilter(landatia.TextureFilterType value)
    {
        return value switch
        {
            landatia.TextureFilterType.Nearest => LandaTia.Video.Interfaces.TextureFilterType.Nearest,
            landatia.TextureFilterType.Linear => LandaTia.Video.Interfaces.TextureFilterType.Linear,
            _ => LandaTia.Video.Interfaces.TextureFilterType.Bilinear,
        };
    }
    
    /// <summary>
    /// Reads the wide-character buffer pointer from e's first slot without taking ownership.
    /// </summary>
    internal static unsafe char* GetCharPointer(msclr.interop.details.ex* e)
    {
        return *(char**)e;
    }
    
    internal static unsafe void FreeCharBuffer(msclr.interop.details.ex* e)
    {
        FreeMemory(*(char**)e);
    }
    
    /// <summary>
    /// Converts a character count to a byte count at two bytes per char, saturating rather than
    /// wrapping: _size 10 asks daf for 20 bytes, while _size 2^63 would wrap to 0 and instead asks
    /// for ulong.MaxValue.
    /// </summary>
    internal static unsafe msclr.interop.details.ex* AllocateCharBuffer(msclr.interop.details.ex* e, ulong _size)
    {
        ulong bytes;
        // 9223372036854775807 is the largest count whose doubled value, 2^64 - 2, still fits in a
        // ulong.
        if ((_size <= 9223372036854775807L))
        {
            bytes = (_size * 2);
        }
        else
        {
            bytes = 18446744073709551615L;
        }
        
        *(char**)e = ((char*)(daf(bytes)));
        return e;
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, l.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Releases the exception held by e through __ExceptionPtrDestroy.
    /// </summary>
    internal static unsafe void DestroyExceptionPtr(std.exception_ptr* e)
    {
        __ExceptionPtrDestroy(((void*)(e)));
    }
    
    /// <summary>
    /// Copy-assigns the exception reference from _Rhs into e through __ExceptionPtrCopy and returns
    /// e, as an assignment operator does.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe std.exception_ptr* AssignExceptionPtr(std.exception_ptr* e, std.exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(((void*)(e)), ((void*)(_Rhs)));
        return e;
    }
    
    /// <summary>
    /// Copies only the first pointer field from _Right into e.
    /// </summary>
    internal static unsafe std._Iterator_base12* AssignIteratorBase(std._Iterator_base12* e, std._Iterator_base12* _Right)
    {
        *(std._Iterator_base12**)e = ((std._Iterator_base12*)(*(std._Iterator_base12**)_Right));
        return e;
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, f.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, ae.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// e's first slot holds a GCHandle converted to IntPtr; this turns it back into a handle and
    /// returns its target as an ILogTarget. The slot must still hold a live handle, so calling this
    /// after FreeLogTargetHandle is not allowed; a null target returns null.
    /// </summary>
    [System.Security.SecuritySafeCriticalAttribute()]
    internal static unsafe LandaTia.Video.Interfaces.ILogTarget GetLogTarget(qy* e)
    {
        var gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(void**)e));
        return ((LandaTia.Video.Interfaces.ILogTarget)(gch.Target));
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, ab.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// DestroyStdEy and DestroyStdSz forward to cna and cnc respectively.
    /// </summary>
    internal static unsafe void DestroyStdEy(std.ey* e)
    {
        cna(e);
    }
    
    internal static unsafe void DestroyStdSz(Slot24* e)
    {
        cnc(e);
    }
    
    /// <summary>
    /// Reads the Cell16 pointer stored at the start of e.
    /// </summary>
    internal static unsafe Cell16* GetStdSlPointer(Cookie24* e)
    {
        return *(Cell16**)e;
    }
    
    /// <summary>
    /// Cleans up through dgf and, when bit 0 of A_0 is set, also frees the 16-byte object.
    /// </summary>
    internal static unsafe void* DestroyRapidJsonDocument(rapidjson.sd* e, uint A_0)
    {
        dgf(e);
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 16);
        }
        
        return e;
    }
    
    /// <summary>
    /// The following helpers get the storage object that dgk, dgl, GetStringViewFromFormat,
    /// GetStringFromFormat or dho returns for e and either return it or pass it on to a range copy.
    /// </summary>
    internal static unsafe std.gs* GetStdGsStorage(std.ey* e)
    {
        return dgk(((std.it*)(e)));
    }
    
    internal static unsafe std.tq* GetStdTqStorage(Slot24* e)
    {
        return dgl(((std.tz*)(e)));
    }
    
    internal static unsafe std.tq* GetStdTqStorageAlt(Slot24* e)
    {
        return GetStringViewFromFormat(((std.tz*)(e)));
    }
    
    /// <summary>
    /// Copies the byte range [_First, _Last) through AppendFormattedString into the storage dgk
    /// returns for e.
    /// </summary>
    internal static unsafe void AssignRangeToStdEy(std.ey* e, sbyte* _First, sbyte* _Last)
    {
        AppendFormattedString(_First, _Last, dgk(((std.it*)(e))));
    }
    
    internal static unsafe void AssignRangeToStdSz(Slot24* e, Tag24* _First, Tag24* _Last)
    {
        dhe(_First, _Last, GetStringViewFromFormat(((std.tz*)(e))));
    }
    
    /// <summary>
    /// The storage for e is fetched first and supplied as the last argument of dhl, which copies
    /// [_First, _Last) to _Dest; dhl's result is returned unchanged.
    /// </summary>
    internal static unsafe Tag24* CopyRangeFromStdSz(Slot24* e, Tag24* _First, Tag24* _Last, Tag24* _Dest)
    {
        var _Defarg = GetStringViewFromFormat(((std.tz*)(e)));
        return dhl(_First, _Last, _Dest, _Defarg);
    }
    
    internal static unsafe std.gs* GetStdFlStorage(std.ey* e)
    {
        return GetStringFromFormat(((std.it*)(e)));
    }
    
    internal static unsafe sbyte* CopyRangeFromStdEy(std.ey* e, sbyte* _First, sbyte* _Last, sbyte* _Dest)
    {
        var _Defarg = dgk(((std.it*)(e)));
        return dhp(_First, _Last, _Dest, _Defarg);
    }
    
    /// <summary>
    /// Cleans up through cod and frees the 24-byte object only when bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* DestroyStdEs(Tag24* e, uint A_0)
    {
        cod(e);
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 24);
        }
        
        return e;
    }
    
    /// <summary>
    /// Releases the context's resources through ReleaseNativeContext, then frees its 200-byte block
    /// only when bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* DestroyNativeContext(LandaTia.Video.Oscar.NativeContext* e, uint A_0)
    {
        ReleaseNativeContext(e);
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 200);
        }
        
        return e;
    }
    
    internal static unsafe void FinalizeStdEs(Tag24* e)
    {
        cod(e);
    }
    
    internal static unsafe std.iq* GetStdIqStorage(Tag24* e)
    {
        return dho(((std.jf*)(e)));
    }
    
    /// <summary>
    /// Copies the byte range [_First, _Last) through CopyBufferBytes into the storage dho returns
    /// for e.
    /// </summary>
    internal static unsafe void AssignRangeToStdEs(Tag24* e, byte* _First, byte* _Last)
    {
        CopyBufferBytes(_First, _Last, dho(((std.jf*)(e))));
    }
    
    /// <summary>
    /// A boost.bad_get is finalized as its std.exception base through cln.
    /// </summary>
    internal static unsafe void FinalizeBadGet(boost.bad_get* e)
    {
        cln(((std.exception*)(e)));
    }
    
    internal static unsafe std.iq* GetStdIqStorageAlt(Tag24* e)
    {
        return GetBufferFromFormat(((std.jf*)(e)));
    }
    
    internal static unsafe byte* CopyRangeFromStdEs(Tag24* e, byte* _First, byte* _Last, byte* _Dest)
    {
        var _Defarg = dho(((std.jf*)(e)));
        return dhv(_First, _Last, _Dest, _Defarg);
    }
    
    /// <summary>
    /// Matching delete for the placement new below; it frees nothing because the memory was never
    /// allocated by that new.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, n.__clr_placement_new_t A_2)
    {
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, n.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Replaces the target of the existing GCHandle in e's first slot with t. The handle must
    /// already exist, which AllocateLogTargetHandle provides; t may be null.
    /// </summary>
    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe qy* SetLogTarget(qy* e, LandaTia.Video.Interfaces.ILogTarget t)
    {
        var gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(void**)e));
        gch.Target = t;
        return e;
    }
    
    /// <summary>
    /// A WinDbgWriter is released as its landatia.LogWriter base through ReleaseLogWriter.
    /// </summary>
    internal static unsafe void FinalizeWinDbgWriter(landatia.log.WinDbgWriter* e)
    {
        ReleaseLogWriter(((landatia.LogWriter*)(e)));
    }
    
    /// <summary>
    /// Frees the GCHandle and then writes null to the slot, so the managed target becomes
    /// collectable and the old handle value is no longer visible through e.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCriticalAttribute()]
    internal static unsafe void FreeLogTargetHandle(qy* e)
    {
        var gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(void**)e));
        gch.Free();
        *(void**)e = ((void*)(null));
    }
    
    /// <summary>
    /// Creates an empty normal GCHandle and stores its IntPtr in e's first slot; SetLogTarget fills
    /// in the target later, and FreeLogTargetHandle must eventually be called or the handle is
    /// never released.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecuritySafeCriticalAttribute()]
    internal static unsafe qy* AllocateLogTargetHandle(qy* e)
    {
        var gch = System.Runtime.InteropServices.GCHandle.Alloc(null);
        var _Tmp = System.Runtime.InteropServices.GCHandle.ToIntPtr(gch);
        *(void**)e = ((void*)(_Tmp));
        return e;
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, c.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, z.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Assigns A_0 into e through dkq, treating both as Header16, and returns e.
    /// </summary>
    internal static unsafe landatia.AsyncStub* AssignAsyncStub(landatia.AsyncStub* e, landatia.AsyncStub* A_0)
    {
        dkq(((Header16*)(e)), ((Header16*)(A_0)));
        return e;
    }
    
    internal static unsafe void DestroyStdYa(std.ya* e)
    {
        ReleaseStringBuilder(((std.yh*)(e)));
    }
    
    /// <summary>
    /// AssignStdXz and AssignStdXzCopy both view their operands as std.yb but forward to different
    /// helpers, fkv and cqw.
    /// </summary>
    internal static unsafe std.xz* AssignStdXz(std.xz* e, std.xz* A_0)
    {
        fkv(((std.yb*)(e)), ((std.yb*)(A_0)));
        return e;
    }
    
    /// <summary>
    /// Copies A_0 into e through czc, with both viewed as std.dz, and returns e.
    /// </summary>
    internal static unsafe std.yg* AssignStdYg(std.yg* e, std.yg* A_0)
    {
        czc(((std.dz*)(e)), ((std.dz*)(A_0)));
        return e;
    }
    
    /// <summary>
    /// Releases the std.yg through ReleaseStringStorage, the same helper ReleaseUri uses.
    /// </summary>
    internal static unsafe void DestroyStdYg(std.yg* e)
    {
        ReleaseStringStorage(((std.dz*)(e)));
    }
    
    /// <summary>
    /// Returns the adapter held by the GCHandle in e's first slot; the slot must hold a handle
    /// created by AllocateTokenRequesterHandle that has not been freed.
    /// </summary>
    [System.Security.SecuritySafeCriticalAttribute()]
    internal static unsafe LandaTia.Video.Oscar.TokenRequesterAdapter GetTokenRequesterAdapter(yj* e)
    {
        var gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(void**)e));
        return ((LandaTia.Video.Oscar.TokenRequesterAdapter)(gch.Target));
    }
    
    /// <summary>
    /// Frees the handle and clears the slot, which ends the rooting of the adapter by this handle.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCriticalAttribute()]
    internal static unsafe void FreeTokenRequesterHandle(yj* e)
    {
        var gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(void**)e));
        gch.Free();
        *(void**)e = ((void*)(null));
    }
    
    /// <summary>
    /// Allocates a normal GCHandle for t, which keeps the adapter alive while the handle exists,
    /// and stores its IntPtr in e's first slot so native code can carry it as a plain pointer.
    /// </summary>
    internal static unsafe yj* AllocateTokenRequesterHandle(yj* e, LandaTia.Video.Oscar.TokenRequesterAdapter t)
    {
        var gch = System.Runtime.InteropServices.GCHandle.Alloc(t);
        var _Tmp = System.Runtime.InteropServices.GCHandle.ToIntPtr(gch);
        *(void**)e = ((void*)(_Tmp));
        return e;
    }
    
    /// <summary>
    /// Releases e as a std._Ref_count_base through ReleaseRefCountBase.
    /// </summary>
    internal static unsafe void DestroyRefCountBase(std.ym* e)
    {
        ReleaseRefCountBase(((std._Ref_count_base*)(e)));
    }
    
    /// <summary>
    /// Returns e unchanged.
    /// </summary>
    internal static unsafe std.yk* GetStdYkSelf(std.yk* e)
    {
        return e;
    }
    
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe std.xz* AssignStdXzCopy(std.xz* e, std.xz* A_0)
    {
        cqw(((std.yb*)(e)), ((std.yb*)(A_0)));
        return e;
    }
    
    /// <summary>
    /// Forwards to AppendStringBuffer with both strings viewed as std.dz and returns e.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    internal static unsafe std.yg* MoveAssignStdYg(std.yg* e, std.yg* A_0)
    {
        AppendStringBuffer(((std.dz*)(e)), ((std.dz*)(A_0)));
        return e;
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, q.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void delete(void* A_0, void* A_1, i.__clr_placement_new_t A_2)
    {
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, i.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Treats the start of the FrameInfo as a landatia.Time and calls GetTimeTicks on it; e is
    /// returned for chaining.
    /// </summary>
    internal static unsafe landatia.UserDisplay.FrameInfo* InitializeFrameInfoTime(landatia.UserDisplay.FrameInfo* e)
    {
        GetTimeTicks(((landatia.Time*)(e)));
        return e;
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, u.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Bit 0 of A_0 decides whether memory is released at all, and bit 2 picks how: A_0 = 1 calls
    /// ReleaseDirectoryHandle, A_0 = 5 calls delete with the 72-byte size, and A_0 = 0 only runs
    /// ReleaseDirectoryImplementation.
    /// </summary>
    internal static unsafe void* DestroyDirIterImp(boost.filesystem.detail.dir_itr_imp* e, uint A_0)
    {
        ReleaseDirectoryImplementation(e);
        if (((A_0 & 1) != 0))
        {
            if (((A_0 & 4) == 0))
            {
                ReleaseDirectoryHandle(((void*)(e)));
            }
            else
            {
                delete(((void*)(e)), 72);
            }
        }
        
        return e;
    }
    
    /// <summary>
    /// Runs ReleaseDirectoryIterator, then frees the 8-byte iterator only when bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* DestroyDirectoryIterator(boost.filesystem.directory_iterator* e, uint A_0)
    {
        ReleaseDirectoryIterator(e);
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 8);
        }
        
        return e;
    }

    internal static unsafe void delete(void* A_0, void* A_1, j.__clr_placement_new_t A_2)
    {
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, j.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// ResetAdo and ResetAbk write null into e's first pointer-sized slot without releasing
    /// anything it pointed to.
    /// </summary>
    internal static unsafe void ResetAdo(LandaTia.ado* e)
    {
        *(LandaTia.ado**)e = ((LandaTia.ado*)(null));
    }
    
    internal static unsafe void ResetAbk(LandaTia.abk* e)
    {
        *(LandaTia.abk**)e = ((LandaTia.abk*)(null));
    }

    internal static unsafe void delete(void* A_0, void* A_1, o.__clr_placement_new_t A_2)
    {
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, o.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Releases the surface through ReleaseD3dVideoSurface, then frees its 40-byte block only when
    /// bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* DestroyNativeD3dSurface(LandaTia.Video.Oscar.NativeD3dVideoSurface* e, uint A_0)
    {
        ReleaseD3dVideoSurface(e);
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 40);
        }
        
        return e;
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, k.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Releases the stream through ReleaseNativeVideoStream, then frees its 112-byte block only
    /// when bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* DestroyNativeVideoStream(LandaTia.Video.Oscar.NativeVideoStream* e, uint A_0)
    {
        ReleaseNativeVideoStream(e);
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 112);
        }
        
        return e;
    }

    internal static unsafe void delete(void* A_0, void* A_1, y.__clr_placement_new_t A_2)
    {
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, y.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    internal static unsafe void DestroyStdAhk(std.ahk* e)
    {
        drr(((std.aho*)(e)));
    }
    
    /// <summary>
    /// Cleans up through cvm, then frees the 160-byte server only when bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* DestroyHttpServer(landatia.HttpServer* e, uint A_0)
    {
        cvm(e);
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 160);
        }
        
        return e;
    }
    
    internal static unsafe void DestroyStdAhl(std.ahl* e)
    {
        ReleaseCursorState(((std.ahr*)(e)));
    }
    
    /// <summary>
    /// Runs ReleaseTaskQueue, then frees the 16-byte object only when bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* DestroyStdAex(std.aex* e, uint A_0)
    {
        ReleaseTaskQueue(e);
        if (((A_0 & 1) != 0))
        {
            delete(((void*)(e)), 16);
        }
        
        return e;
    }

    internal static unsafe void delete(void* A_0, void* A_1, g.__clr_placement_new_t A_2)
    {
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, g.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void delete(void* A_0, void* A_1, m.__clr_placement_new_t A_2)
    {
    }
    
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, m.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    
    /// <summary>
    /// Always throws; it keeps both the exception that first stopped loading and the one raised
    /// while cleaning up after it.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }
    
    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }
    
    internal static void ThrowModuleLoadExceptionWithInner(string errorMessage, System.Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }
    
    /// <summary>
    /// Adds handler to the uninitializer in b, which is how OnModuleUnloading gets registered.
    /// </summary>
    internal static void RegisterModuleUninitializer(System.EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }
    
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Reason values 0 and 1 report that managed code must not run; every other value reports
        // that it may.
        switch (__scrt_native_dllmain_reason)
        {
            case 0:
            case 1:
                return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Keeps a boxed int.MaxValue reachable and always returns 0; the cookie is not read.
    /// </summary>
    [System.Security.SecuritySafeCriticalAttribute()]
    internal static unsafe int KeepManagedAlive(void* cookie)
    {
        System.GC.KeepAlive(int.MaxValue);
        return 0;
    }
    
    [System.Security.SecuritySafeCriticalAttribute()]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool ShouldRunNativeExit()
    {
        // True when cwe() holds and ceb is false, or when cwf() holds, ceh is false and native
        // startup is still uninitialized; for example cwe() true with ceb false returns true
        // whatever the other terms are.
        return ((cwe() && (ceb == false)) 
                    || ((cwf() && (ceh == false)) 
                    && (__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized)));
    }
    
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsModuleInitialized()
    {
        return cdz;
    }
    
    /// <summary>
    /// Despite their names, these resetters each clear exactly one field: ExitStage,
    /// PendingExitCount, IsExiting, or one of the four progress fields.
    /// </summary>
    internal static void ResetPendingCount()
    {
        ExitStage = 0;
    }
    
    internal static void ResetUnloadFlag()
    {
        PendingExitCount = 0;
    }
    
    internal static void ClearExitFlag()
    {
        IsExiting = false;
    }
    
    internal static void ResetEarlyProgress()
    {
        ThirdProgress = b.Progress.NotStarted;
    }
    
    internal static void ResetDefaultProgress()
    {
        FirstProgress = b.Progress.NotStarted;
    }
    
    internal static void ResetInitProgress()
    {
        FourthProgress = b.Progress.NotStarted;
    }
    
    internal static void ResetExitProgress()
    {
        SecondProgress = b.Progress.NotStarted;
    }
    
    [System.Security.SecuritySafeCriticalAttribute()]
    internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* e)
    {
        cxg(((aiz*)(e)), "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        cwi();
    }
    
    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static unsafe void RegisterUnloadEvents(b.LanguageSupport* e)
    {
        cxg(((aiz*)(e)), "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new System.EventHandler(OnModuleUnloading));
    }
    
    [System.Security.SecurityCriticalAttribute()]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }
    
    /// <summary>
    /// Runs _exit_callback and clears ceb; only if cee is set does it also run _cexit, mark native
    /// startup uninitialized and clear cee, so the _cexit step happens at most once per set of cee.
    /// ceh is cleared in every case and the result is always 0.
    /// </summary>
    [System.Security.SecurityCriticalAttribute()]
    internal static unsafe int RunExitCallbacks(void* cookie)
    {
        _exit_callback();
        ceb = false;
        
        if (cee)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            cee = false;
        }
        
        ceh = false;
        return 0;
    }
    [System.Security.SecurityCriticalAttribute()]
    [System.Runtime.ConstrainedExecution.PrePrepareMethodAttribute()]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static void OnModuleUnloading(object A_0, System.EventArgs A_1)
    {
        // Acts only when ExitStage is non-zero, and the Exchange lets only the first caller that
        // finds PendingExitCount at 0 proceed, so repeated unload notifications run the exit work
        // once.
        if ((ExitStage != 0) 
                    && (System.Threading.Interlocked.Exchange(ref PendingExitCount, (1)) == (0))) {
            // The decrement is taken before the exit callback runs, and cwz runs only for the
            // caller that brought cec to zero, matching the increment in LoadNativeModule.
            var flag = ((int)(System.Threading.Interlocked.Decrement(ref cec))) == 0;
            RunAppExitCallback();
            if (flag)
            {
                cwz();
            }
        }
    }
    
    /// <summary>
    /// Undoes the reference LoadNativeModule took on cec; any failure while doing so is rethrown as
    /// a nested load exception that also carries innerException, the error that caused the
    /// rollback.
    /// </summary>
    [System.Security.SecurityCriticalAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static unsafe void ReleaseLanguageSupport(b.LanguageSupport* e, System.Exception innerException)
    {
        try
        {
            var flag = ((int)(System.Threading.Interlocked.Decrement(ref cec))) == 0;
            RunAppExitCallback();
            
            if (flag)
            {
                cwz();
            }
        }
        catch (System.Exception loaderException)
        {
            ThrowNestedModuleLoadException(innerException, loaderException);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }
    
    /// <summary>
    /// AddRefLanguageSupport and ReleaseLanguageSupportRef forward to cxi and cxh on the same
    /// object viewed as aiz.
    /// </summary>
    [System.Security.SecurityCriticalAttribute()]
    internal static unsafe b.LanguageSupport* AddRefLanguageSupport(b.LanguageSupport* e)
    {
        cxi(((aiz*)(e)));
        return e;
    }
    
    [System.Security.SecurityCriticalAttribute()]
    internal static unsafe void ReleaseLanguageSupportRef(b.LanguageSupport* e)
    {
        cxh(((aiz*)(e)));
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCriticalAttribute()]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static unsafe void LoadNativeModule(b.LanguageSupport* e)
    {
        // Records whether cec was incremented, so a failure rolls the count back only when this
        // call actually raised it.
        var flag = false;

        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // Passes this stage's failure text to cxg before any work is attempted.
            cxg(((aiz*)(e)), "The C++ module failed to load.\n");
            
            // The increment and the flag are set inside a finally in a constrained region, so a
            // thread abort cannot land between them and leave cec raised with flag still false.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                System.Threading.Interlocked.Increment(ref cec);
                flag = true;
            }

            // cww does the loading work; any exception from it reaches the catch blocks below with
            // flag already true.
            cww(e);
        }
        catch (System.Exception loaderException)
        {
            // Rolls back the cec increment before reporting, then throws a ModuleLoadException
            // whose message is read from e through GetLoadErrorMessage.
            if (flag)
            {
                ReleaseLanguageSupport(e, loaderException);
            }

            ThrowModuleLoadExceptionWithInner(GetLoadErrorMessage(((aiz*)(e))), loaderException);
        }
        catch
        {
            if (flag)
            {
                ReleaseLanguageSupport(e, null);
            }

            ThrowModuleLoadExceptionWithInner(GetLoadErrorMessage(((aiz*)(e))), null);
        }
    }
    
    /// <summary>
    /// Reads the string that the GCHandle in e's first slot targets; the cast throws
    /// InvalidCastException if the target is not a string.
    /// </summary>
    [System.Security.SecuritySafeCriticalAttribute()]
    internal static unsafe string GetLoadErrorMessage(aiz* e)
    {
        var gch = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(void**)e));
        return ((string)(gch.Target));
    }
}
