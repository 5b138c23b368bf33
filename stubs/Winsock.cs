// Stand-in for Winsock: socket, connect, send, closesocket over the machine's TCP sockets, each
// kept as a small-int handle in the kernel stand-in's table; failures set the last error to the
// WSA code (10061 refused, 10038 not a socket, ...) and return SOCKET_ERROR.
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>An IPv4 TCP socket, the only kind the program asks for; INVALID_SOCKET when none can be made.</summary>
    internal static uint socket(int af, int type, int protocol)
    {
        try
        {
            return (uint)NewHandle(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp));
        }
        catch (SocketException ex)
        {
            SetLastError((uint)ex.ErrorCode);
            return uint.MaxValue;
        }
    }

    /// <summary>Connects to host (a name or dotted address) and port: 0, or -1 with the last error.</summary>
    internal static int connect(uint s, string host, int port) => Call(s, socket => { socket.Connect(host, port); return 0; });

    internal static unsafe int send(uint s, sbyte* buf, int len, int flags)
    {
        byte[] bytes = new byte[len];
        Marshal.Copy((IntPtr)buf, bytes, 0, len);
        return Call(s, socket => socket.Send(bytes));
    }

    internal static int closesocket(uint s) => CloseHandle((int)s) != 0 ? 0 : -1;

    private static int Call(uint s, Func<Socket, int> action)
    {
        try
        {
            return action(HandleObject<Socket>((int)s) ?? throw new SocketException(10038));
        }
        catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
        {
            SetLastError(ex is SocketException e ? (uint)e.ErrorCode : 10049u);
            return -1;
        }
    }
}
