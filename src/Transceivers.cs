// The transceivers (issue 6): the Thrane & Thrane and Iridium ports and their command threads,
// which send each new piece of raw data as command lines and keep the replies; the SMS service
// database that explains an Iridium "+CMS ERROR"; the Iridium FTP program's registry key.
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

internal partial class Module1
{
    /// <summary>Guards the command threads' pending text and the replies kept in the document.</summary>
    internal static readonly object transceiverLock = new object();

    /// <summary>The SMS service database; null: SmsService.db beside the program.</summary>
    internal static string smsServiceDatabase;

    internal const string IridiumFtpKey = @"Software\Iridium\Iridium FTP";

    internal static unsafe void StartIridium(CSeasTransceiverInterfaceDoc* doc) =>
        StartTransceiver(doc, 124, 8232, 88, 10424, &cfc, true);

    internal static unsafe void StartThraneAndThrane(CSeasTransceiverInterfaceDoc* doc) =>
        StartTransceiver(doc, 148, 8228, 84, 10444, &cfh, false);

    internal static unsafe void StopIridium(CSeasTransceiverInterfaceDoc* doc)
    {
        StopCommandThread(doc, 10424);
        if (*(int*)((nint)doc + 10424 + 8) != 0)
        {
            cez((CSendCommandIridiumThread*)((nint)doc + 10424));
        }
        StopTransceiver(doc, 8232, 88);
    }

    internal static unsafe void StopThraneAndThrane(CSeasTransceiverInterfaceDoc* doc)
    {
        StopCommandThread(doc, 10444);
        if (*(int*)((nint)doc + 10444 + 8) != 0)
        {
            cfe((CSendCommandThraneAndThraneThread*)((nint)doc + 10444));
        }
        StopTransceiver(doc, 8228, 84);
    }

    /// <summary>
    /// Opens the port of the column at settings, keeps it at port, then gives the command thread
    /// object at thread a channel {pending text, doc} and starts body on it; sets the flag.
    /// </summary>
    private static unsafe void StartTransceiver(CSeasTransceiverInterfaceDoc* doc, int settings, int port, int flag, int thread, delegate*<void*, uint> body, bool iridium)
    {
        if (*(int*)((nint)doc + flag) != 0)
        {
            return;
        }
        string name = UsablePort((ATL.TextHandle*)((nint)doc + settings), iridium);
        if (name == null)
        {
            return;
        }
        CSerial* serial = (CSerial*)@new(32);
        sbyte* device = Sz(name);
        int error = Open(serial, device);
        free(device);
        if (error != 0)
        {
            free(serial);
            SetMessageText($"{name} can't be opened (error {error}).");
            return;
        }
        *(int*)((nint)doc + port) = (int)serial;
        nint t = (nint)doc + thread;
        int* block = (int*)@new(8);
        block[1] = (int)doc;
        int* count = (int*)@new(4);
        *count = 1;
        *(int*)(t + 8) = (int)block;
        *(int*)(t + 12) = (int)count;
        *(int*)(t + 16) = (int)doc;
        *(int*)t = 0;
        *(int*)(t + 4) = CreateThread(body, (void*)t);
        *(int*)((nint)doc + flag) = 1;
    }

    private static unsafe void StopCommandThread(CSeasTransceiverInterfaceDoc* doc, int thread)
    {
        nint t = (nint)doc + thread;
        if (*(int*)(t + 4) != 0)
        {
            *(int*)t = 1;
            WaitForSingleObject((uint)(*(int*)(t + 4)), uint.MaxValue);
            CloseHandle(*(int*)(t + 4));
            *(int*)(t + 4) = 0;
        }
    }

    private static unsafe void StopTransceiver(CSeasTransceiverInterfaceDoc* doc, int port, int flag)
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
        lock (transceiverLock)
        {
            foreach (int thread in new[] { 10424, 10444 })
            {
                int block = *(int*)((nint)doc + thread + 8);
                if (*(int*)((nint)doc + thread + 4) != 0 && block != 0)
                {
                    SetCStr((ATL.TextHandle*)block, CStr((ATL.TextHandle*)block) + text);
                }
            }
        }
    }

    internal static unsafe void cfi(CSendCommandThraneAndThraneThread* e) => CommandPass(e, 8228, 204, false);

    internal static unsafe uint cfc(CSendCommandIridiumThread* e)
    {
        while (*(int*)e == 0)
        {
            CommandPass(e, 8232, 208, true);
            Sleep(1000);
        }
        return 0;
    }

    /// <summary>
    /// One pass of a command thread: each pending line goes to the port as a command line, and
    /// each reply is kept at the document's reply offset.
    /// </summary>
    private static unsafe void CommandPass(void* e, int port, int reply, bool iridium)
    {
        nint doc = *(int*)((nint)e + 16);
        ATL.TextHandle* pending = (ATL.TextHandle*)(*(int*)((nint)e + 8));
        CSerial* serial = (CSerial*)(*(int*)(doc + port));
        if (pending == null || serial == null)
        {
            return;
        }
        string text;
        lock (transceiverLock)
        {
            // Whole lines go now; a line still coming stays pending for the next pass.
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
                lock (transceiverLock)
                {
                    SetCStr((ATL.TextHandle*)(doc + reply), answer);
                }
            }
        }
    }

    /// <summary>The device's reply: up to a second, ending early once whole lines came and nothing follows.</summary>
    private static unsafe string ReadReply(CSerial* serial)
    {
        string text = "";
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 1000)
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

    /// <summary>
    /// "+CMS ERROR: n" in an Iridium reply becomes "+CMS ERROR: n: text" from the SMS service
    /// database; an unknown code stays as it came, and so does the reply when the database can't
    /// be read, with the reason on the status bar.
    /// </summary>
    internal static unsafe string ExplainCmsError(string answer)
    {
        Match match = Regex.Match(answer, @"\+CMS ERROR:\s*(\d+)");
        if (!match.Success || !int.TryParse(match.Groups[1].Value, out int code))
        {
            return answer;
        }
        var provider = (CIridiumSmsServiceDataProvider*)@new(12);
        try
        {
            ConstructSmsServiceDataProvider(provider);
            if (!HasDatabaseFile(provider))
            {
                string why = brp((d*)provider);
                SetMessageText(why.Length != 0 ? why : $"The SMS service database {brp((d*)((nint)provider + 4))} doesn't exist.");
                return answer;
            }
            DataTable rows = ExecuteQuery((CSQLiteDataProvider*)provider, "SELECT Message FROM CmsCommandErrorMessages WHERE Code = " + code);
            return rows.Rows.Count == 0 ? answer : answer.Replace(match.Value, $"+CMS ERROR: {code}: {rows.Rows[0][0]}");
        }
        catch (Exception ex)
        {
            SetMessageText(ex.Message);
            return answer;
        }
        finally
        {
            DestroyDataProvider((CSQLiteDataProvider*)provider);
            free(provider);
        }
    }

    /// <summary>CSQLiteDataProvider's constructor: last error +0, path +4, connection string +8.</summary>
    internal static unsafe void ConstructSQLiteDataProvider(CSQLiteDataProvider* e)
    {
        GcNew((d*)e, "");
        GcNew((d*)((nint)e + 4), "");
        GcNew((d*)((nint)e + 8), "");
    }

    internal static unsafe void DestroyDataProvider(CSQLiteDataProvider* e)
    {
        for (int i = 0; i < 12; i += 4)
        {
            FreeRoot((d*)((nint)e + i));
        }
    }

    /// <summary>CIridiumSmsServiceDataProvider's constructor: the SMS service database, made from its script when missing.</summary>
    internal static unsafe void ConstructSmsServiceDataProvider(CIridiumSmsServiceDataProvider* e)
    {
        ConstructSQLiteDataProvider((CSQLiteDataProvider*)e);
        string path = smsServiceDatabase ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmsService.db");
        string script = Path.ChangeExtension(path, ".sql");
        if (!File.Exists(path) && File.Exists(script))
        {
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                using (var command = new SQLiteCommand(File.ReadAllText(script), connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
        SetDataSourcePath((CSQLiteDataProvider*)e, path);
    }

    private static unsafe void FreeRoot(d* root)
    {
        if (*(int*)root != 0)
        {
            System.Runtime.InteropServices.GCHandle.FromIntPtr((nint)(*(int*)root)).Free();
            *(int*)root = 0;
        }
    }

    /// <summary>CCurrentUserRegistry's constructor: the key under HKEY_CURRENT_USER at +12, made when missing.</summary>
    internal static unsafe void ConstructCurrentUserRegistry(CCurrentUserRegistry* e, string key)
    {
        GcNew((d*)((nint)e + 12), key);
        Registry.CurrentUser.CreateSubKey(key)?.Close();
    }

    internal static unsafe void ConstructIridiumFtpRegistry(CIridiumFtpRegistry* e) =>
        ConstructCurrentUserRegistry((CCurrentUserRegistry*)e, IridiumFtpKey);

    /// <summary>Asks the Iridium FTP program, through its registry key, to let its port go.</summary>
    private static unsafe void ReleaseIridiumPort()
    {
        var registry = (CIridiumFtpRegistry*)@new(16);
        try
        {
            ConstructIridiumFtpRegistry(registry);
            cvr(registry);
        }
        catch (Exception ex)
        {
            SetMessageText(ex.Message);
        }
        finally
        {
            FreeRoot((d*)((nint)registry + 12));
            free(registry);
        }
    }
}
