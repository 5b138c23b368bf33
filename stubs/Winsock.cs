// Stand-in for Winsock: socket, connect, send, closesocket over the machine's TCP sockets, each
// kept as a small-int handle in the kernel stand-in's table; failures set the last error to the
// WSA code (10061 refused, 10038 not a socket, ...) and return INVALID_SOCKET or SOCKET_ERROR.
using System;
using System.Net.Sockets;

internal partial class Module1
{
    internal static uint socket(int af, int type, int protocol)
    {
        if (af != 2 || type != 1)
        {
            SetLastError(10047);
            return uint.MaxValue;
        }
        SetLastError(0);
        return (uint)NewHandle(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp));
    }

    /// <summary>Connects to host (a name or dotted address) and port: 0, or -1 with the last error.</summary>
    internal static int connect(uint s, string host, int port)
    {
        return Call(s, socket => { socket.Connect(host, port); return 0; });
    }

    internal static unsafe int send(uint s, sbyte* buf, int len, int flags)
    {
        byte[] bytes = new byte[Math.Max(len, 0)];
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = (byte)buf[i];
        }
        return Call(s, socket => socket.Send(bytes));
    }

    internal static int closesocket(uint s) => CloseHandle((int)s) != 0 ? 0 : Call(uint.MaxValue, null);

    private static int Call(uint s, Func<Socket, int> action)
    {
        Socket socket = HandleObject<Socket>((int)s);
        try
        {
            if (socket == null)
            {
                throw new SocketException(10038);
            }
            return action(socket);
        }
        catch (SocketException ex)
        {
            SetLastError((uint)ex.SocketErrorCode);
        }
        catch (Exception ex) when (ex is ArgumentException || ex is ObjectDisposedException)
        {
            SetLastError(ex is ArgumentException ? 10049u : 10038u);
        }
        return -1;
    }
}
