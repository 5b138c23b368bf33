// Stand-in for the serial-port library (CSerial, CSerialEx, CSerialWnd, CSerialMFC): the members
// the program calls, over the kernel stand-in's files. A port is a pty, so line settings mean
// nothing here. Layout: CSerial +4 last error, +12 file handle, +24 overlapped event (stays 0);
// CSerialEx +32 listener thread handle, +36 stop flag; CSerialWnd +44 window, +48 message,
// +52 lParam.
using System.Runtime.InteropServices;

internal partial class Module1
{
    private struct PollFd
    {
        internal int Fd;
        internal short Events;
        internal short Revents;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern unsafe int poll(PollFd* fds, nuint count, int timeout);

    private static unsafe int PortFd(CSerial* e) => HandleObject<FileObject>(*(int*)((nint)e + 12))?.Fd ?? -1;

    /// <summary>1 when input waits on fd within timeout ms, 2 on hang-up, 0 otherwise.</summary>
    private static unsafe int PollInput(int fd, int timeout)
    {
        PollFd p = new PollFd { Fd = fd, Events = 1 };
        if (poll(&p, 1, timeout) <= 0)
        {
            return 0;
        }
        return (p.Revents & 1) != 0 ? 1 : 2;
    }

    /// <summary>CSerial::Open: opens the device exclusively; 0 or the error, kept at +4.</summary>
    internal static unsafe int Open(CSerial* e, sbyte* lpszDevice)
    {
        if (*(int*)((nint)e + 12) != 0)
        {
            return *(int*)((nint)e + 4) = 1247;
        }
        void* handle = CreateFileA(lpszDevice, 0xC0000000u, 0u, null, 3u, 0x40000000u, null);
        if (handle == (void*)-1)
        {
            return *(int*)((nint)e + 4) = (int)GetLastError();
        }
        *(int*)((nint)e + 12) = (int)(nint)handle;
        return *(int*)((nint)e + 4) = 0;
    }

    /// <summary>
    /// CSerial::Read: waits up to timeout ms for input, then reads what is waiting (at most len
    /// bytes) without blocking; 0 or the error.
    /// </summary>
    internal static unsafe int Read(CSerial* e, void* data, uint len, uint* pdwRead, uint timeout)
    {
        *pdwRead = 0;
        int fd = PortFd(e);
        if (fd < 0)
        {
            return *(int*)((nint)e + 4) = 6;
        }
        if (PollInput(fd, (int)timeout) != 1)
        {
            return 0;
        }
        nint n = read(fd, data, len);
        if (n < 0)
        {
            // EAGAIN: nothing after all
            return Marshal.GetLastWin32Error() == 11 ? 0 : (*(int*)((nint)e + 4) = 30);
        }
        *pdwRead = (uint)n;
        return 0;
    }

    /// <summary>CSerial::Write: writes all len bytes; 0 or the error.</summary>
    internal static unsafe int Write(CSerial* e, void* data, uint len, uint* pdwWritten)
    {
        *pdwWritten = 0;
        int fd = PortFd(e);
        while (*pdwWritten < len)
        {
            nint n = fd < 0 ? -1 : write(fd, (byte*)data + *pdwWritten, len - *pdwWritten);
            if (n < 0)
            {
                if (fd < 0 || Marshal.GetLastWin32Error() != 11)
                {
                    return *(int*)((nint)e + 4) = 29;
                }
                Sleep(10);
                continue;
            }
            *pdwWritten += (uint)n;
        }
        return 0;
    }

    /// <summary>CSerialWnd::Open: opens the port and starts the listener that posts nComMsg to hwndDest.</summary>
    internal static unsafe int djx(CSerialWnd* e, sbyte* lpszDevice, HWND__* hwndDest, uint nComMsg, int lParam, uint dwInQueue, uint dwOutQueue)
    {
        int error = Open((CSerial*)e, lpszDevice);
        if (error != 0)
        {
            return error;
        }
        *(int*)((nint)e + 44) = (int)(nint)hwndDest;
        *(int*)((nint)e + 48) = (int)nComMsg;
        *(int*)((nint)e + 52) = lParam;
        *(int*)((nint)e + 36) = 0;
        *(int*)((nint)e + 32) = CreateThread(&DispatchSerialEx, e);
        return 0;
    }

    /// <summary>
    /// CSerialEx's listener: tells of waiting input without reading it, then gives the window's
    /// handler up to half a second to take it before telling again. Ends when +36 is set.
    /// </summary>
    internal static unsafe uint djs(CSerialEx* e)
    {
        int fd = PortFd((CSerial*)e);
        while (*(int*)((nint)e + 36) == 0)
        {
            int state = PollInput(fd, 100);
            if (state == 2)
            {
                // The device's side hung up: nothing to read until it is back.
                Sleep(100);
            }
            else if (state == 1)
            {
                // With no window, PostMessage would reach this thread's own queue, which no one reads.
                if (*(int*)((nint)e + 44) != 0)
                {
                    PostSerialEvent((CSerialWnd*)e, (CSerial.EEvent)1, 0);
                }
                for (int i = 0; i < 25 && *(int*)((nint)e + 36) == 0 && PollInput(fd, 0) == 1; i++)
                {
                    Sleep(20);
                }
            }
        }
        return 0;
    }

    /// <summary>CSerialEx::Close: stops and joins the listener, then closes the port.</summary>
    internal static unsafe int djp(CSerialEx* e)
    {
        int thread = *(int*)((nint)e + 32);
        if (thread != 0)
        {
            *(int*)((nint)e + 36) = 1;
            WaitForSingleObject((uint)thread, uint.MaxValue);
            CloseHandle(thread);
            *(int*)((nint)e + 32) = 0;
            *(int*)((nint)e + 36) = 0;
        }
        return ClosePortHandles((CSerial*)e);
    }

    /// <summary>CSerialWnd's destructor: closes the port when it is open.</summary>
    internal static unsafe void djw(CSerialWnd* e)
    {
        if (*(int*)((nint)e + 12) != 0)
        {
            InitializeSerialWnd(e);
        }
    }
}
