// Forwarding to the remote computer: the socket sender (CSendToSocketThread at doc+10688, 32
// bytes: +0 stop flag, +4 thread handle, +8 buffer CString, +12 CWSocketClient*, +16 host
// CString, +20 port), its start and stop, one send (cfn), and the hand-over of raw data.
internal partial class Module1
{
    /// <summary>Guards the sender's buffer between the hand-over and the sender thread.</summary>
    private static readonly object senderLock = new object();

    private static unsafe CSendToSocketThread* Sender(CSeasTransceiverInterfaceDoc* doc) => (CSendToSocketThread*)((nint)doc + 10688);

    /// <summary>Connects to the host and port of the Transmitter page (+196, +200) and starts
    /// the sender; a failure is told on the status bar and forwarding stays off.</summary>
    internal static unsafe void StartForwarding(CSeasTransceiverInterfaceDoc* doc)
    {
        CSendToSocketThread* s = Sender(doc);
        if (*(int*)((nint)doc + 92) != 0)
        {
            return;
        }
        dlh((ATL.TextHandle*)((nint)s + 16), (ATL.TextHandle*)((nint)doc + 196));
        *(int*)((nint)s + 20) = *(int*)((nint)doc + 200);
        string host = CStr((ATL.TextHandle*)((nint)s + 16));
        int port = *(int*)((nint)s + 20);
        CWSocketClient* client = (CWSocketClient*)@new(16);
        CWSocketClientInit(client);
        try
        {
            dbi((CWSocket*)client);
            CWSocketClientConnect(client, host, port);
        }
        catch (Seas.CWSocketException ex)
        {
            dbu(client);
            free(client);
            SetMessageText($"Cannot connect to the remote computer {host}:{port} (error {ex.Error})");
            return;
        }
        *(int*)((nint)s + 12) = (int)client;
        *(int*)s = 0;
        *(int*)((nint)doc + 92) = 1;
        *(int*)((nint)s + 4) = CreateThread(&cfm, s);
    }

    /// <summary>Stops the sender, closes its socket and drops what it had not sent.</summary>
    internal static unsafe void StopForwarding(CSeasTransceiverInterfaceDoc* doc)
    {
        CSendToSocketThread* s = Sender(doc);
        StopWorker(s, uint.MaxValue);
        CWSocketClient* client = (CWSocketClient*)(nint)(*(int*)((nint)s + 12));
        if (client != null)
        {
            dbu(client);
            free(client);
            *(int*)((nint)s + 12) = 0;
        }
        lock (senderLock)
        {
            cfj(s);
            *(int*)((nint)doc + 92) = 0;
        }
    }

    /// <summary>One send: takes and empties the buffer, then sends its text.</summary>
    internal static unsafe void cfn(CSendToSocketThread* e)
    {
        string text;
        lock (senderLock)
        {
            text = CStr((ATL.TextHandle*)((nint)e + 8));
            dlg((ATL.TextHandle*)((nint)e + 8));
        }
        if (text.Length == 0)
        {
            return;
        }
        std.CopyableBlock block = default;
        SetStdStr(&block, text);
        dbr((CWSocket*)(nint)(*(int*)((nint)e + 12)), &block);
        dku(&block);
    }

    /// <summary>A new piece of raw data: kept as the document's (ckq), queued for the sender
    /// while forwarding is on, and for the transceivers in use.</summary>
    internal static unsafe void HandOverRawData(CSeasTransceiverInterfaceDoc* doc, string text)
    {
        ATL.TextHandle raw = default;
        SetCStr(&raw, text);
        ckq(doc, &raw);
        dlg(&raw);
        lock (senderLock)
        {
            if (*(int*)((nint)doc + 92) != 0)
            {
                ATL.TextHandle* buffer = (ATL.TextHandle*)((nint)Sender(doc) + 8);
                SetCStr(buffer, CStr(buffer) + text);
            }
        }
        if (*(int*)((nint)doc + 84) != 0 || *(int*)((nint)doc + 88) != 0)
        {
            QueueTransceiverCommands(doc, text);
        }
    }
}
