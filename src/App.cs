// The application, its frame, document, view, tab control, status bar and About box: their
// constructors, vtables and message maps, and the start.
using System.Reflection;

internal partial class Module1
{
    internal const uint WM_SERIAL = 0x8001;
    internal const int IDR_MAINFRAME = 128, IDD_ABOUTBOX = 100, IDD_RECEIVER = 130, IDD_TRANSMITTER = 131;

    internal static unsafe CSeasTransceiverInterfaceDoc* theDocument;

    [System.STAThread]
    internal static unsafe int Main() => AfxWinMain((CWinApp*)CSeasTransceiverInterfaceApp((CSeasTransceiverInterfaceApp*)@new(256)));

    private static int appVtable, frameVtable, docVtable, viewVtable, statusBarVtable, tabVtable, aboutVtable;
    private static int appMap, frameMap, viewMap, statusBarMap, tabMap, docClassInfo, frameClassInfo, viewClassInfo;

    internal static unsafe CSeasTransceiverInterfaceApp* CSeasTransceiverInterfaceApp(CSeasTransceiverInterfaceApp* e)
    {
        // The vtable is built on the first construction and shared by every later instance.
        if (appVtable == 0)
        {
            appVtable = MakeVtable((VtInitInstance, (nint)(delegate*<CSeasTransceiverInterfaceApp*, int>)&InitInstance),
                (VtIdle, (nint)(delegate*<CSeasTransceiverInterfaceApp*, int, int>)&OnIdle),
                (VtMessageMap, (nint)(delegate*<void*, AFX_MSGMAP*>)&GetAppMessageMap));
        }
        *(int*)e = appVtable;
        return e;
    }

    internal static unsafe AFX_MSGMAP* GetAppMessageMap(void* e)
    {
        if (appMap == 0)
        {
            // Notification code 0 matches menu commands, whose wParam carries only the id with 0
            // in the high word.
            appMap = (int)MessageMap((WM_COMMAND, 0, (int)ID_APP_ABOUT, SigVoid, (nint)(delegate*<CSeasTransceiverInterfaceApp*, void>)&OnAppAbout));
        }
        return (AFX_MSGMAP*)(nint)appMap;
    }

    /// <summary>CAmverSeasApp::InitInstance: the document template, a new document with its frame and view, shown.</summary>
    internal static unsafe int InitInstance(CAmverSeasApp* e)
    {
        if (docClassInfo == 0)
        {
            docClassInfo = (int)RuntimeClass((nint)(delegate*<CObject*>)&CreateDocument);
            frameClassInfo = (int)RuntimeClass((nint)(delegate*<CObject*>)&CreateMainFrame);
            viewClassInfo = (int)RuntimeClass((nint)(delegate*<CObject*>)&CreateView);
        }
        AddDocTemplate(IDR_MAINFRAME, (CRuntimeClass*)(nint)docClassInfo, (CRuntimeClass*)(nint)frameClassInfo, (CRuntimeClass*)(nint)viewClassInfo);
        // With no document the message loop is never entered, because a 0 here makes AfxWinMain
        // return at once.
        if (OnFileNew() == 0)
        {
            return 0;
        }
        // theMainFrame is set inside OnFileNew, so it can only be shown after that call.
        ShowWindow(theMainFrame, 1);
        return 1;
    }

    internal static unsafe void OnAppAbout(CSeasTransceiverInterfaceApp* e)
    {
        // 380 bytes hold the dialog up to its third string, which takes 4 bytes at +376.
        var about = (CAboutDlg*)@new(380);
        CAboutDlg(about);
        DoModal((CWnd*)about, IDD_ABOUTBOX);
        // Frees the strings at +200, +288 and +376 before the block itself, since free runs no
        // destructors.
        for (int text = 200; text <= 376; text += 88)
        {
            Destroy((ATL.CStringT*)((nint)about + text));
        }
        free(about);
    }

    internal static unsafe CAboutDlg* CAboutDlg(CAboutDlg* e)
    {
        if (aboutVtable == 0)
        {
            aboutVtable = MakeVtable((VtDataExchange, (nint)(delegate*<CAboutDlg*, CDataExchange*, void>)&DoDataExchange),
                (VtInitDialog, (nint)(delegate*<CAboutDlg*, int>)&AboutInitDialog));
        }
        *(int*)e = aboutVtable;
        return e;
    }

    /// <summary>The About box's three texts come from the program's version information.</summary>
    internal static unsafe int AboutInitDialog(CAboutDlg* e)
    {
        Assembly program = typeof(Module1).Assembly;
        SetCStr((ATL.CStringT*)((nint)e + 200), program.GetCustomAttribute<AssemblyProductAttribute>().Product);
        SetCStr((ATL.CStringT*)((nint)e + 288), "Version " + program.GetName().Version);
        SetCStr((ATL.CStringT*)((nint)e + 376), program.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright);
        // Direction 0 copies the three strings into the controls, so it must follow the three
        // SetCStr calls.
        UpdateData((CWnd*)e, 0);
        return 1;
    }

    internal static unsafe CObject* CreateMainFrame()
    {
        var e = (CMainFrame*)@new(256);
        if (frameVtable == 0)
        {
            frameVtable = MakeVtable((VtMessageMap, (nint)(delegate*<CMainFrame*, AFX_MSGMAP*>)&GetMessageMap),
                (VtPreCreateWindow, (nint)(delegate*<CMainFrame*, tagCREATESTRUCTA*, int>)&PreCreateWindow));
        }
        *(int*)e = frameVtable;
        return (CObject*)e;
    }

    internal static unsafe AFX_MSGMAP* MainFrameMessageMap()
    {
        if (frameMap == 0)
        {
            frameMap = (int)MessageMap((WM_CREATE, 0, 0, SigCreate, (nint)(delegate*<CMainFrame*, tagCREATESTRUCTA*, int>)&OnCreateFrame),
                (WM_SERIAL, 0, 0, SigMessage, (nint)(delegate*<CMainFrame*, uint, int, int>)&OnSerialMessage));
        }
        return (AFX_MSGMAP*)(nint)frameMap;
    }

    /// <summary>CMainFrame::OnCreate: the status bar.</summary>
    internal static unsafe int OnCreateFrame(CMainFrame* e, tagCREATESTRUCTA* cs)
    {
        var bar = (CWnd*)CreateSeasStatusBar();
        *(int*)((nint)e + 84) = (int)bar;
        CreateStatusBar(bar);
        return 0;
    }

    /// <summary>The GPS port's message: what the device sent is waiting.</summary>
    internal static unsafe int OnSerialMessage(CMainFrame* e, uint wParam, int lParam)
    {
        // theDocument is the most recently constructed document. wParam goes on unchanged and
        // lParam is not used.
        OnGpsSerialEvent(theDocument, wParam);
        return 0;
    }

    internal static unsafe CSeasStatusBar* CSeasStatusBar(CSeasStatusBar* e)
    {
        if (statusBarVtable == 0)
        {
            statusBarVtable = MakeVtable((VtMessageMap, (nint)(delegate*<CSeasStatusBar*, AFX_MSGMAP*>)&GetStatusBarMessageMap));
        }
        *(int*)e = statusBarVtable;
        return e;
    }

    internal static unsafe AFX_MSGMAP* StatusBarMessageMap() => (AFX_MSGMAP*)(nint)(statusBarMap != 0 ? statusBarMap : statusBarMap = (int)MessageMap());

    internal static unsafe void delete(void* p) => delete((int)p);

    /// <summary>The document's constructor.</summary>
    internal static unsafe CSeasTransceiverInterfaceDoc* CSeasTransceiverInterfaceDoc(CSeasTransceiverInterfaceDoc* e)
    {
        if (docVtable == 0)
        {
            docVtable = MakeVtable((VtNewDocument, (nint)(delegate*<CSeasTransceiverInterfaceDoc*, int>)&OnNewDocument),
                (VtCloseDocument, (nint)(delegate*<CSeasTransceiverInterfaceDoc*, void>)&OnCloseDocument),
                (VtDeleteContents, (nint)(delegate*<CSeasTransceiverInterfaceDoc*, void>)&DeleteContents));
        }
        *(int*)e = docVtable;
        // Every construction overwrites theDocument, so the serial messages reach the latest
        // document.
        theDocument = e;
        return e;
    }

    /// <summary>The view's constructor: the tab control and the two pages are members.</summary>
    internal static unsafe CSeasTransceiverInterfaceView* CSeasTransceiverInterfaceView(CSeasTransceiverInterfaceView* e)
    {
        if (viewVtable == 0)
        {
            viewVtable = MakeVtable((VtMessageMap, (nint)(delegate*<CSeasTransceiverInterfaceView*, AFX_MSGMAP*>)&GetMessageMap),
                (VtPreCreateWindow, (nint)(delegate*<CSeasTransceiverInterfaceView*, tagCREATESTRUCTA*, int>)&PreCreateWindow),
                (VtUpdate, (nint)(delegate*<CSeasTransceiverInterfaceView*, CView*, int, CObject*, void>)&OnUpdate));
        }
        *(int*)e = viewVtable;
        if (tabVtable == 0)
        {
            tabVtable = MakeVtable((VtMessageMap, (nint)(delegate*<CSeasTabCtrl*, AFX_MSGMAP*>)&GetSeasTabMessageMap));
        }
        *(int*)((nint)e + 88) = tabVtable;
        CReceiverDlg((CReceiverDlg*)((nint)e + 184));
        CTransmitterDlg((CTransmitterDlg*)((nint)e + 3392));
        return e;
    }

    internal static unsafe AFX_MSGMAP* ViewMessageMap() => (AFX_MSGMAP*)(nint)(viewMap != 0 ? viewMap
        : viewMap = (int)MessageMap((WM_CREATE, 0, 0, SigCreate, (nint)(delegate*<CSeasTransceiverInterfaceView*, tagCREATESTRUCTA*, int>)&OnCreateView)));

    /// <summary>CSeasTransceiverInterfaceView::OnCreate: the tab control with the Receiver and Transmitter pages.</summary>
    internal static unsafe int OnCreateView(CSeasTransceiverInterfaceView* e, tagCREATESTRUCTA* cs)
    {
        // This runs before the pages exist so that each page has the document pointer, which
        // OnFileNew stores at +84 before sending WM_CREATE.
        UpdateFromDocument(e);
        var tabs = CreateTabCtrl((CWnd*)((nint)e + 88), (CWnd*)e, 1);
        string[] titles = { "Receiver", "Transmitter" };
        // These offsets must match the ones the constructor used for the two page objects.
        int[] pages = { 184, 3392 }, templates = { IDD_RECEIVER, IDD_TRANSMITTER };
        for (int i = 0; i < 2; i++)
        {
            var page = new System.Windows.Forms.TabPage(titles[i]);
            tabs.TabPages.Add(page);
            // Each tab page gets a handle with no object and its index as id, so CreateDialogPage
            // can find its window through page.Tag.
            Attach(null, page, i, Window((CWnd*)((nint)e + 88)));
            CreateDialogPage((CWnd*)((nint)e + pages[i]), templates[i], page);
        }
        return 0;
    }

    /// <summary>Refresh from the document: both pages work on the view's document.</summary>
    internal static unsafe void UpdateFromDocument(CSeasTransceiverInterfaceView* e)
    {
        *(int*)((nint)e + 184 + 3204) = *(int*)((nint)e + 84);
        *(int*)((nint)e + 3392 + 2008) = *(int*)((nint)e + 84);
    }

    internal static unsafe AFX_MSGMAP* TabMessageMap() => (AFX_MSGMAP*)(nint)(tabMap != 0 ? tabMap
        : tabMap = (int)MessageMap((WM_CREATE, 0, 0, SigCreate, (nint)(delegate*<CSeasTabCtrl*, tagCREATESTRUCTA*, int>)&OnCreateTab),
            (WM_SHOWWINDOW, 0, 0, SigShow, (nint)(delegate*<CSeasTabCtrl*, int, uint, void>)&OnShowTab),
            (WM_DESTROY, 0, 0, SigVoid, (nint)(delegate*<CSeasTabCtrl*, void>)&OnDestroyTab)));
}
