// Stand-in for the serial-port library (CSerial, CSerialEx, CSerialWnd, CSerialMFC): the members
// the program calls, over the kernel stand-in's files. A port is a pty, so line settings mean
// nothing here. Layout: CSerial +4 last error, +12 file handle, +24 overlapped event (stays 0);
// CSerialEx +32 listener stop flag, +36 its thread handle; CSerialWnd +44 window, +48 message,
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

    [DllImport("libc")]
    private static extern unsafe int poll(PollFd* fds, nuint count, int timeout);

    private static unsafe int PortFd(CSerial* e) => HandleObject<FileObject>(*(int*)((nint)e + 12))?.Fd ?? -1;

    /// <summary>Whether input waits on fd within timeout ms; after a hang-up, a pause first.</summary>
    private static unsafe bool PollInput(int fd, int timeout)
    {
        PollFd p = new PollFd { Fd = fd, Events = 1 };
        bool input = poll(&p, 1, timeout) > 0 && (p.Revents & 1) != 0;
        if (!input && p.Revents != 0)
        {
            // The device's side hung up: nothing to read until it is back.
            Sleep(100);
        }
        return input;
    }

    /// <summary>CSerial::Open: opens the device exclusively; 0 or the error, kept at +4.</summary>
    internal static unsafe int Open(CSerial* e, sbyte* lpszDevice)
    {
        void* handle = CreateFileA(lpszDevice, 0xC0000000u, 0u, null, 3u, 0x40000000u, null);
        *(int*)((nint)e + 12) = handle == (void*)-1 ? 0 : (int)handle;
        return *(int*)((nint)e + 4) = handle == (void*)-1 ? (int)GetLastError() : 0;
    }

    /// <summary>CSerial::Read: waits up to timeout ms for input, then reads what is waiting (at most
    /// len bytes) without blocking; 0 or the error.</summary>
    internal static unsafe int Read(CSerial* e, void* data, uint len, uint* pdwRead, uint timeout)
    {
        int fd = PortFd(e);
        nint n = PollInput(fd, (int)timeout) ? read(fd, data, len) : 0;
        *pdwRead = n < 0 ? 0 : (uint)n;
        return n < 0 ? *(int*)((nint)e + 4) = 30 : 0;
    }

    /// <summary>CSerial::Write: writes the len bytes; 0 or the error.</summary>
    internal static unsafe int Write(CSerial* e, void* data, uint len, uint* pdwWritten)
    {
        nint n = write(PortFd(e), data, len);
        *pdwWritten = n < 0 ? 0 : (uint)n;
        return n != len ? *(int*)((nint)e + 4) = 29 : 0;
    }

    /// <summary>CSerialWnd::Open: opens the port and starts the listener that posts nComMsg to hwndDest.</summary>
    internal static unsafe int Open(CSerialWnd* e, sbyte* lpszDevice, HWND__* hwndDest, uint nComMsg, int lParam, uint dwInQueue, uint dwOutQueue)
    {
        int* p = (int*)e;
        int error = Open((CSerial*)e, lpszDevice);
        if (error == 0)
        {
            p[11] = (int)hwndDest;
            p[12] = (int)nComMsg;
            p[13] = lParam;
            p[8] = 0;
            p[9] = CreateThread(&DispatchSerialEx, e);
        }
        return error;
    }

    /// <summary>CSerialEx's listener: tells of waiting input without reading it, then gives the
    /// window's handler up to half a second to take it before telling again. Ends when +32 is set.</summary>
    internal static unsafe uint ThreadProc(CSerialEx* e)
    {
        int fd = PortFd((CSerial*)e);
        while (*(int*)((nint)e + 32) == 0)
        {
            if (PollInput(fd, 100))
            {
                PostSerialEvent((CSerialWnd*)e, CSerial.EEvent.EEventRecv, 0);
                for (int i = 0; i < 25 && *(int*)((nint)e + 32) == 0 && PollInput(fd, 0); i++)
                {
                    Sleep(20);
                }
            }
        }
        return 0;
    }

    /// <summary>CSerialEx::Close: stops and joins the listener, then closes the port.</summary>
    internal static unsafe int Close(CSerialEx* e)
    {
        StopWorker((void*)((nint)e + 32), uint.MaxValue);
        return ClosePortHandles((CSerial*)e);
    }

    /// <summary>CSerialWnd's destructor: closes the port.</summary>
    internal static unsafe void Destroy(CSerialWnd* e) => Close(e);
}
