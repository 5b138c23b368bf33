using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

public unsafe class SocketTests
{
    private static CSeasTransceiverInterfaceDoc* NewDoc(int port)
    {
        var doc = (CSeasTransceiverInterfaceDoc*)Module1.cjb();
        Module1.SetCStr((ATL.TextHandle*)((nint)doc + 196), "127.0.0.1");
        *(int*)((nint)doc + 200) = port;
        return doc;
    }

    [Fact]
    public void RefusedPortIsToldAndForwardingStaysOff()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var doc = NewDoc(port);
        Module1.messageText = null;
        Module1.StartForwarding(doc);
        Assert.Contains("10061", Module1.messageText);
        Assert.Equal(0, *(int*)((nint)doc + 92));
        Module1.HandOverRawData(doc, "x");

        // With no file descriptor left, dbi gets INVALID_SOCKET and dbh throws: told as well.
        long* limit = stackalloc long[2];
        getrlimit(7, limit);
        long soft = limit[0];
        int free = open("/dev/null", 0);
        close(free);
        limit[0] = free;
        setrlimit(7, limit);
        Module1.StartForwarding(doc);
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

    private static uint Spin(void* worker)
    {
        while (*(int*)worker == 0)
        {
            Thread.Sleep(10);
        }
        return 0;
    }

    [Fact]
    public void CloseStopsEveryWorkerPromptly()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var doc = NewDoc(((IPEndPoint)listener.LocalEndpoint).Port);
        Module1.StartForwarding(doc);
        int[] workers = { 10396, 10464, 10492, 10516, 10548, 10572, 10604, 10628 };
        foreach (int at in workers)
        {
            *(int*)((nint)doc + at + 4) = Module1.CreateThread(&Spin, (void*)((nint)doc + at));
        }
        var clock = Stopwatch.StartNew();
        Module1.clg(doc);
        Assert.InRange(clock.ElapsedMilliseconds, 0, 3000);
        Assert.Equal(0, *(int*)((nint)doc + 92));
        Assert.Equal(0, *(int*)((nint)doc + 10688 + 4));
        foreach (int at in workers)
        {
            Assert.Equal(0, *(int*)((nint)doc + at + 4));
        }
        listener.Stop();
    }
}
