// Stand-in for the Win32 kernel: a table of small-int handles (files, threads, mutexes), the
// last error, threads, waits, and files. A serial port COMn is the file COMn in the folder that
// the environment variable SEAS_COM_DIR names (the current folder when it is unset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
    private static readonly List<object> handles = new List<object> { null, null, null, null };

    [ThreadStatic]
    private static uint lastError;

    internal static uint GetLastError() => lastError;

    internal static void SetLastError(uint error) => lastError = error;

    internal static int NewHandle(object value)
    {
        lock (handles)
        {
            int i = handles.IndexOf(null, 4);
            if (i < 0)
            {
                handles.Add(value);
                return handles.Count - 1;
            }
            handles[i] = value;
            return i;
        }
    }

    internal static T HandleObject<T>(int handle) where T : class
    {
        lock (handles)
        {
            return handle > 0 && handle < handles.Count ? handles[handle] as T : null;
        }
    }

    internal static int CloseHandle(int handle)
    {
        object value;
        lock (handles)
        {
            value = handle > 0 && handle < handles.Count ? handles[handle] : null;
            if (value == null)
            {
                lastError = 6;
                return 0;
            }
            handles[handle] = null;
        }
        (value as IDisposable)?.Dispose();
        return 1;
    }

    internal static unsafe int CloseHandle(void* handle) => CloseHandle((int)(nint)handle);

    internal static void Sleep(uint milliseconds) => Thread.Sleep((int)milliseconds);

    /// <summary>Starts a thread running start(arg); returns its handle.</summary>
    internal static unsafe int CreateThread(delegate*<void*, uint> start, void* arg)
    {
        nint f = (nint)start, a = (nint)arg;
        var thread = new Thread(() => ((delegate*<void*, uint>)f)((void*)a)) { IsBackground = true };
        int handle = NewHandle(thread);
        thread.Start();
        return handle;
    }

    /// <summary>0 when the thread ended, 258 on time-out; uint.MaxValue is -1, no time-out.</summary>
    internal static uint WaitForSingleObject(uint handle, uint milliseconds) =>
        HandleObject<object>((int)handle) is Thread thread && !thread.Join((int)milliseconds) ? 258u : 0u;

    [DllImport("libc", SetLastError = true)]
    private static extern int open([MarshalAs(UnmanagedType.LPStr)] string path, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int close(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern int flock(int fd, int operation);

    [DllImport("libc", SetLastError = true)]
    internal static extern unsafe nint read(int fd, void* buffer, nuint count);

    [DllImport("libc", SetLastError = true)]
    internal static extern unsafe nint write(int fd, void* buffer, nuint count);

    /// <summary>An open file: its descriptor, held exclusively when it was opened with share mode 0.</summary>
    internal sealed class FileObject : IDisposable
    {
        internal int Fd;

        public void Dispose()
        {
            if (Fd >= 0)
            {
                close(Fd);
                Fd = -1;
            }
        }
    }

    internal static string DevicePath(string name)
    {
        string folder = Environment.GetEnvironmentVariable("SEAS_COM_DIR") ?? ".";
        return Path.Combine(folder, name.Replace("\\\\.\\", ""));
    }

    internal static unsafe void* CreateFileA(sbyte* name, uint access, uint shareMode, _SECURITY_ATTRIBUTES* security, uint creation, uint flags, void* template)
    {
        string path = DevicePath(Str(name));
        if (!File.Exists(path))
        {
            lastError = 2;
            return (void*)-1;
        }
        // O_RDWR | O_NOCTTY | O_NONBLOCK, or O_RDONLY
        int fd = open(path, (access & 0x40000000u) != 0 ? 0x902 : 0x800);
        if (fd < 0)
        {
            lastError = 5;
            return (void*)-1;
        }
        // Share mode 0: an exclusive lock that a second open, here or in another process, is refused.
        if (shareMode == 0 && flock(fd, 6) != 0)
        {
            close(fd);
            lastError = 5;
            return (void*)-1;
        }
        lastError = 0;
        return (void*)(nint)NewHandle(new FileObject { Fd = fd });
    }
}
