// Stand-in for the Win32 kernel's named shared memory, named mutexes and module table. A named
// mapping is the file /dev/shm/NAME, mapped MAP_SHARED below 2 GiB, so it is shared between
// processes; a named mutex is an exclusive flock on /dev/shm/NAME.mutex (between processes and
// between objects of one process alike); a module is a dlopen handle behind a small-int handle.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
    [DllImport("libc", EntryPoint = "open", SetLastError = true)]
    private static extern int OpenMode([MarshalAs(UnmanagedType.LPStr)] string path, int flags, int mode);

    [DllImport("libc", SetLastError = true)]
    private static extern int ftruncate(int fd, long length);

    [DllImport("libc", SetLastError = true)]
    private static extern long lseek(int fd, long offset, int whence);

    [DllImport("libc", SetLastError = true)]
    private static extern int msync(nint address, nuint length, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int unlink([MarshalAs(UnmanagedType.LPStr)] string path);

    [DllImport("libc")]
    private static extern nint dlopen([MarshalAs(UnmanagedType.LPStr)] string name, int flags);

    // Mapped views: address -> length.
    private static readonly Dictionary<int, int> views = new Dictionary<int, int>();

    // Loaded modules: dlopen handle -> handle, so one module always has one handle.
    private static readonly Dictionary<nint, int> modules = new Dictionary<nint, int>();

    /// <summary>A mapping: its file, size and whether views may write; the object that created
    /// the file removes the name when it is closed (its open views stay valid).</summary>
    private sealed class MappingObject : IDisposable
    {
        internal int Fd;
        internal long Size;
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

    private static unsafe string ShmPath(sbyte* name, string suffix) => "/dev/shm/" + Str(name).Replace('/', '_') + suffix;

    private static unsafe void* NewMapping(int fd, bool writable, string createdPath)
    {
        return (void*)(nint)NewHandle(new MappingObject { Fd = fd, Size = lseek(fd, 0, 2), Writable = writable, CreatedPath = createdPath });
    }

    /// <summary>Creates the named mapping of the given size, or opens it with error 183 when it
    /// already exists. Only memory-backed mappings (hFile -1) are made here.</summary>
    internal static unsafe void* CreateFileMappingA(void* hFile, _SECURITY_ATTRIBUTES* sa, uint protect, uint sizeHigh, uint sizeLow, sbyte* name)
    {
        long size = (long)sizeHigh << 32 | sizeLow;
        if (size == 0)
        {
            lastError = 87;
            return null;
        }
        string path = ShmPath(name, "");
        // O_RDWR | O_CREAT | O_EXCL, mode 0600; an existing file is opened as it is.
        int fd = OpenMode(path, 0xC2, 0x180);
        bool created = fd >= 0;
        if (!created && (fd = OpenMode(path, 2, 0)) < 0)
        {
            lastError = 5;
            return null;
        }
        if (created)
        {
            ftruncate(fd, size);
        }
        void* mapping = NewMapping(fd, protect == 4, created ? path : null);
        lastError = created ? 0u : 183u;
        return mapping;
    }

    internal static unsafe void* OpenFileMappingA(uint access, int inherit, sbyte* name)
    {
        int fd = OpenMode(ShmPath(name, ""), 2, 0);
        if (fd < 0)
        {
            lastError = 2;
            return null;
        }
        lastError = 0;
        // FILE_MAP_WRITE (2) is part of FILE_MAP_ALL_ACCESS.
        return NewMapping(fd, (access & 2) != 0, null);
    }

    /// <summary>Maps the whole mapping (size 0) or its first size bytes; a writable view of a
    /// read-only mapping is refused with error 5, one longer than the mapping with error 8.</summary>
    internal static unsafe void* MapViewOfFile(void* mapping, uint access, uint offsetHigh, uint offsetLow, uint size)
    {
        MappingObject m = HandleObject<MappingObject>((int)(nint)mapping);
        if (m == null)
        {
            lastError = 6;
            return null;
        }
        long length = size == 0 ? m.Size : size;
        if ((access & 2) != 0 && !m.Writable || length > m.Size)
        {
            lastError = (access & 2) != 0 && !m.Writable ? 5u : 8u;
            return null;
        }
        // MAP_SHARED, at a hint apart from the heap.
        nint view = MapLow(0x50000000, (nuint)length, 1, m.Fd);
        lock (views)
        {
            views[(int)view] = (int)length;
        }
        lastError = 0;
        return (void*)view;
    }

    private static unsafe int ViewLength(void* view, bool remove)
    {
        lock (views)
        {
            if (!views.TryGetValue((int)(nint)view, out int length))
            {
                lastError = 487;
                return 0;
            }
            if (remove)
            {
                views.Remove((int)(nint)view);
            }
            return length;
        }
    }

    internal static unsafe int FlushViewOfFile(void* view, uint size)
    {
        int length = ViewLength(view, false);
        // MS_SYNC
        return length != 0 && msync((nint)view, size == 0 ? (nuint)length : size, 4) == 0 ? 1 : 0;
    }

    internal static unsafe int UnmapViewOfFile(void* view)
    {
        int length = ViewLength(view, true);
        return length != 0 && munmap((nint)view, (nuint)length) == 0 ? 1 : 0;
    }

    /// <summary>A named mutex: a gate for the threads of this process, then an flock on its
    /// lock file for other processes and other objects of the name.</summary>
    private sealed class MutexObject : IDisposable
    {
        internal int Fd;
        internal readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);

        public void Dispose() => close(Fd);
    }

    internal static unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* sa, int initialOwner, sbyte* name)
    {
        // O_RDWR | O_CREAT, mode 0600
        int fd = OpenMode(ShmPath(name, ".mutex"), 0x42, 0x180);
        if (fd < 0)
        {
            lastError = 5;
            return null;
        }
        void* mutex = (void*)(nint)NewHandle(new MutexObject { Fd = fd });
        if (initialOwner != 0)
        {
            dyg(mutex, uint.MaxValue);
        }
        return mutex;
    }

    /// <summary>WaitForSingleObject on a mutex (callers wait without a time-out): 0 when taken,
    /// WAIT_FAILED for no mutex.</summary>
    internal static unsafe uint dyg(void* handle, uint timeout)
    {
        MutexObject mutex = HandleObject<MutexObject>((int)(nint)handle);
        if (mutex == null)
        {
            lastError = 6;
            return uint.MaxValue;
        }
        mutex.Gate.Wait();
        // LOCK_EX
        flock(mutex.Fd, 2);
        return 0;
    }

    /// <summary>ReleaseMutex: 0 with ERROR_NOT_OWNER when it is not held.</summary>
    internal static unsafe int dyh(void* handle)
    {
        MutexObject mutex = HandleObject<MutexObject>((int)(nint)handle);
        if (mutex == null || mutex.Gate.CurrentCount != 0)
        {
            lastError = 288;
            return 0;
        }
        // LOCK_UN
        flock(mutex.Fd, 8);
        mutex.Gate.Release();
        return 1;
    }

    private static unsafe HINSTANCE__* ModuleHandle(sbyte* name, int flags)
    {
        nint library = dlopen(Str(name), flags);
        if (library == 0)
        {
            lastError = 126;
            return null;
        }
        lock (modules)
        {
            if (!modules.TryGetValue(library, out int handle))
            {
                modules[library] = handle = NewHandle(library);
            }
            return (HINSTANCE__*)(nint)handle;
        }
    }

    /// <summary>A module already loaded (RTLD_LAZY | RTLD_NOLOAD), never loading it.</summary>
    internal static unsafe HINSTANCE__* GetModuleHandleA(sbyte* name) => ModuleHandle(name, 5);

    internal static unsafe HINSTANCE__* LoadLibraryA(sbyte* name) => ModuleHandle(name, 1);
}
