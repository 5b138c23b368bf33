using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class SocketTests
{
    private static CSeasTransceiverInterfaceDoc* NewDoc(int port)
    {
        var doc = (CSeasTransceiverInterfaceDoc*)Module1.CreateDocument();
        Module1.SetCStr((ATL.CStringT*)((nint)doc + 196), "127.0.0.1");
        *(int*)((nint)doc + 200) = port;
        return doc;
    }

    [Fact]
    public void RefusedPortIsToldAndForwardingStaysOff()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping the listener leaves a port with nothing listening, so connecting is refused.
        listener.Stop();
        var doc = NewDoc(port);
        Module1.messageText = null;
        Module1.StartForwarding(doc);
        Assert.Contains("10061", Module1.messageText);
        Assert.Equal(0, *(int*)((nint)doc + 92));
        Module1.HandOverRawData(doc, "x");

        // With no file descriptor left, Create gets INVALID_SOCKET and ThrowError throws: told as well.
        long* limit = stackalloc long[2];
        getrlimit(7, limit);
        long soft = limit[0];
        // The lowest free descriptor. A soft limit equal to it leaves no descriptor for the
        // socket.
        int free = open("/dev/null", 0);
        close(free);
        limit[0] = free;
        setrlimit(7, limit);
        Module1.StartForwarding(doc);
        // The limit is restored before asserting, so a failed assertion cannot leave the process
        // without descriptors.
        limit[0] = soft;
        setrlimit(7, limit);
        Assert.Contains("(error 10024)", Module1.messageText);
    }

    [DllImport("libc")]
    private static extern int getrlimit(int resource, long* limit);

    [DllImport("libc")]
    private static extern int setrlimit(int resource, long* limit);

    [DllImport("libc")]
    private static extern int open(string path, int flags);

    [DllImport("libc")]
    private static extern int close(int fd);
}
