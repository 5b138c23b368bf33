// Stand-in for MFC and user32 on Windows Forms. Objects keep a vtable at +0: a heap block of
// indices into a table of function pointers (a managed function pointer does not fit 4 bytes).
// Message maps are tables of 20-byte entries {message, notification code, id, signature,
// handler}. Each window is a small-int handle (HWND) that maps to a Windows Forms control and to
// the object that owns it; m_hWnd is at +32 of a CWnd.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

internal partial class Module1
{
    internal const int VtMessageMap = 0, VtDataExchange = 1, VtInitDialog = 2, VtPreCreateWindow = 3,
        VtUpdate = 4, VtNewDocument = 5, VtCloseDocument = 6, VtInitInstance = 7, VtIdle = 8, VtDeleteContents = 9, VtSlots = 10;

    internal const int SigVoid = 0, SigCreate = 1, SigShow = 2, SigTimer = 3, SigMessage = 4;

    internal const uint WM_CREATE = 0x01, WM_DESTROY = 0x02, WM_SETTEXT = 0x0C, WM_SHOWWINDOW = 0x18,
        WM_COMMAND = 0x111, WM_TIMER = 0x113, BN_CLICKED = 0, CBN_SELCHANGE = 1, ID_APP_ABOUT = 0xE140, ID_APP_EXIT = 0xE141;

    private static readonly List<nint> functions = new List<nint> { 0 };

    /// <summary>A window: its control, the object that owns it, its id, and its dialog's items.</summary>
    internal sealed class Wnd
    {
        internal Control Control;
        internal int Obj, Id, Style, Group;
        internal readonly Dictionary<int, int> Items = new Dictionary<int, int>();
        internal readonly Dictionary<uint, Timer> Timers = new Dictionary<uint, Timer>();
        internal readonly List<int> Children = new List<int>();
    }

    internal static unsafe CWnd* theMainFrame;
    internal static unsafe CWinApp* theApp;
    private static Form mainForm;
    private static ToolStripStatusLabel statusLabel;
    private static bool closing;

    /// <summary>Shows a message box; the DDX failures go through it.</summary>
    internal static Func<string, int> showMessage = text => (int)MessageBox.Show(text, Application.ProductName);

    internal static unsafe int Fn(void* function)
    {
        lock (functions)
        {
            functions.Add((nint)function);
            return functions.Count - 1;
        }
    }

    internal static unsafe int MakeVtable(params (int slot, nint function)[] slots)
    {
        int* table = (int*)@new(VtSlots * 4);
        foreach (var (slot, function) in slots)
        {
            table[slot] = Fn((void*)function);
        }
        return (int)table;
    }

    private static nint FnAt(int index)
    {
        lock (functions)
        {
            return functions[index];
        }
    }

    /// <summary>The function in the object's vtable slot, 0 when it has none.</summary>
    internal static unsafe nint Virtual(void* obj, int slot) => obj == null || *(int*)obj == 0 ? 0 : FnAt(((int*)(nint)(*(int*)obj))[slot]);

    internal static unsafe AFX_MSGMAP* MessageMap(params (uint message, uint code, int id, int sig, nint handler)[] entries)
    {
        int* table = (int*)@new((uint)(entries.Length + 1) * 20);
        for (int i = 0; i < entries.Length; i++)
        {
            int* entry = table + i * 5;
            entry[0] = (int)entries[i].message;
            entry[1] = (int)entries[i].code;
            entry[2] = entries[i].id;
            entry[3] = entries[i].sig;
            entry[4] = Fn((void*)entries[i].handler);
        }
        // Only the entry table at +4 is set and +0 stays zero, so Dispatch reads just this map and
        // never goes on to a base class's map as MFC does.
        int* map = (int*)@new(8);
        map[1] = (int)table;
        return (AFX_MSGMAP*)map;
    }

    /// <summary>A runtime class holds only what CreateObject reads: its factory at +12.</summary>
    internal static unsafe CRuntimeClass* RuntimeClass(nint create)
    {
        int* rc = (int*)@new(24);
        rc[3] = create == 0 ? 0 : Fn((void*)create);
        return (CRuntimeClass*)rc;
    }

    private static readonly Dictionary<string, int> baseClasses = new Dictionary<string, int>();

    private static unsafe CRuntimeClass* BaseClass(string name)
    {
        lock (baseClasses)
        {
            if (!baseClasses.TryGetValue(name, out int rc))
            {
                baseClasses[name] = rc = (int)RuntimeClass(0);
            }
            return (CRuntimeClass*)(nint)rc;
        }
    }

    internal static unsafe CRuntimeClass* FrameWndClass() => BaseClass("CFrameWnd");

    internal static unsafe CRuntimeClass* ViewClass() => BaseClass("CView");

    internal static unsafe CRuntimeClass* DocumentClass() => BaseClass("CDocument");

    internal static unsafe CRuntimeClass* DialogClass() => BaseClass("CDialog");

    internal static unsafe CRuntimeClass* ExceptionClass() => BaseClass("CException");

    internal static unsafe CRuntimeClass* StatusBarClass() => BaseClass("CStatusBar");

    internal static unsafe CRuntimeClass* GetSerialClassInfo() => BaseClass("CObject");

    /// <summary>CRuntimeClass::CreateObject.</summary>
    internal static unsafe void* CreateObject(CRuntimeClass* rc) => ((delegate*<CObject*>)FnAt(((int*)rc)[3]))();

    internal static Wnd Window(int hWnd) => HandleObject<Wnd>(hWnd);

    internal static unsafe Wnd Window(CWnd* obj) => obj == null ? null : Window(*(int*)((nint)obj + 32));

    /// <summary>Binds a control to an object (0 for a plain control) and gives it a handle.</summary>
    internal static unsafe int Attach(void* obj, Control control, int id, Wnd parent)
    {
        var wnd = new Wnd { Control = control, Obj = (int)obj, Id = id };
        int hWnd = NewHandle(wnd);
        control.Tag = hWnd;
        if (obj != null)
        {
            *(int*)((nint)obj + 32) = hWnd;
        }
        if (parent != null)
        {
            parent.Items[id] = hWnd;
            parent.Children.Add(hWnd);
        }
        return hWnd;
    }

    /// <summary>Sends a message through the object's message map; false when no entry takes it.</summary>
    internal static unsafe bool Dispatch(int obj, uint message, uint wParam, int lParam, out int result)
    {
        result = 0;
        nint getMap = Virtual((void*)(nint)obj, VtMessageMap);
        if (getMap == 0)
        {
            return false;
        }
        var map = (int*)((delegate*<void*, AFX_MSGMAP*>)getMap)((void*)(nint)obj);
        for (int* e = (int*)(nint)map[1]; e[0] != 0; e += 5)
        {
            bool match = message == WM_COMMAND
                ? e[0] == WM_COMMAND && e[1] == (int)(wParam >> 16) && e[2] == (int)(wParam & 0xFFFF)
                : e[0] == (int)message;
            if (!match)
            {
                continue;
            }
            nint f = FnAt(e[4]);
            void* o = (void*)(nint)obj;
            switch (e[3])
            {
                case SigCreate: result = ((delegate*<void*, tagCREATESTRUCTA*, int>)f)(o, (tagCREATESTRUCTA*)(nint)lParam); break;
                case SigShow: ((delegate*<void*, int, uint, void>)f)(o, (int)wParam, (uint)lParam); break;
                case SigTimer: ((delegate*<void*, uint, void>)f)(o, wParam); break;
                case SigMessage: result = ((delegate*<void*, uint, int, int>)f)(o, wParam, lParam); break;
                default: ((delegate*<void*, void>)f)(o); break;
            }
            return true;
        }
        return false;
    }

    /// <summary>The window procedure: the owner's map, then for commands the frame's routing.</summary>
    internal static unsafe int WindowProc(int hWnd, uint message, uint wParam, int lParam)
    {
        Wnd wnd = Window(hWnd);
        int result = 0;
        if (wnd == null || (wnd.Obj != 0 && Dispatch(wnd.Obj, message, wParam, lParam, out result)))
        {
            return result;
        }
        if (message == WM_SETTEXT || message == 1126)
        {
            wnd.Control.Text = Str((sbyte*)(nint)lParam);
        }
        else if (message == WM_COMMAND && wnd.Obj == (int)theMainFrame)
        {
            // Commands go on from the frame to the view, the document and the application.
            int view = *(int*)((nint)theMainFrame + 88);
            // MFC's frame offers a command first to the active view, which passes it to its
            // document, and only then handles it itself and passes it to the application; here the
            // frame's own map has already had it. An ID_APP_EXIT that no map takes closes the main
            // form.
            if (!Dispatch(view, message, wParam, lParam, out _) && !Dispatch((int)theDocument, message, wParam, lParam, out _)
                && !Dispatch((int)theApp, message, wParam, lParam, out _) && wParam == ID_APP_EXIT)
            {
                mainForm.Close();
            }
        }
        return 0;
    }

    internal static int PostMessageA(int hWnd, uint message, uint wParam, int lParam)
    {
        Control control = Window(hWnd)?.Control;
        if (control == null || control.IsDisposed || !control.IsHandleCreated)
        {
            return 0;
        }
        control.BeginInvoke(new Action(() => WindowProc(hWnd, message, wParam, lParam)));
        return 1;
    }

    internal static unsafe int PostMessageA(HWND__* hWnd, uint message, uint wParam, int lParam) => PostMessageA((int)hWnd, message, wParam, lParam);

    internal static unsafe int SendMessageA(HWND__* hWnd, uint message, uint wParam, int lParam)
    {
        Control control = Window((int)hWnd)?.Control;
        return control == null ? 0 : (int)control.Invoke(new Func<int>(() => WindowProc((int)hWnd, message, wParam, lParam)));
    }

    internal static unsafe string GetWindowText(CWnd* wnd) => Window(wnd)?.Control.Text ?? "";

    internal static unsafe void SetWindowText(CWnd* wnd, string text) => Window(wnd).Control.Text = text;

    internal static unsafe int AddString(CWnd* combo, string text) => ((ComboBox)Window(combo).Control).Items.Add(text);

    internal static unsafe void SetCurSel(CWnd* combo, int index) => ((ComboBox)Window(combo).Control).SelectedIndex = index;

    /// <summary>CWnd::EnableWindow: nonzero when the window was disabled before.</summary>
    internal static unsafe int EnableWindow(CWnd* wnd, int enable)
    {
        Control control = Window(wnd).Control;
        int wasDisabled = control.Enabled ? 0 : 1;
        control.Enabled = enable != 0;
        return wasDisabled;
    }

    /// <summary>CWnd::OnDestroy, the default handling: nothing to do.</summary>
    internal static unsafe void OnDestroy(CWnd* wnd)
    {
    }

    /// <summary>CWnd::Default for the current message: the default window procedure's 0.</summary>
    internal static unsafe int Default(CWnd* wnd) => 0;

    /// <summary>CWnd::ModifyStyle(remove, add, flags).</summary>
    internal static unsafe int ModifyStyle(CWnd* wnd, uint remove, uint add, uint flags)
    {
        Wnd w = Window(wnd);
        int old = w.Style;
        // The flags argument is ignored, and the style is only stored in Wnd.Style, so the control
        // does not change as a Windows window would.
        return old != (w.Style = (int)((uint)old & ~remove | add)) ? 1 : 0;
    }

    /// <summary>The object of the dialog item id, or of a descendant window with that id.</summary>
    internal static unsafe CWnd* GetDescendantWindow(int hWnd, int nID, int bOnlyPerm)
    {
        Wnd wnd = Window(hWnd);
        if (wnd == null)
        {
            return null;
        }
        if (wnd.Items.TryGetValue(nID, out int item))
        {
            return (CWnd*)(nint)Window(item).Obj;
        }
        foreach (int child in wnd.Children)
        {
            CWnd* found = GetDescendantWindow(child, nID, bOnlyPerm);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// This finds descendants at any depth, where the Windows GetDlgItem looks only at direct
    /// children.
    /// </summary>
    internal static unsafe CWnd* GetDlgItem(CWnd* wnd, int nID) => GetDescendantWindow(*(int*)((nint)wnd + 32), nID, 0);

    internal static unsafe Control Item(CWnd* dialog, int nID) => Window(GetDlgItem(dialog, nID)).Control;

    internal static unsafe uint SetTimer(CWnd* wnd, uint id, uint milliseconds)
    {
        int hWnd = *(int*)((nint)wnd + 32);
        // Ticks arrive on the UI thread. An id already in use gets a second timer while the first
        // keeps ticking, where SetTimer would replace it.
        var timer = new Timer { Interval = (int)milliseconds };
        timer.Tick += (s, a) => WindowProc(hWnd, WM_TIMER, id, 0);
        Window(hWnd).Timers[id] = timer;
        timer.Start();
        return id;
    }

    internal static int KillTimer(int hWnd, uint id)
    {
        Wnd wnd = Window(hWnd);
        if (wnd == null || !wnd.Timers.TryGetValue(id, out Timer timer))
        {
            return 0;
        }
        wnd.Timers.Remove(id);
        timer.Dispose();
        return 1;
    }

    internal static int GetSystemMetrics(int index) => index == 16 ? Screen.PrimaryScreen.WorkingArea.Width : index == 17 ? Screen.PrimaryScreen.WorkingArea.Height : 0;

    /// <summary>Thrown by a DDX routine that refused a value; UpdateData then returns FALSE.</summary>
    internal sealed class CUserException : Exception
    {
    }

    /// <summary>CWnd::UpdateData: runs DoDataExchange in the given direction.</summary>
    internal static unsafe int UpdateData(CWnd* wnd, int bSaveAndValidate)
    {
        int* dx = stackalloc int[2];
        dx[0] = bSaveAndValidate;
        dx[1] = (int)wnd;
        try
        {
            ((delegate*<void*, CDataExchange*, void>)Virtual(wnd, VtDataExchange))(wnd, (CDataExchange*)dx);
            return 1;
        }
        catch (CUserException)
        {
            return 0;
        }
    }

    private static unsafe Control DdxItem(CDataExchange* pDX, int nIDC, out bool save)
    {
        save = *(int*)pDX != 0;
        return Item((CWnd*)(nint)(*(int*)((nint)pDX + 4)), nIDC);
    }

    /// <summary>
    /// Only the handle is copied, so the window's messages still go to the item's placeholder
    /// object, unlike MFC's DDX_Control, which subclasses the window to the given object.
    /// </summary>
    internal static unsafe void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* control)
    {
        *(int*)((nint)control + 32) = (int)DdxItem(pDX, nIDC, out _).Tag;
    }

    internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, ATL.CStringT* value)
    {
        Control control = DdxItem(pDX, nIDC, out bool save);
        if (save)
        {
            SetCStr(value, control.Text);
        }
        else
        {
            control.Text = CStr(value);
        }
    }

    internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, int* value)
    {
        Control control = DdxItem(pDX, nIDC, out bool save);
        if (!save)
        {
            control.Text = (*value).ToString();
        }
        else if (int.TryParse(control.Text.Trim(), out int number))
        {
            *value = number;
        }
        else
        {
            showMessage("Please enter an integer.");
            control.Focus();
            throw new CUserException();
        }
    }

    internal static unsafe void DDX_Check(CDataExchange* pDX, int nIDC, int* value)
    {
        var box = (CheckBox)DdxItem(pDX, nIDC, out bool save);
        if (save)
        {
            *value = (int)box.CheckState;
        }
        else
        {
            box.CheckState = (CheckState)(*value);
        }
    }

    /// <summary>The index of the checked button in the group that starts at nIDC, -1 for none.</summary>
    internal static unsafe void DDX_Radio(CDataExchange* pDX, int nIDC, int* value)
    {
        Control first = DdxItem(pDX, nIDC, out bool save);
        // The buttons are ordered by id, where MFC's DDX_Radio walks the group in tab order from
        // nIDC to the next WS_GROUP.
        RadioButton[] group = first.Parent.Controls.OfType<RadioButton>().Where(r => Window((int)r.Tag).Group == nIDC)
            .OrderBy(r => Window((int)r.Tag).Id).ToArray();
        if (save)
        {
            *value = Array.FindIndex(group, r => r.Checked);
        }
        else
        {
            for (int i = 0; i < group.Length; i++)
            {
                group[i].Checked = i == *value;
            }
        }
    }

    private static string resourceScript;

    /// <summary>The lines of one resource of the script (src/SeasTransceiverInterface.rc) beside the program.</summary>
    private static string[] Resource(int id, string kind)
    {
        resourceScript = resourceScript ?? File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SeasTransceiverInterface.rc"));
        Match m = Regex.Match(resourceScript, "^" + id + @"\s+" + kind + @"\b(.*?)^END", RegexOptions.Multiline | RegexOptions.Singleline);
        return m.Value.Split('\n').Select(l => l.Trim()).ToArray();
    }

    /// <summary>Makes a dialog's controls from its template on the panel, bound to the dialog object.</summary>
    private static unsafe void CreateDialogControls(CWnd* dialog, int templateId, Control panel, Wnd parent)
    {
        var controlLine = new Regex("^CONTROL\\s+\"(.*?)\",\\s*(-?\\d+),\\s*\"(\\w+)\",\\s*([^,]*),\\s*(\\d+),\\s*(\\d+),\\s*(\\d+),\\s*(\\d+)");
        int group = 0;
        foreach (string line in Resource(templateId, "DIALOGEX"))
        {
            Match m = controlLine.Match(line);
            if (!m.Success)
            {
                continue;
            }
            string text = m.Groups[1].Value, kind = m.Groups[3].Value, style = m.Groups[4].Value;
            int id = int.Parse(m.Groups[2].Value);
            int[] r = Enumerable.Range(5, 4).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
            Control control;
            if (kind == "ComboBox")
            {
                var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                combo.SelectionChangeCommitted += (s, a) => Notify(combo, CBN_SELCHANGE);
                control = combo;
                r[3] = 12;
            }
            else if (kind == "Edit")
            {
                control = new TextBox { Multiline = style.Contains("ES_MULTILINE"), ReadOnly = style.Contains("ES_READONLY"), ScrollBars = style.Contains("WS_VSCROLL") ? ScrollBars.Vertical : ScrollBars.None };
            }
            else if (kind == "Static")
            {
                control = new Label { AutoSize = true };
            }
            else if (style.Contains("BS_GROUPBOX"))
            {
                control = new GroupBox();
            }
            else if (style.Contains("BS_AUTOCHECKBOX"))
            {
                control = new CheckBox();
            }
            else if (style.Contains("BS_AUTORADIOBUTTON"))
            {
                group = style.Contains("WS_GROUP") ? id : group;
                control = new RadioButton { AutoCheck = false };
            }
            else
            {
                control = new Button();
            }
            control.Text = text;
            control.Enabled = !style.Contains("WS_DISABLED");
            // Dialog units become pixels by fixed factors, 3/2 across and 13/8 down, where Windows
            // scales by the dialog font's average character size; an x of 10 gives 15 pixels, and
            // a y of 8 gives 13.
            control.Bounds = new System.Drawing.Rectangle(r[0] * 3 / 2, r[1] * 13 / 8, r[2] * 3 / 2, r[3] * 13 / 8);
            panel.Controls.Add(control);
            if (!(control is GroupBox) && !(control is ComboBox) && !(control is TextBox))
            {
                control.Click += (s, a) => Notify(control, BN_CLICKED);
            }
            // Every item has an object of its own, so that GetDlgItem can hand out a CWnd*.
            Attach(@new(84), control, id, parent);
            Window((int)control.Tag).Group = control is RadioButton ? group : 0;
        }
        // Group boxes go behind the controls they frame.
        foreach (GroupBox box in panel.Controls.OfType<GroupBox>().ToArray())
        {
            panel.Controls.SetChildIndex(box, panel.Controls.Count - 1);
        }
    }

    /// <summary>A control tells its dialog of a click or a selection change (WM_COMMAND).</summary>
    private static unsafe void Notify(Control control, uint code)
    {
        Wnd item = Window((int)control.Tag);
        if (control is RadioButton radio)
        {
            foreach (RadioButton other in control.Parent.Controls.OfType<RadioButton>().Where(o => Window((int)o.Tag).Group == item.Group))
            {
                other.Checked = other == radio;
            }
        }
        // IDOK (1) and IDCANCEL (2) end the dialog here without passing through its message map,
        // so no handler of the dialog for these ids runs, as it could in MFC.
        if (item.Id == 1 || item.Id == 2)
        {
            Form form = control.FindForm();
            int dialog = (int)control.Parent.Tag;
            if (item.Id == 2 || UpdateData((CWnd*)(nint)Window(dialog).Obj, 1) != 0)
            {
                form.DialogResult = (DialogResult)item.Id;
            }
            return;
        }
        WindowProc((int)control.Parent.Tag, WM_COMMAND, code << 16 | (uint)item.Id, (int)control.Tag);
    }

    /// <summary>A modeless dialog on its parent control (a tab page): CDialog::Create.</summary>
    internal static unsafe int CreateDialogPage(CWnd* dialog, int templateId, Control parent)
    {
        var panel = new Panel { Dock = DockStyle.Fill };
        Attach(dialog, panel, 0, Window((int)parent.Tag));
        CreateDialogControls(dialog, templateId, panel, Window(dialog));
        parent.Controls.Add(panel);
        return ((delegate*<void*, int>)Virtual(dialog, VtInitDialog))(dialog);
    }

    /// <summary>CDialog::DoModal: IDOK (1) or IDCANCEL (2).</summary>
    internal static unsafe int DoModal(CWnd* dialog, int templateId)
    {
        string[] lines = Resource(templateId, "DIALOGEX");
        int[] size = Regex.Matches(lines[0], @"\d+").Cast<Match>().Skip(1).Select(m => int.Parse(m.Value)).ToArray();
        using (var form = new Form { Text = Regex.Match(string.Join("\n", lines), "CAPTION \"(.*?)\"").Groups[1].Value, FormBorderStyle = FormBorderStyle.FixedDialog,
            ClientSize = new System.Drawing.Size(size[2] * 3 / 2, size[3] * 13 / 8), StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false })
        {
            var panel = new Panel { Dock = DockStyle.Fill };
            Attach(dialog, panel, 0, null);
            form.Controls.Add(panel);
            CreateDialogControls(dialog, templateId, panel, Window(dialog));
            ((delegate*<void*, int>)Virtual(dialog, VtInitDialog))(dialog);
            return (int)form.ShowDialog(mainForm);
        }
    }

    internal static unsafe void CreateStatusBar(CWnd* bar)
    {
        var strip = new StatusStrip();
        statusLabel = new ToolStripStatusLabel("Ready") { Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
        strip.Items.Add(statusLabel);
        mainForm.Controls.Add(strip);
        Attach(bar, strip, 0xE801, Window(theMainFrame));
    }

    /// <summary>CFrameWnd::SetMessageText on the status bar, from any thread.</summary>
    internal static void SetMessageText(string text)
    {
        messageText = text;
        if (statusLabel != null && !mainForm.IsDisposed)
        {
            mainForm.BeginInvoke(new Action(() => statusLabel.Text = text));
        }
    }

    internal static string messageText;

    /// <summary>A tab control in the parent window, sent WM_CREATE, WM_SHOWWINDOW and WM_DESTROY.</summary>
    internal static unsafe TabControl CreateTabCtrl(CWnd* tab, CWnd* parent, int id)
    {
        var control = new TabControl { Dock = DockStyle.Fill };
        int hWnd = Attach(tab, control, id, Window(parent));
        var cs = (tagCREATESTRUCTA*)@new(48);
        WindowProc(hWnd, WM_CREATE, 0, (int)cs);
        free(cs);
        control.VisibleChanged += (s, a) => WindowProc(hWnd, WM_SHOWWINDOW, control.Visible ? 1u : 0u, 0);
        Window(parent).Control.Controls.Add(control);
        return control;
    }

    /// <summary>
    /// PreCreateWindow leaves cs untouched where MFC's fills in the window class;
    /// DoPreparePrinting's 0 means printing never starts; and OnIdle does none of CWinApp's idle
    /// work.
    /// </summary>
    internal static unsafe int PreCreateWindow(CFrameWnd* frame, tagCREATESTRUCTA* cs) => 1;

    internal static unsafe int PreCreateWindow(CView* view, tagCREATESTRUCTA* cs) => 1;

    internal static unsafe int DoPreparePrinting(CView* view, CPrintInfo* info) => 0;

    internal static unsafe int OnIdle(CWinApp* app, int lCount) => 0;

    internal static unsafe int OnNewDocument(CDocument* doc)
    {
        ((delegate*<void*, void>)Virtual(doc, VtDeleteContents))(doc);
        SetModifiedFlag(doc, 0);
        return 1;
    }

    internal static unsafe void DeleteContents(CDocument* doc)
    {
    }

    /// <summary>CDocument::OnCloseDocument: destroys the frame's windows, then the contents.</summary>
    internal static unsafe void OnCloseDocument(CDocument* doc)
    {
        // Unlike MFC's OnCloseDocument, which also deletes an auto-delete document, this version
        // never frees the document.
        bool viewed = mainForm != null && !mainForm.IsDisposed && *(int*)(*(int*)((nint)theMainFrame + 88) + 84) == (int)doc;
        if (viewed)
        {
            DestroyWindow(*(int*)((nint)theMainFrame + 32));
        }
        ((delegate*<void*, void>)Virtual(doc, VtDeleteContents))(doc);
        if (viewed)
        {
            mainForm.Close();
        }
    }

    /// <summary>WM_DESTROY to the window, then to its children; their timers stop.</summary>
    private static void DestroyWindow(int hWnd)
    {
        Wnd wnd = Window(hWnd);
        // As in Windows, the parent gets WM_DESTROY before its children, but the controls and
        // their handles stay; only the timers are stopped.
        WindowProc(hWnd, WM_DESTROY, 0, 0);
        foreach (int child in wnd.Children)
        {
            DestroyWindow(child);
        }
        foreach (Timer timer in wnd.Timers.Values)
        {
            timer.Dispose();
        }
        wnd.Timers.Clear();
    }

    private static int docClass, frameClass, viewClass, menuId;

    internal static unsafe void AddDocTemplate(int menu, CRuntimeClass* doc, CRuntimeClass* frame, CRuntimeClass* view)
    {
        // Each call replaces the single template kept, where CWinApp keeps a list of them.
        menuId = menu;
        docClass = (int)doc;
        frameClass = (int)frame;
        viewClass = (int)view;
    }

    /// <summary>CWinApp::OnFileNew: the document, then its frame with menu and view.</summary>
    internal static unsafe int OnFileNew()
    {
        void* doc = CreateObject((CRuntimeClass*)(nint)docClass);
        if (doc == null || ((delegate*<void*, int>)Virtual(doc, VtNewDocument))(doc) == 0)
        {
            return 0;
        }
        void* frame = CreateObject((CRuntimeClass*)(nint)frameClass);
        var cs = (int*)@new(48);
        cs[4] = cs[5] = cs[6] = cs[7] = int.MinValue;
        if (((delegate*<void*, tagCREATESTRUCTA*, int>)Virtual(frame, VtPreCreateWindow))(frame, (tagCREATESTRUCTA*)cs) == 0)
        {
            return 0;
        }
        int style = cs[8];
        mainForm = new Form
        {
            Text = "Untitled - " + Application.ProductName,
            StartPosition = FormStartPosition.Manual,
            Bounds = new System.Drawing.Rectangle(cs[7], cs[6], cs[5], cs[4]),
            FormBorderStyle = (style & 0x40000) != 0 ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle,
            MaximizeBox = (style & 0x10000) != 0,
            MinimizeBox = (style & 0x20000) != 0,
        };
        free(cs);
        theMainFrame = (CWnd*)frame;
        int hFrame = Attach(frame, mainForm, 0, null);
        mainForm.FormClosing += (s, a) =>
        {
            // The document closes without the SaveModified check that MFC's frame makes before
            // closing.
            if (!closing)
            {
                closing = true;
                ((delegate*<void*, void>)Virtual(theDocument, VtCloseDocument))(theDocument);
            }
        };
        mainForm.MainMenuStrip = CreateMenu(hFrame);

        // CFrameWnd::OnCreateClient: the view fills the client area.
        void* view = CreateObject((CRuntimeClass*)(nint)viewClass);
        *(int*)((nint)view + 84) = (int)doc;
        *(int*)((nint)frame + 88) = (int)view;
        var viewCs = (tagCREATESTRUCTA*)@new(48);
        ((delegate*<void*, tagCREATESTRUCTA*, int>)Virtual(view, VtPreCreateWindow))(view, viewCs);
        var panel = new Panel { Dock = DockStyle.Fill };
        int hView = Attach(view, panel, 0xE900, Window(hFrame));
        mainForm.Controls.Add(panel);
        // The frame's WM_CREATE gets the view's create structure, not one that describes the frame
        // as in Windows.
        WindowProc(hView, WM_CREATE, 0, (int)viewCs);
        WindowProc(hFrame, WM_CREATE, 0, (int)viewCs);
        free(viewCs);
        mainForm.Controls.Add(mainForm.MainMenuStrip);
        // After this, OnUpdate is called directly, so a view's OnInitialUpdate, which MFC calls at
        // this point, never runs.
        panel.BringToFront();
        ((delegate*<void*, CView*, int, CObject*, void>)Virtual(view, VtUpdate))(view, null, 0, null);
        return 1;
    }

    private static MenuStrip CreateMenu(int hFrame)
    {
        var strip = new MenuStrip();
        ToolStripMenuItem popup = null;
        foreach (string line in Resource(menuId, "MENU"))
        {
            // Separators do not match and are dropped, and a nested POPUP becomes a top-level menu
            // rather than a submenu.
            Match m = Regex.Match(line, "^(POPUP|MENUITEM)\\s+\"(.*?)\"(?:,\\s*(\\d+))?");
            if (m.Groups[1].Value == "POPUP")
            {
                strip.Items.Add(popup = new ToolStripMenuItem(m.Groups[2].Value));
            }
            else if (m.Success)
            {
                uint id = uint.Parse(m.Groups[3].Value);
                popup.DropDownItems.Add(new ToolStripMenuItem(m.Groups[2].Value, null, (s, a) => WindowProc(hFrame, WM_COMMAND, id, 0)));
            }
        }
        return strip;
    }

    internal static unsafe void ShowWindow(CWnd* wnd, int show) => Window(wnd).Control.Visible = show != 0;

    /// <summary>AfxWinMain: InitInstance, then the message loop with OnIdle until the frame closes.</summary>
    internal static unsafe int AfxWinMain(CWinApp* app)
    {
        theApp = app;
        closing = false;
        // Unlike MFC's AfxWinMain, ExitInstance is never called and the result is always 0; OnIdle
        // gets a count of 0 each time the application goes idle, rather than a rising count until
        // it returns 0.
        if (((delegate*<void*, int>)Virtual(app, VtInitInstance))(app) == 0)
        {
            return 0;
        }
        EventHandler idle = (s, a) => ((delegate*<void*, int, int>)Virtual(app, VtIdle))(app, 0);
        Application.Idle += idle;
        Application.Run(mainForm);
        Application.Idle -= idle;
        return 0;
    }
}
