// The transceivers: the Thrane & Thrane and Iridium ports and their command threads,
// which send each new piece of raw data as command lines and keep the replies; the SMS service
// database that explains an Iridium "+CMS ERROR"; the Iridium FTP program's registry key.
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

internal partial class Module1
{
    /// <summary>The SMS service database; null: SmsService.db beside the program.</summary>
    internal static string smsServiceDatabase;

    internal const string IridiumFtpKey = @"Software\Iridium\Iridium FTP";

    internal static unsafe void StartIridium(CSeasTransceiverInterfaceDoc* doc) =>
        StartTransceiver(doc, 124, 8232, 88, 10424, &IridiumCommandThread, true);

    internal static unsafe void StartThraneAndThrane(CSeasTransceiverInterfaceDoc* doc) =>
        StartTransceiver(doc, 148, 8228, 84, 10444, &ThraneAndThraneCommandThread, false);

    internal static unsafe void StopIridium(CSeasTransceiverInterfaceDoc* doc)
    {
        StopWorker((void*)((nint)doc + 10424), uint.MaxValue);
        Destroy((CSendCommandIridiumThread*)((nint)doc + 10424));
        CloseTransceiverPort(doc, 8232, 88);
    }

    internal static unsafe void StopThraneAndThrane(CSeasTransceiverInterfaceDoc* doc)
    {
        StopWorker((void*)((nint)doc + 10444), uint.MaxValue);
        Destroy((CSendCommandThraneAndThraneThread*)((nint)doc + 10444));
        CloseTransceiverPort(doc, 8228, 84);
    }

    /// <summary>Opens the port of the column at settings, keeps it at port, gives the command thread
    /// at thread a channel {pending text, doc} and starts body on it; sets the flag.</summary>
    private static unsafe void StartTransceiver(CSeasTransceiverInterfaceDoc* doc, int settings, int port, int flag, int thread, delegate*<void*, uint> body, bool iridium)
    {
        void* serial = OpenPort((ATL.CStringT*)((nint)doc + settings), iridium, 32, (s, name) => Open((CSerial*)s, (sbyte*)name));
        if (serial == null)
        {
            return;
        }
        *(int*)((nint)doc + port) = (int)serial;
        int* t = (int*)((nint)doc + thread), block = (int*)@new(8), count = (int*)@new(4);
        block[1] = (int)doc;
        *count = 1;
        t[0] = 0;
        t[2] = (int)block;
        t[3] = (int)count;
        t[4] = (int)doc;
        t[1] = CreateThread(body, t);
        *(int*)((nint)doc + flag) = 1;
    }

    /// <summary>Closes a transceiver's or the out port, once a command thread has stopped and let go of its channel, and clears the flag.</summary>
    private static unsafe void CloseTransceiverPort(CSeasTransceiverInterfaceDoc* doc, int port, int flag)
    {
        CSerial* serial = (CSerial*)(*(int*)((nint)doc + port));
        if (serial != null)
        {
            ClosePortHandles(serial);
            free(serial);
            *(int*)((nint)doc + port) = 0;
        }
        *(int*)((nint)doc + flag) = 0;
    }

    /// <summary>Appends text to the pending text of each running command thread.</summary>
    internal static unsafe void QueueTransceiverCommands(CSeasTransceiverInterfaceDoc* doc, string text)
    {
        lock (dataLock)
        {
            foreach (int thread in new[] { 10424, 10444 })
            {
                var block = (ATL.CStringT*)(*(int*)((nint)doc + thread + 8));
                if (block != null)
                {
                    SetCStr(block, CStr(block) + text);
                }
            }
        }
    }

    internal static unsafe void ThraneAndThraneCommandPass(CSendCommandThraneAndThraneThread* e) => CommandPass(e, 8228, 204, false);

    internal static unsafe uint IridiumCommandThread(CSendCommandIridiumThread* e)
    {
        while (*(int*)e == 0)
        {
            CommandPass(e, 8232, 208, true);
            Sleep(1000);
        }
        return 0;
    }

    /// <summary>One pass of a command thread: each whole pending line goes to the port as a command
    /// line, and each reply is kept at the document's reply offset.</summary>
    private static unsafe void CommandPass(void* e, int port, int reply, bool iridium)
    {
        nint doc = *(int*)((nint)e + 16);
        ATL.CStringT* pending = (ATL.CStringT*)(*(int*)((nint)e + 8));
        CSerial* serial = (CSerial*)(*(int*)(doc + port));
        string text;
        lock (dataLock)
        {
            text = CStr(pending);
            int end = text.LastIndexOfAny(new[] { '\r', '\n' }) + 1;
            SetCStr(pending, text.Substring(end));
            text = text.Substring(0, end);
        }
        foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (*(int*)e != 0)
            {
                return;
            }
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            uint written;
            fixed (byte* p = bytes)
            {
                Write(serial, p, (uint)bytes.Length, &written);
            }
            string answer = ReadReply(serial);
            if (answer.Length != 0)
            {
                answer = iridium ? ExplainCmsError(answer) : answer;
                lock (dataLock)
                {
                    SetCStr((ATL.CStringT*)(doc + reply), answer);
                }
            }
        }
    }

    /// <summary>The device's reply: up to a second, ending early once whole lines came and nothing follows.</summary>
    private static unsafe string ReadReply(CSerial* serial)
    {
        string text = "";
        for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 1000;)
        {
            bool whole = text.Trim().Length != 0 && text.EndsWith("\n");
            string more = ReadPort(serial, whole ? 100u : (uint)Math.Max(1, 1000 - clock.ElapsedMilliseconds));
            if (more.Length == 0 && whole)
            {
                break;
            }
            text += more;
        }
        return text.Trim();
    }

    /// <summary>"+CMS ERROR: n" becomes "+CMS ERROR: n: text" from the SMS service database (made from
    /// its script when missing); else the reply stays as it came, with any reason on the status bar.</summary>
    internal static unsafe string ExplainCmsError(string answer)
    {
        Match match = Regex.Match(answer, @"\+CMS ERROR:\s*(\d+)");
        if (!match.Success)
        {
            return answer;
        }
        // CIridiumSmsServiceDataProvider: last error +0, path +4, connection string +8.
        var provider = (CIridiumSmsServiceDataProvider*)@new(12);
        for (int i = 0; i < 12; i += 4)
        {
            GcNew((gcroot*)((nint)provider + i), "");
        }
        try
        {
            string path = smsServiceDatabase ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmsService.db");
            string script = Path.ChangeExtension(path, ".sql");
            if (!File.Exists(path) && File.Exists(script))
            {
                using (var connection = new SQLiteConnection("Data Source=" + path))
                {
                    connection.Open();
                    new SQLiteCommand(File.ReadAllText(script), connection).ExecuteNonQuery();
                }
            }
            SetDataSourcePath((CSQLiteDataProvider*)provider, path);
            if (!HasDatabaseFile(provider))
            {
                string why = Target((gcroot*)provider);
                SetMessageText(why.Length != 0 ? why : $"The SMS service database {path} doesn't exist.");
                return answer;
            }
            // The query holds no value; the code is looked up among the rows.
            long.TryParse(match.Groups[1].Value, out long code);
            DataRow row = ExecuteQuery((CSQLiteDataProvider*)provider, "SELECT Code, Message FROM CmsCommandErrorMessages").Select().FirstOrDefault(r => Convert.ToInt64(r[0]) == code);
            return row == null ? answer : answer.Insert(match.Index + match.Length, ": " + row[1]);
        }
        catch (Exception ex)
        {
            SetMessageText(ex.Message);
            return answer;
        }
        finally
        {
            for (int i = 0; i < 12; i += 4)
            {
                FreeRoot((gcroot*)((nint)provider + i));
            }
            free(provider);
        }
    }

    private static unsafe void FreeRoot(gcroot* root) => GCHandle.FromIntPtr((nint)(*(int*)root)).Free();

    /// <summary>Asks the Iridium FTP program, through its registry key (made when missing), to let its port go.</summary>
    private static unsafe void ReleaseIridiumPort()
    {
        var registry = (CIridiumFtpRegistry*)@new(16);
        GcNew((gcroot*)((nint)registry + 12), IridiumFtpKey);
        try
        {
            Registry.CurrentUser.CreateSubKey(IridiumFtpKey).Close();
            RequestClose(registry);
        }
        catch (Exception ex)
        {
            SetMessageText(ex.Message);
        }
        FreeRoot((gcroot*)((nint)registry + 12));
        free(registry);
    }
}
