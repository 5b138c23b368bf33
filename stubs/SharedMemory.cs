// Stand-in for the Win32 kernel's named shared memory, named mutexes and module table. A named
// mapping is the file /dev/shm/NAME mapped MAP_SHARED below 2 GiB, so processes share it; a named
// mutex is a gate for this process's threads plus an flock on /dev/shm/NAME.mutex; a module is a
// dlopen handle behind a small-int handle.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
    [DllImport("libc", EntryPoint = "open")]
    private static extern int OpenMode(string path, int flags, int mode);

    [DllImport("libc")]
    private static extern int ftruncate(int fd, long length);

    [DllImport("libc")]
    private static extern long lseek(int fd, long offset, int whence);

    [DllImport("libc")]
    private static extern int unlink(string path);

    [DllImport("libc")]
    private static extern nint dlopen(string name, int flags);

    // Mapped views: address -> length, for munmap.
    private static readonly Dictionary<nint, nuint> views = new Dictionary<nint, nuint>();

    /// <summary>A mapping; the object that created the file removes the name when closed.</summary>
    private sealed class MappingObject : IDisposable
    {
        internal int Fd;
        internal bool Writable;
        internal string CreatedPath;

        public void Dispose()
        {
            close(Fd);
            if (CreatedPath != null)
            {
                unlink(CreatedPath);
            }
        }
    }

    private static unsafe void* NewMapping(int fd, bool writable, string createdPath) =>
        (void*)(nint)NewHandle(new MappingObject { Fd = fd, Writable = writable, CreatedPath = createdPath });

    /// <summary>Creates the named mapping, or opens it with error 183 when it exists.</summary>
    internal static unsafe void* CreateFileMappingA(void* hFile, _SECURITY_ATTRIBUTES* sa, uint protect, uint sizeHigh, uint sizeLow, sbyte* name)
    {
        string path = "/dev/shm/" + Str(name);
        // O_RDWR | O_CREAT | O_EXCL, mode 0600; else the existing file.
        int fd = OpenMode(path, 0xC2, 0x180);
        bool created = fd >= 0;
        if (created)
        {
            ftruncate(fd, sizeLow);
        }
        else
        {
            fd = OpenMode(path, 2, 0);
        }
        lastError = created ? 0u : 183u;
        return NewMapping(fd, protect == 4, created ? path : null);
    }

    internal static unsafe void* OpenFileMappingA(uint access, int inherit, sbyte* name)
    {
        int fd = OpenMode("/dev/shm/" + Str(name), 2, 0);
        lastError = fd < 0 ? 2u : 0u;
        // FILE_MAP_WRITE (2) is part of FILE_MAP_ALL_ACCESS.
        return fd < 0 ? null : NewMapping(fd, (access & 2) != 0, null);
    }

    /// <summary>A writable view of a read-only mapping, or one longer than the mapping, is
    /// refused with error 5.</summary>
    internal static unsafe void* MapViewOfFile(void* mapping, uint access, uint offsetHigh, uint offsetLow, uint size)
    {
        MappingObject m = HandleObject<MappingObject>((int)(nint)mapping);
        if (!m.Writable && (access & 2) != 0 || size > lseek(m.Fd, 0, 2))
        {
            lastError = 5;
            return null;
        }
        nint view = MapLow(0x50000000, size, 1, m.Fd);
        lock (views)
        {
            views[view] = size;
        }
        return (void*)view;
    }

    // A MAP_SHARED view of /dev/shm is the file itself: there is nothing to flush.
    internal static unsafe int FlushViewOfFile(void* view, uint size) => 1;

    internal static unsafe int UnmapViewOfFile(void* view)
    {
        nuint length;
        lock (views)
        {
            length = views[(nint)view];
            views.Remove((nint)view);
        }
        return munmap((nint)view, length) == 0 ? 1 : 0;
    }

    private sealed class MutexObject : IDisposable
    {
        internal int Fd;
        internal readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);

        public void Dispose() => close(Fd);
    }

    internal static unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* sa, int initialOwner, sbyte* name) =>
        // O_RDWR | O_CREAT, mode 0600
        (void*)(nint)NewHandle(new MutexObject { Fd = OpenMode("/dev/shm/" + Str(name) + ".mutex", 0x42, 0x180) });

    /// <summary>WaitForSingleObject on a mutex (callers wait without a time-out).</summary>
    internal static unsafe uint WaitForSingleObject(void* handle, uint timeout)
    {
        MutexObject mutex = HandleObject<MutexObject>((int)(nint)handle);
        mutex.Gate.Wait();
        // LOCK_EX
        flock(mutex.Fd, 2);
        return 0;
    }

    /// <summary>ReleaseMutex (callers release only what they hold).</summary>
    internal static unsafe int ReleaseMutex(void* handle)
    {
        MutexObject mutex = HandleObject<MutexObject>((int)(nint)handle);
        // LOCK_UN
        flock(mutex.Fd, 8);
        mutex.Gate.Release();
        return 1;
    }

    private static unsafe HINSTANCE__* ModuleHandle(sbyte* name, int flags)
    {
        nint library = dlopen(Str(name), flags);
        return library == 0 ? null : (HINSTANCE__*)(nint)NewHandle(library);
    }

    /// <summary>A module already loaded (RTLD_LAZY | RTLD_NOLOAD), never loading it.</summary>
    internal static unsafe HINSTANCE__* GetModuleHandleA(sbyte* name) => ModuleHandle(name, 5);

    internal static unsafe HINSTANCE__* LoadLibraryA(sbyte* name) => ModuleHandle(name, 1);
}
