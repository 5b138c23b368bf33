// The constructors and small members of CSharedMemory, CGpsData, CSpeed, CCourse,
// CSerialPortHandle (each starts zeroed: an empty CString is 0), the holders hp and hq,
// CDllIsolationWrapperBase, the 8-byte handle holders and the global text.
internal partial class Module1
{
    /// <summary>CSharedMemory: +12 mapping handle (-1 when closed), +16 view, +20 size, +24
    /// read-only, +28 name, +32 existed, +36 mapped, +40 last error, +48 the mutex of the name.</summary>
    internal static unsafe CSharedMemory* ConstructSharedMemory(CSharedMemory* e, string name, int size)
    {
        Construct(e);
        *(int*)((nint)e + 12) = -1;
        *(int*)((nint)e + 20) = size;
        SetCStr((ATL.CStringT*)((nint)e + 28), name);
        *(int*)((nint)e + 48) = (int)CreateMutexA(null, 0, GetString((ATL.cd*)((nint)e + 28)));
        return e;
    }

    internal static unsafe void Destroy(CSharedMemory* e)
    {
        Close(e);
        CloseHandle(*(int*)((nint)e + 48));
        Destroy((ATL.CStringT*)((nint)e + 28));
    }

    internal static unsafe T* Construct<T>(T* e) where T : unmanaged
    {
        MemZero(e, (uint)sizeof(T));
        return e;
    }

    /// <summary>hp and hq hold a CSpeed* and a CCourse*.</summary>
    internal static unsafe T* HoldPointer<T>(T* e, void* p) where T : unmanaged
    {
        *(int*)e = (int)p;
        return e;
    }

    internal static unsafe CSpeed* GetSpeed(hp* p) => (CSpeed*)(nint)(*(int*)p);

    internal static unsafe CCourse* GetCourse(hq* p) => (CCourse*)(nint)(*(int*)p);

    /// <summary>CDllIsolationWrapperBase: +4 module handle (0 until looked up), +8 loaded by the
    /// wrapper, +12 the module's name.</summary>
    internal static unsafe CDllIsolationWrapperBase* ConstructDllWrapper(CDllIsolationWrapperBase* e, string moduleName)
    {
        SetCStr((ATL.CStringT*)((nint)Construct(e) + 12), moduleName);
        return e;
    }

    /// <summary>An 8-byte holder {+0 handle, +4 held}: it now holds handle.</summary>
    internal static unsafe void* Hold(void* holder, int handle)
    {
        *(int*)holder = handle;
        *(int*)((nint)holder + 4) = 1;
        return holder;
    }

    // Releases what the holder holds once (kind 1 unlocks a mutex, 2 frees a block, 0 closes a
    // handle) and zeroes it, so a second call does nothing.
    private static unsafe void Release(void* holder, int kind)
    {
        int* h = (int*)holder;
        if (h[0] != 0 && h[1] != 0)
        {
            if (kind == 1)
            {
                ReleaseMutex((void*)(nint)h[0]);
            }
            else if (kind == 2)
            {
                free(h[0]);
            }
            else
            {
                CloseHandle(h[0]);
            }
        }
        h[0] = h[1] = 0;
    }

    internal static unsafe void Unlock(LockedHandle* e) => Release(e, 1);

    internal static unsafe void Reset(SharedTicket* e) => Release(e, 0);

    internal static unsafe void Clear(ChannelHandle* e) => Release(e, 0);

    internal static unsafe void Close(EventSlot* e) => Release(e, 0);

    internal static unsafe void Free(QueueNode* e) => Release(e, 2);

    internal static unsafe void Finish(TimerHandle* e) => Release(e, 0);

    internal static unsafe void Shutdown(SignalHandle* e) => Release(e, 0);

    // The global CString: empty (zero) at start, so InitializeGlobalText only registers DestroyGlobalText.
    internal static int globalText;

    internal static unsafe void DestroyGlobalText()
    {
        fixed (int* p = &globalText)
        {
            Destroy((ATL.CStringT*)p);
        }
    }
}
