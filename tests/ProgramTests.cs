/*
 * Drives the whole program through ProgramRun, which starts Main on its own thread and clicks,
 * chooses and reads controls on that thread; document and page fields are read at byte offsets.
 * SerialTests.Device attaches devices as COM ports in the folder that SEAS_COM_DIR names, and a
 * loopback TcpListener takes the forwarded data. The tests cover the frame at start and exit, the
 * receiver and transmitter pages, the flow of GPS sentences, and the title set by the folder
 * callback and by a posted message. The tests share Module1's statics and the environment, and
 * ProgramRun's assembly turns test parallelization off.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

public unsafe class ProgramTests
{
    private static int At(void* p, int offset) => *(int*)((nint)p + offset);

    private static string Text(void* p, int offset) => Module1.CStr((ATL.CStringT*)((nint)p + offset));

    [Fact]
    public void StartShowsTheCentredFrameAndExitEndsWithZeroAfterClosingTheDocument()
    {
        using var run = new ProgramRun();
        Rectangle area = Screen.PrimaryScreen.WorkingArea;
        // The 850 x 715 frame is centred in the working area. For a 1920 x 1040 area it sits at
        // (535, 162), with the half pixel dropped.
        Assert.Equal(new Rectangle((area.Width - 850) / 2, (area.Height - 715) / 2, 850, 715), run.Ui(() => run.Frame.Bounds));
        Assert.Equal(new[] { "&File", "&Help" }, run.Ui(() => run.Frame.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
        var tabs = (TabControl)run.Ui(() => Module1.Window((CWnd*)((nint)run.View + 88)).Control);
        Assert.Equal(new[] { "Receiver", "Transmitter" }, run.Ui(() => tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
        Assert.Equal("Ready", run.Ui(() => run.Frame.Controls.OfType<StatusStrip>().Single().Items[0].Text));

        // Posted with BeginInvoke so that Ui returns at once while the About box stays open for
        // the steps below.
        run.Ui(() => run.Frame.BeginInvoke(new Action(() => run.Menu("&Help", "&About..."))));
        Form about = null;
        SerialTests.Until(() => (about = run.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.StartsWith("About")))) != null);
        Assert.Equal(new[] { "SeasTransceiverInterface", "Version 1.0.0.0" }, run.Ui(() => about.Controls[0].Controls.OfType<Label>().Take(2).Select(l => l.Text).ToArray()));
        run.Ui(() => about.Controls[0].Controls.OfType<Button>().Single().PerformClick());
        SerialTests.Until(() => about.IsDisposed);

        run.Menu("&File", "E&xit");
        Assert.True(run.Exited(5000));
        Assert.Equal(0, run.ExitCode);
        // Exit leaves no timer running on the receiver page.
        Assert.Empty(Module1.Window(run.Receiver).Timers);
    }

    [Fact]
    public void ReceiverColumnsEnableApplyAndExchangeTheirValues()
    {
        // No device is attached in this folder, and the message expected below names COM3 as
        // missing.
        Environment.SetEnvironmentVariable("SEAS_COM_DIR", Path.GetTempPath());
        using (var run = new ProgramRun())
        {
            CWnd* page = run.Receiver;
            // Each check box enables a column whose six fields are first + 3 * row. For 1001 these
            // are 1004, 1007, ..., 1019, and first + 15 is the last row.
            foreach (var (use, first) in new[] { (1000, 1003), (1001, 1004), (1002, 1005) })
            {
                Assert.False(run.Item(page, first + 15).Enabled);
                run.Click(page, use);
                Assert.True(run.Ui(() => Enumerable.Range(0, 6).All(row => run.Item(page, first + 3 * row).Enabled)));
                run.Click(page, use);
                Assert.False(run.Item(page, first).Enabled);
            }
            Assert.Contains("COM3 doesn't exist", Module1.messageText);

            run.Choose(page, 1006, "4800");
            // The chosen text lands in the document's CString at +104, and the handshake choice in
            // the one at +168.
            Assert.Equal("4800", Text(run.Document, 104));
            run.Choose(page, 1020, "Hardware");
            Assert.Equal("Hardware", Text(run.Document, 168));

            run.Ui(() => ((CheckBox)run.Item(page, 1047)).Checked = true);
            run.Click(page, 1030);
            run.Choose(page, 1009, "7");
            Assert.Equal(1, At(page, 2008));
            Assert.Equal(2, At(page, 1824));
            *(int*)((nint)page + 1796) = 1;
            *(int*)((nint)page + 1820) = 1;
            // UpdateData with 0 copies the page's values at +1796 and +1820, set just before, into
            // check box 1035 and radio button 1027.
            run.Ui(() => Module1.UpdateData(page, 0));
            Assert.True(run.Ui(() => ((CheckBox)run.Item(page, 1035)).Checked && ((RadioButton)run.Item(page, 1027)).Checked));

            // SetRawData runs before the text is set, and the field is then awaited, so the page
            // takes the text up later rather than in this call.
            run.Ui(() => Module1.SetRawData(run.Document, (ATL.CStringT*)((nint)run.Document + 204)));
            Module1.SetCStr((ATL.CStringT*)((nint)run.Document + 204), "+CSQ: 5");
            SerialTests.Until(() => run.Item(page, 1044).Text.Contains("+CSQ: 5"));
            Assert.Contains("Thrane & Thrane: +CSQ: 5", run.Item(page, 1044).Text);
        }
    }

    [Fact]
    public void TransmitterOpensTheOutPortAppliesAndClosesItAndRefusesAPortThatIsNoNumber()
    {
        string dir = Path.Combine(Path.GetTempPath(), "seas-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("SEAS_COM_DIR", dir);
        using (Process outDevice = new SerialTests.DeviceProcess())
        using (var run = new ProgramRun())
        {
            SerialTests.Device(outDevice, dir, "COM4");
            CWnd* page = run.Transmitter;
            run.Click(page, 1062);
            Assert.True(run.Ui(() => Enumerable.Range(1063, 6).All(id => run.Item(page, id).Enabled)));
            // +10828 is 1 while the out port is open, and ProbePort then reports COM4 in use.
            Assert.Equal(1, At(run.Document, 10828));
            run.Choose(page, 1064, "4800");
            Assert.Equal("4800", Text(run.Document, 176));
            Assert.Equal(CSerial.EPort.EPortInUse, Module1.ProbePort(Module1.Sz("COM4")));
            // Choosing a port with no device closes the open one: both document flags clear and
            // COM4 is free again.
            run.Choose(page, 1063, "COM7");
            Assert.Contains("COM7 doesn't exist", Module1.messageText);
            Assert.Equal(0, At(run.Document, 10828) | At(run.Document, 8236));
            Assert.Equal(CSerial.EPort.EPortAvailable, Module1.ProbePort(Module1.Sz("COM4")));
            run.Click(page, 1062);
            Assert.False(run.Item(page, 1068).Enabled);

            int[] group = { 1056, 1050, 1051, 1052, 1054, 1049, 1060, 1057 };
            // 1053 toggles the eight controls of the group off and then on.
            run.Click(page, 1053);
            Assert.True(run.Ui(() => group.All(id => !run.Item(page, id).Enabled)));
            run.Click(page, 1053);
            Assert.True(run.Ui(() => group.All(id => run.Item(page, id).Enabled)));

            string told = null;
            // showMessage is replaced so that messages are caught here instead of shown.
            Module1.showMessage = text => { told = text; return 1; };
            run.Ui(() => { run.Item(page, 1070).Text = "localhost"; run.Item(page, 1071).Text = "4001"; });
            run.Click(page, 1053);
            // A valid host and port give no message and are stored at +196 and +200.
            Assert.Null(told);
            Assert.Equal("localhost", Text(run.Document, 196));
            Assert.Equal(4001, At(run.Document, 200));
            run.Ui(() => run.Item(page, 1071).Text = "port");
            // A port that is not a number is refused with a message; the page keeps 4001 at +976
            // and the document's +92 stays 0.
            run.Click(page, 1061);
            Assert.Equal("Please enter an integer.", told);
            Assert.Equal(4001, At(page, 976));
            Assert.Equal(0, At(run.Document, 92));

            run.Choose(page, 1063, "COM4");
            run.Click(page, 1062);
            Assert.Equal(CSerial.EPort.EPortInUse, Module1.ProbePort(Module1.Sz("COM4")));
            // Closing the frame, not Exit, must still end Main with 0 and free COM4.
            run.Ui(() => run.Frame.Close());
            Assert.True(run.Exited(3000));
            Assert.Equal(0, run.ExitCode);
            Assert.Equal(CSerial.EPort.EPortAvailable, Module1.ProbePort(Module1.Sz("COM4")));
        }
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Returns "" once the peer closes the connection, because Read then gives 0 bytes; this is how
    /// the test sees a socket closed.
    /// </summary>
    private static string Read(NetworkStream stream)
    {
        var buffer = new byte[64];
        return System.Text.Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, 64));
    }

    [Fact]
    public void GpsDataIsShownSentToTheTransceiverAndForwardedAndClosingStopsEveryWorker()
    {
        string dir = Path.Combine(Path.GetTempPath(), "seas-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("SEAS_COM_DIR", dir);
        // Port 0 lets the system pick a free port, which is passed to the transmitter as text.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (Process gpsDevice = new SerialTests.DeviceProcess(), thraneDevice = new SerialTests.DeviceProcess())
        {
            CSerial* gps = SerialTests.Device(gpsDevice, dir, "COM1"), thrane = SerialTests.Device(thraneDevice, dir, "COM3");
            using var run = new ProgramRun();
            CWnd* receiver = run.Receiver, transmitter = run.Transmitter;
            run.Click(receiver, 1000);
            run.Click(receiver, 1002);
            Assert.True(At(run.Document, 8224) != 0 && At(run.Document, 84) == 1);
            SerialTests.Send(gps, "$GPGGA,1\r\n$GPRMC,2\r\n");
            var clock = Stopwatch.StartNew();
            SerialTests.Until(() => run.Item(receiver, 1043).Text.Contains("$GPRMC,2"));
            // Both sentences must be on the page within 2 s of being sent.
            Assert.InRange(clock.ElapsedMilliseconds, 0, 2000);
            foreach (string line in new[] { "$GPGGA,1", "$GPRMC,2" })
            {
                // Each sentence reaches the Thrane port with its CR LF, and the reply is shown
                // with the "Thrane & Thrane: " prefix.
                Assert.Equal(line + "\r\n", Module1.ReadPort(thrane, 3000));
                SerialTests.Send(thrane, "OK " + line + "\r\n");
            }
            SerialTests.Until(() => run.Item(receiver, 1044).Text.StartsWith("Thrane & Thrane: OK $GPRMC,2"));
            Assert.StartsWith("Thrane & Thrane: OK $GPRMC,2", run.Item(receiver, 1044).Text);

            run.Click(receiver, 1000);
            // Turning the GPS column off clears +8224; it is turned on again for forwarding.
            Assert.Equal(0, At(run.Document, 8224));
            run.Click(receiver, 1000);
            run.Ui(() => { run.Item(transmitter, 1070).Text = "127.0.0.1"; run.Item(transmitter, 1071).Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(); });
            run.Click(transmitter, 1061);
            using (NetworkStream first = listener.AcceptTcpClient().GetStream())
            {
                SerialTests.Send(gps, "$GPGLL,3\r\n");
                // A GPS sentence is forwarded unchanged over the TCP connection; the second 1061
                // click closes it, so Read gives "".
                Assert.Equal("$GPGLL,3\r\n", Read(first));
                run.Click(transmitter, 1061);
                Assert.Equal("", Read(first));
            }
            run.Click(transmitter, 1061);
            using (NetworkStream second = listener.AcceptTcpClient().GetStream())
            {
                clock.Restart();
                // Closing the frame must also close the second connection and end Main within 3 s.
                run.Ui(() => run.Frame.Close());
                Assert.True(run.Exited(3000));
                Assert.Equal(0, run.ExitCode);
                Assert.Equal("", Read(second));
            }
            // The OR is 0 only if each of the five fields is 0 after exit.
            Assert.Equal(0, At(run.Document, 84) | At(run.Document, 92) | At(run.Document, 96) | At(run.Document, 8224) | At(run.Document, 10688 + 4));
        }
        listener.Stop();
        Directory.Delete(dir, true);
    }

    [Fact]
    public void FolderCallbackAndPostedMessageSetTheFrameTitle()
    {
        using (var run = new ProgramRun())
        {
            int data = (int)Module1.@new(16);
            var frame = (HWND__*)At(Module1.theMainFrame, 32);
            string title = run.Ui(() => run.Frame.Text);
            // With no path at +12 of the data, the callback leaves the title unchanged.
            run.Ui(() => Module1.BrowseCallbackProc(frame, 1, 0, data));
            Assert.Equal(title, run.Ui(() => run.Frame.Text));
            *(int*)(data + 12) = (int)Module1.Sz("C:\\Data");
            run.Ui(() => Module1.BrowseCallbackProc(frame, 1, 0, data));
            Assert.Equal("C:\\Data", run.Ui(() => run.Frame.Text));
            // PostMessage returns 1 at once and the title changes later, so the new title is
            // awaited.
            Assert.Equal(1, Module1.PostMessage(Module1.theMainFrame, Module1.WM_SETTEXT, 0, (int)Module1.Sz("posted")));
            SerialTests.Until(() => run.Ui(() => run.Frame.Text) == "posted");
            Assert.Equal("posted", run.Ui(() => run.Frame.Text));
        }
    }
}
