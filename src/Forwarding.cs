// Forwarding to the remote computer: the socket sender (CSendToSocketThread at doc+10688: +0 stop
// flag, +4 thread handle, +8 buffer CString, +12 CWSocketClient*), its start and stop, one send
// (SendToSocket), the hand-over of raw data, and CWSocket's members (CWSocket, 16 bytes: +4 socket
// handle, -1 for none; +8 the shared count that Create makes).
using System.Net.Sockets;

internal partial class Module1
{
    /// <summary>Guards the sender's buffer, the command threads' pending text and their replies.</summary>
    internal static readonly object dataLock = new object();

    /// <summary>Connects to the host and port of the Transmitter page (+196, +200) and starts
    /// the sender; a failure is told on the status bar and forwarding stays off.</summary>
    internal static unsafe void StartForwarding(CSeasTransceiverInterfaceDoc* doc)
    {
        int* s = (int*)((nint)doc + 10688);
        string host = CStr((ATL.CStringT*)((nint)doc + 196));
        int port = *(int*)((nint)doc + 200);
        var client = (CWSocket*)@new(16);
        *(int*)((nint)client + 4) = -1;
        try
        {
            Create(client);
            if (connect((uint)(*(int*)((nint)client + 4)), host, port) != 0)
            {
                ThrowError(0);
            }
        }
        catch (SocketException ex)
        {
            Destroy(client);
            free(client);
            SetMessageText($"Cannot connect to the remote computer {host}:{port} (error {ex.ErrorCode})");
            return;
        }
        s[3] = (int)client;
        s[0] = 0;
        *(int*)((nint)doc + 92) = 1;
        s[1] = CreateThread(&SocketSenderThread, s);
    }

    /// <summary>Stops the sender, closes its socket and drops what it had not sent.</summary>
    internal static unsafe void StopForwarding(CSeasTransceiverInterfaceDoc* doc)
    {
        int* s = (int*)((nint)doc + 10688);
        StopWorker(s, uint.MaxValue);
        Destroy((CWSocketClient*)s[3]);
        free(s[3]);
        s[3] = 0;
        lock (dataLock)
        {
            Destroy((CSendToSocketThread*)s);
            *(int*)((nint)doc + 92) = 0;
        }
    }

    /// <summary>One send: takes and empties the buffer, then sends its text.</summary>
    internal static unsafe void SendToSocket(CSendToSocketThread* e)
    {
        std.basic_string block = default;
        lock (dataLock)
        {
            SetStdStr(&block, CStr((ATL.CStringT*)((nint)e + 8)));
            Destroy((ATL.CStringT*)((nint)e + 8));
        }
        Send((CWSocket*)(*(int*)((nint)e + 12)), &block);
        Destroy(&block);
    }

    /// <summary>A new piece of raw data: kept as the document's (SetRawData), queued for the sender
    /// while forwarding is on, and for the transceivers in use.</summary>
    internal static unsafe void HandOverRawData(CSeasTransceiverInterfaceDoc* doc, string text)
    {
        ATL.CStringT raw = default;
        SetCStr(&raw, text);
        SetRawData(doc, &raw);
        Destroy(&raw);
        lock (dataLock)
        {
            if (*(int*)((nint)doc + 92) != 0)
            {
                ATL.CStringT* buffer = (ATL.CStringT*)((nint)doc + 10688 + 8);
                SetCStr(buffer, CStr(buffer) + text);
            }
            QueueTransceiverCommands(doc, text);
        }
    }

    /// <summary>CWSocket's error handler: throws the error nError, or the last error when nError is 0.</summary>
    internal static void ThrowError(int nError) => throw new SocketException(nError != 0 ? nError : (int)GetLastError());

    /// <summary>CWSocket's destructor: closes the socket, then releases the shared count.</summary>
    internal static unsafe void Destroy(CWSocket* e)
    {
        Close(e);
        int* count = (int*)(*(int*)((nint)e + 8));
        if (count != null && --*count == 0)
        {
            free(count);
        }
        *(int*)((nint)e + 8) = 0;
    }
}
