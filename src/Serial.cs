// The document's GPS port (issue 4): opened with the Receiver page's GPS column, its input handed
// over as the document's raw data. The checks before an open are shared with the transceivers.
using System.Text;

internal partial class Module1
{
    /// <summary>
    /// Checks a column's six settings (port, baud rate, data bits, ...) at settings and probes its
    /// port; the port's name when it can be opened, else null after telling why on the status bar.
    /// An Iridium port held by another program first asks the Iridium FTP program to let it go.
    /// </summary>
    internal static unsafe string UsablePort(ATL.TextHandle* settings, bool iridium)
    {
        string port = CStr(settings);
        if (port.Length == 0)
        {
            SetMessageText("No serial port is chosen.");
            return null;
        }
        if ((int)ParseBaudRate(settings + 1) == -1)
        {
            SetMessageText($"{port}: the baud rate '{CStr(settings + 1)}' isn't supported.");
            return null;
        }
        if ((int)ParseDataBits(settings + 2) == -1)
        {
            SetMessageText($"{port}: {CStr(settings + 2)} data bits aren't supported.");
            return null;
        }
        sbyte* name = Sz(port);
        try
        {
            CSerial.EPort state = ProbePort(name);
            if (state == CSerial.EPort.EPortInUse && iridium)
            {
                ReleaseIridiumPort();
                for (int i = 0; i < 20 && state == CSerial.EPort.EPortInUse; i++)
                {
                    Sleep(250);
                    state = ProbePort(name);
                }
            }
            switch (state)
            {
                case CSerial.EPort.EPortAvailable:
                    return port;
                case CSerial.EPort.EPortNotAvailable:
                    SetMessageText($"{port} doesn't exist.");
                    return null;
                case CSerial.EPort.EPortInUse:
                    SetMessageText($"{port} is busy.");
                    return null;
                default:
                    SetMessageText($"{port} can't be opened.");
                    return null;
            }
        }
        finally
        {
            free(name);
        }
    }

    /// <summary>What waits on the port, after waiting up to firstWait ms for the first byte.</summary>
    internal static unsafe string ReadPort(CSerial* port, uint firstWait)
    {
        var text = new StringBuilder();
        byte* buffer = stackalloc byte[256];
        uint count;
        while (Read(port, buffer, 256, &count, text.Length == 0 ? firstWait : 0u) == 0 && count > 0)
        {
            text.Append(Encoding.ASCII.GetString(buffer, (int)count));
        }
        return text.ToString();
    }

    internal static unsafe void GpsPortOpen(CSeasTransceiverInterfaceDoc* doc)
    {
        if (*(int*)((nint)doc + 96) != 0)
        {
            return;
        }
        string port = UsablePort((ATL.TextHandle*)((nint)doc + 100), false);
        if (port == null)
        {
            return;
        }
        CSerialMFC* serial = (CSerialMFC*)@new(56);
        sbyte* name = Sz(port);
        int error = ciw(serial, name, MainFrameWnd(), WM_SERIAL, 0, 0, 0);
        free(name);
        if (error != 0)
        {
            free(serial);
            SetMessageText($"{port} can't be opened (error {error}).");
            return;
        }
        *(int*)((nint)doc + 8224) = (int)serial;
        *(int*)((nint)doc + 96) = 1;
    }

    internal static unsafe void GpsPortClose(CSeasTransceiverInterfaceDoc* doc)
    {
        CSerialMFC* serial = ckc(doc);
        if (serial != null)
        {
            cjn(serial);
            free(serial);
            *(int*)((nint)doc + 8224) = 0;
        }
        *(int*)((nint)doc + 96) = 0;
    }

    /// <summary>The frame's handler of WM_SERIAL: hands over what the GPS sent.</summary>
    internal static unsafe void OnGpsSerialEvent(CSeasTransceiverInterfaceDoc* doc, uint wParam)
    {
        CSerialMFC* serial = ckc(doc);
        if (serial == null || (wParam & 0xFFFF & (uint)CSerial.EEvent.EEventRecv) == 0)
        {
            return;
        }
        string text = ReadPort((CSerial*)serial, 0);
        if (text.Length != 0)
        {
            HandOverRawData(doc, text);
        }
    }
}
