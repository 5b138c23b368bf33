/*
 * Tests the serial port code against pseudo-terminal pairs made by a socat child process, using a
 * fresh temp folder that SEAS_COM_DIR names for each test instance. Device starts socat, waits for
 * both links to appear and opens the peer end, so the test can act as the device. Doc builds a
 * document with port, baud and data-bits strings written at raw offsets from a given column. Send
 * writes ASCII to the peer, and Until polls for asynchronous results. The constructor clears
 * messageText, so each test only sees the messages it caused.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

// Serial ports are socat pty pairs: COMn in a temp folder named by SEAS_COM_DIR, its peer COMn.peer.
public unsafe class SerialTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "seas-" + Guid.NewGuid().ToString("N"));
    private readonly Process socat = new DeviceProcess();

    public SerialTests()
    {
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("SEAS_COM_DIR", dir);
        Module1.messageText = null;
    }

    public void Dispose()
    {
        // Disposing socat kills it before the folder holding its links is deleted.
        socat.Dispose();
        Directory.Delete(dir, true);
    }

    /// <summary>A device that is killed when it is disposed, whatever the test's outcome.</summary>
    internal sealed class DeviceProcess : Process
    {
        protected override void Dispose(bool disposing)
        {
            // Kill throws if the process never started or has already exited; swallowing that lets
            // base disposal still run.
            try { Kill(); } catch (Exception) { }
            base.Dispose(disposing);
        }
    }

    private CSerial* Device(string port) => Device(socat, dir, port);

    /// <summary>Starts the device COMn in dir and returns its side, opened.</summary>
    internal static CSerial* Device(Process socat, string dir, string port)
    {
        // raw and echo=0 pass bytes through unchanged, and text written on one side is not echoed
        // back.
        socat.StartInfo = new ProcessStartInfo("socat", $"pty,raw,echo=0,link={dir}/{port} pty,raw,echo=0,link={dir}/{port}.peer") { UseShellExecute = false };
        socat.Start();
        // Until gives up quietly, so a socat that never makes its links makes the Open assertion
        // below fail instead.
        Until(() => File.Exists($"{dir}/{port}") && File.Exists($"{dir}/{port}.peer"));
        var peer = (CSerial*)Module1.@new(32);
        Assert.Equal(0, Module1.Open(peer, Module1.Sz(port + ".peer")));
        return peer;
    }

    private static CSeasTransceiverInterfaceDoc* Doc(int column, string port, string baud = "9600")
    {
        var doc = (CSeasTransceiverInterfaceDoc*)Module1.CreateDocument();
        // The port, baud and data-bits strings sit 4 bytes apart from the column, at 100/104/108
        // for GPS and 124/128/132 for Iridium.
        Module1.SetCStr((ATL.CStringT*)((nint)doc + column), port);
        Module1.SetCStr((ATL.CStringT*)((nint)doc + column + 4), baud);
        Module1.SetCStr((ATL.CStringT*)((nint)doc + column + 8), "8");
        return doc;
    }

    private static int At(void* p, int offset) => *(int*)((nint)p + offset);

    private static string Text(void* doc, int offset) => Module1.CStr((ATL.CStringT*)((nint)doc + offset));

    internal static void Send(CSerial* peer, string text)
    {
        uint n;
        fixed (byte* p = System.Text.Encoding.ASCII.GetBytes(text))
        {
            // The length is text.Length, which matches the byte count because ASCII encoding gives
            // one byte per character. The written count n is ignored.
            Module1.Write(peer, p, (uint)text.Length, &n);
        }
    }

    internal static void Until(Func<bool> done)
    {
        // The check runs at most 100 times, 50 ms apart (about 5 seconds), and Until returns
        // without failing if it never holds.
        for (int i = 0; i < 100 && !done(); i++)
        {
            Thread.Sleep(50);
        }
    }

    [Fact]
    public void GpsPortStaysClosedWhenMissingBadOrBusy()
    {
        // COM7 is opened before any device exists, so the missing-port message comes first.
        var doc = Doc(100, "COM7");
        Module1.GpsPortOpen(doc);
        Assert.Equal("COM7 doesn't exist.", Module1.messageText);
        Device("COM1");
        Module1.GpsPortOpen(doc = Doc(100, "COM1", "1234"));
        Assert.Contains("baud rate '1234'", Module1.messageText);
        Assert.Equal(0, At(doc, 96) | At(doc, 8224));
        Module1.GpsPortOpen(doc = Doc(100, "COM1"));
        // The first document still holds COM1 open, so this second open must report busy.
        var second = Doc(100, "COM1");
        Module1.GpsPortOpen(second);
        Assert.Equal("COM1 is busy.", Module1.messageText);
        Assert.Equal(0, At(second, 96));
        Module1.GpsPortClose(doc);
    }

    [Fact]
    public void IridiumExplainsCmsErrorFromTheDatabase()
    {
        CSerial* peer = Device("COM2");
        var doc = Doc(124, "COM2");
        Module1.StartIridium(doc);
        Module1.QueueTransceiverCommands(doc, "AT+CMGS=1\r\n");
        Assert.Equal("AT+CMGS=1\r\n", Module1.ReadPort(peer, 3000));
        Send(peer, "+CMS ERROR: 302\r\n");
        // The explanation arrives asynchronously after the peer's reply, so the test waits for the
        // text to become non-empty.
        Until(() => Text(doc, 208) != "");
        Assert.Equal("+CMS ERROR: 302: Operation not allowed", Text(doc, 208));
        Module1.StopIridium(doc);
        // An error code with no database entry comes back unchanged.
        Assert.Equal("+CMS ERROR: 999", Module1.ExplainCmsError("+CMS ERROR: 999"));
    }

    [Fact]
    public void CmsErrorStaysAsItCameWithoutTheDatabaseOrItsTable()
    {
        try
        {
            Module1.smsServiceDatabase = Path.Combine(dir, "SmsService.db");
            Assert.Equal("+CMS ERROR: 302", Module1.ExplainCmsError("+CMS ERROR: 302"));
            Assert.Contains("doesn't exist", Module1.messageText);
            // An empty file exists but has no table, so the second failure is the missing-table
            // message.
            File.WriteAllText(Module1.smsServiceDatabase, "");
            Assert.Equal("+CMS ERROR: 302", Module1.ExplainCmsError("+CMS ERROR: 302"));
            Assert.Contains("Table 'CmsCommandErrorMessages'", Module1.messageText);
        }
        finally
        {
            // The reset runs even when an assertion fails, so later tests go back to the default
            // database.
            Module1.smsServiceDatabase = null;
        }
    }

    [Fact]
    public void BusyIridiumPortIsAskedForAndOpensOnceFree()
    {
        Device("COM2");
        // The close value is removed first, so the later assertion only sees what StartIridium
        // writes.
        Registry.CurrentUser.CreateSubKey(Module1.IridiumFtpKey).DeleteValue("close", false);
        var held = (CSerial*)Module1.@new(32);
        Assert.Equal(0, Module1.Open(held, Module1.Sz("COM2")));
        nint h = (nint)held;
        // The port is held for 700 ms, so StartIridium finds it busy and must wait until it is
        // freed.
        Task.Delay(700).ContinueWith(t => Module1.ClosePortHandles((CSerial*)h));
        var doc = Doc(124, "COM2");
        Module1.StartIridium(doc);
        Assert.Equal(1, At(doc, 88));
        Assert.Equal("true", Registry.CurrentUser.OpenSubKey(Module1.IridiumFtpKey).GetValue("close"));
        Module1.StopIridium(doc);
    }
}
