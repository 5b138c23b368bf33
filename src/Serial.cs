// The document's GPS port: opened with the Receiver page's GPS column, its input handed
// over as the document's raw data. The opening of a port is shared with the transceivers and the out port.
using System;
using System.Text;

internal partial class Module1
{
    /// <summary>Checks a column's settings (port, baud rate, data bits, ...), probes its port and opens
    /// a new serial object of size bytes on it with open; null after telling why on the status bar.
    /// An Iridium port held by another program first asks the Iridium FTP program to let it go.</summary>
    internal static unsafe void* OpenPort(ATL.CStringT* settings, bool iridium, uint size, Func<IntPtr, IntPtr, int> open)
    {
        string port = CStr(settings), why;
        if (port.Length == 0)
        {
            why = "No serial port is chosen.";
        }
        else if ((int)ParseBaudRate(settings + 1) == -1)
        {
            why = $"{port}: the baud rate '{CStr(settings + 1)}' isn't supported.";
        }
        else if ((int)ParseDataBits(settings + 2) == -1)
        {
            why = $"{port}: {CStr(settings + 2)} data bits aren't supported.";
        }
        else
        {
            sbyte* name = Sz(port);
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
            void* serial = state == CSerial.EPort.EPortAvailable ? @new(size) : null;
            int error = serial == null ? 0 : open((IntPtr)serial, (IntPtr)name);
            free(name);
            if (serial != null && error == 0)
            {
                return serial;
            }
            free(serial);
            why = port + (state == CSerial.EPort.EPortNotAvailable ? " doesn't exist." : state == CSerial.EPort.EPortInUse ? " is busy."
                : error != 0 ? $" can't be opened (error {error})." : " can't be opened.");
        }
        SetMessageText(why);
        return null;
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
        void* serial = OpenPort((ATL.CStringT*)((nint)doc + 100), false, 56, (s, name) => Open((CSerialMFC*)s, (sbyte*)name, theMainFrame, WM_SERIAL, 0, 0, 0));
        if (serial != null)
        {
            *(int*)((nint)doc + 8224) = (int)serial;
            *(int*)((nint)doc + 96) = 1;
        }
    }

    internal static unsafe void GpsPortClose(CSeasTransceiverInterfaceDoc* doc)
    {
        CSerialMFC* serial = GetGpsPort(doc);
        if (serial != null)
        {
            Destroy(serial);
            free(serial);
            *(int*)((nint)doc + 8224) = 0;
        }
        *(int*)((nint)doc + 96) = 0;
    }

    /// <summary>The out port: opened with the Transmitter page's settings and kept at +8236; nothing is written to it.</summary>
    internal static unsafe void OutPortOpen(CSeasTransceiverInterfaceDoc* doc)
    {
        void* serial = OpenPort((ATL.CStringT*)((nint)doc + 172), false, 32, (s, name) => Open((CSerial*)s, (sbyte*)name));
        *(int*)((nint)doc + 8236) = (int)serial;
        *(int*)((nint)doc + 10828) = serial == null ? 0 : 1;
    }

    /// <summary>The frame's handler of WM_SERIAL: hands over what the GPS sent.</summary>
    internal static unsafe void OnGpsSerialEvent(CSeasTransceiverInterfaceDoc* doc, uint wParam)
    {
        string text = GetGpsPort(doc) == null ? "" : ReadPort((CSerial*)GetGpsPort(doc), 0);
        if (text.Length != 0)
        {
            HandOverRawData(doc, text);
        }
    }
}
