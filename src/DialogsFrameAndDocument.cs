partial class Module1
{
    /// <summary>
    /// Binds each control ID of the receiver dialog to a member at a fixed offset. Control members
    /// sit 84 bytes apart from +116, so the twenty bound first run from +116 to +1712, and each
    /// check or radio value is a 4-byte int. IDs 1021, 1026 and 1028 are bound twice: as the first
    /// button of a radio group, whose selected index goes to +1816, +1820 and +1824, and again as
    /// controls at +2180 to +2348.
    /// </summary>
    internal static unsafe void DoDataExchange(CReceiverDlg* e, CDataExchange* pDX)
    {
        DDX_Control(pDX, 1034, (CWnd*)((nint)e + 116));
        DDX_Control(pDX, 1033, (CWnd*)((nint)e + 200));
        DDX_Control(pDX, 1019, (CWnd*)((nint)e + 284));
        DDX_Control(pDX, 1020, (CWnd*)((nint)e + 368));
        DDX_Control(pDX, 1018, (CWnd*)((nint)e + 452));
        DDX_Control(pDX, 1016, (CWnd*)((nint)e + 536));
        DDX_Control(pDX, 1017, (CWnd*)((nint)e + 620));
        DDX_Control(pDX, 1015, (CWnd*)((nint)e + 704));
        DDX_Control(pDX, 1013, (CWnd*)((nint)e + 788));
        DDX_Control(pDX, 1014, (CWnd*)((nint)e + 872));
        DDX_Control(pDX, 1012, (CWnd*)((nint)e + 956));
        DDX_Control(pDX, 1010, (CWnd*)((nint)e + 1040));
        DDX_Control(pDX, 1011, (CWnd*)((nint)e + 1124));
        DDX_Control(pDX, 1009, (CWnd*)((nint)e + 1208));
        DDX_Control(pDX, 1007, (CWnd*)((nint)e + 1292));
        DDX_Control(pDX, 1008, (CWnd*)((nint)e + 1376));
        DDX_Control(pDX, 1006, (CWnd*)((nint)e + 1460));
        DDX_Control(pDX, 1004, (CWnd*)((nint)e + 1544));
        DDX_Control(pDX, 1005, (CWnd*)((nint)e + 1628));
        DDX_Control(pDX, 1003, (CWnd*)((nint)e + 1712));
        // The five check-box states are packed ints at +1796 to +1812, each 0 or 1 after a read
        // from the dialog.
        DDX_Check(pDX, 1035, (int*)((nint)e + 1796));
        DDX_Check(pDX, 1000, (int*)((nint)e + 1800));
        DDX_Check(pDX, 1002, (int*)((nint)e + 1804));
        DDX_Check(pDX, 1001, (int*)((nint)e + 1808));
        DDX_Check(pDX, 1039, (int*)((nint)e + 1812));
        // MFC's DDX_Radio stores the zero-based index of the checked button in the group that
        // starts at this ID, so +1816 becomes 0 when 1021 itself is checked.
        DDX_Radio(pDX, 1021, (int*)((nint)e + 1816));
        DDX_Radio(pDX, 1026, (int*)((nint)e + 1820));
        DDX_Radio(pDX, 1028, (int*)((nint)e + 1824));
        DDX_Control(pDX, 1043, (CWnd*)((nint)e + 1828));
        // IDs 1043 and 1044 are bound as a control and as a string, so UpdateData(1) copies their
        // text into the strings at +1912 and +2000.
        DDX_Text(pDX, 1043, (ATL.CStringT*)((nint)e + 1912));
        DDX_Control(pDX, 1044, (CWnd*)((nint)e + 1916));
        DDX_Text(pDX, 1044, (ATL.CStringT*)((nint)e + 2000));
        DDX_Check(pDX, 1046, (int*)((nint)e + 2004));
        DDX_Check(pDX, 1047, (int*)((nint)e + 2008));
        DDX_Control(pDX, 1046, (CWnd*)((nint)e + 2012));
        DDX_Control(pDX, 1047, (CWnd*)((nint)e + 2096));
        DDX_Control(pDX, 1021, (CWnd*)((nint)e + 2180));
        DDX_Control(pDX, 1026, (CWnd*)((nint)e + 2264));
        DDX_Control(pDX, 1028, (CWnd*)((nint)e + 2348));
        DDX_Control(pDX, 1023, (CWnd*)((nint)e + 2432));
        DDX_Control(pDX, 1025, (CWnd*)((nint)e + 2516));
        DDX_Control(pDX, 1029, (CWnd*)((nint)e + 2600));
        DDX_Control(pDX, 1024, (CWnd*)((nint)e + 2684));
        DDX_Control(pDX, 1027, (CWnd*)((nint)e + 2768));
        DDX_Control(pDX, 1030, (CWnd*)((nint)e + 2852));
        DDX_Control(pDX, 1040, (CWnd*)((nint)e + 2936));
        DDX_Control(pDX, 1041, (CWnd*)((nint)e + 3020));
        DDX_Control(pDX, 1042, (CWnd*)((nint)e + 3104));
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CReceiverDlg* e)
    {
        return ReceiverMessageMap();
    }

    /// <summary>
    /// EnableGpsColumn, EnableIridiumColumn and EnableThraneAndThraneColumn each enable or
    /// disable one of three columns of six controls. These are the members bound above at 84-byte
    /// steps, taken 252 bytes apart.
    /// </summary>
    internal static unsafe void EnableGpsColumn(CReceiverDlg* e, int* bEnable)
    {
        // The offsets run downward from +1712, which are the controls bound to IDs 1003, 1006,
        // 1009, 1012, 1015 and 1018, so every third ID from 1003 belongs to this column.
        EnableWindow((CWnd*)((nint)e + 1712), *bEnable);
        EnableWindow((CWnd*)((nint)e + 1460), *bEnable);
        EnableWindow((CWnd*)((nint)e + 1208), *bEnable);
        EnableWindow((CWnd*)((nint)e + 956), *bEnable);
        EnableWindow((CWnd*)((nint)e + 704), *bEnable);
        EnableWindow((CWnd*)((nint)e + 452), *bEnable);
    }

    internal static unsafe void EnableIridiumColumn(CReceiverDlg* e, int* bEnable)
    {
        // From +1544 down, these are IDs 1004, 1007, 1010, 1013, 1016 and 1019.
        EnableWindow((CWnd*)((nint)e + 1544), *bEnable);
        EnableWindow((CWnd*)((nint)e + 1292), *bEnable);
        EnableWindow((CWnd*)((nint)e + 1040), *bEnable);
        EnableWindow((CWnd*)((nint)e + 788), *bEnable);
        EnableWindow((CWnd*)((nint)e + 536), *bEnable);
        EnableWindow((CWnd*)((nint)e + 284), *bEnable);
    }

    internal static unsafe void EnableThraneAndThraneColumn(CReceiverDlg* e, int* bEnable)
    {
        // From +1628 down, these are IDs 1005, 1008, 1011, 1014, 1017 and 1020.
        EnableWindow((CWnd*)((nint)e + 1628), *bEnable);
        EnableWindow((CWnd*)((nint)e + 1376), *bEnable);
        EnableWindow((CWnd*)((nint)e + 1124), *bEnable);
        EnableWindow((CWnd*)((nint)e + 872), *bEnable);
        EnableWindow((CWnd*)((nint)e + 620), *bEnable);
        EnableWindow((CWnd*)((nint)e + 368), *bEnable);
    }

    internal static unsafe void OnGpsUse(CReceiverDlg* e)
    {
        UseGps(e);
    }

    internal static unsafe void OnIridiumUse(CReceiverDlg* e)
    {
        UseIridium(e);
    }

    internal static unsafe void OnThraneAndThraneUse(CReceiverDlg* e)
    {
        // The column is updated before UseThraneAndThrane runs, so that call works from the
        // column's refreshed state.
        UpdateThraneAndThraneColumn(e);
        UseThraneAndThrane(e);
    }

    internal static unsafe void OnDestroy(CReceiverDlg* e)
    {
        // The base window is torn down first. Both timers are then killed through the window
        // handle at +32, the same field Open reads as an HWND, using the timer IDs held at +3200
        // and +3196.
        OnDestroy((CWnd*)e);
        KillTimer(*(int*)((nint)e + 32), (uint)(*(int*)((nint)e + 3200)));
        KillTimer(*(int*)((nint)e + 32), (uint)(*(int*)((nint)e + 3196)));
    }

    internal static unsafe void cdi(CReceiverDlg* e)
    {
        // UpdateData(1) copies the dialog's control values into the members first, so
        // ApplyGpsColumn reads the state the user has just set. The next five handlers repeat this
        // for the same column.
        UpdateData((CWnd*)e, 1);
        ApplyGpsColumn(e);
    }

    internal static unsafe void cdj(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyGpsColumn(e);
    }

    internal static unsafe void cdk(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyGpsColumn(e);
    }

    internal static unsafe void cdl(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyGpsColumn(e);
    }

    internal static unsafe void cdm(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyGpsColumn(e);
    }

    internal static unsafe void cdn(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyGpsColumn(e);
    }

    internal static unsafe void cdo(CReceiverDlg* e)
    {
        // Same read-then-apply order as the GPS handlers, for the Iridium column. There are six
        // handlers, one per control in that column.
        UpdateData((CWnd*)e, 1);
        ApplyIridiumColumn(e);
    }

    internal static unsafe void cdp(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyIridiumColumn(e);
    }

    internal static unsafe void cdq(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyIridiumColumn(e);
    }

    internal static unsafe void cdr(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyIridiumColumn(e);
    }

    internal static unsafe void cds(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyIridiumColumn(e);
    }

    internal static unsafe void cdt(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyIridiumColumn(e);
    }

    internal static unsafe void cdu(CReceiverDlg* e)
    {
        // Same pattern for the third column. Leaving out UpdateData would make the apply step use
        // values from the previous exchange.
        UpdateData((CWnd*)e, 1);
        ApplyThraneAndThraneColumn(e);
    }

    internal static unsafe void cdv(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyThraneAndThraneColumn(e);
    }

    internal static unsafe void cdw(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyThraneAndThraneColumn(e);
    }

    internal static unsafe void cdx(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyThraneAndThraneColumn(e);
    }

    internal static unsafe void cdy(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyThraneAndThraneColumn(e);
    }

    internal static unsafe void cdz(CReceiverDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyThraneAndThraneColumn(e);
    }

    internal static unsafe void Destroy(CSendCommandIridiumThread* e)
    {
        // Only the member at +8 is released, treated as a RefCountedLink.
        Destroy((RefCountedLink*)((nint)e + 8));
    }

    internal static unsafe uint IridiumCommandThread(void* lpArg)
    {
        // Thread-entry adapter: the untyped start argument is the thread object itself and is
        // passed through unchanged.
        return IridiumCommandThread((CSendCommandIridiumThread*)lpArg);
    }

    internal static unsafe void Destroy(CSendCommandThraneAndThraneThread* e)
    {
        Destroy((RefCountedLink*)((nint)e + 8));
    }

    internal static unsafe uint ThraneAndThraneCommandThread(void* lpArg)
    {
        // The int at offset 0 of the argument is a stop flag. The loop runs only while it stays 0,
        // so a flag already set before start means no pass runs at all and the thread returns 0.
        if ((*(int*)lpArg) == 0)
        {
            do
            {
                ThraneAndThraneCommandPass((CSendCommandThraneAndThraneThread*)lpArg);
                // Each pass is followed by a one-second sleep. After the flag is set, the thread
                // can take up to about a second plus one pass to return, which is how long a
                // waiter blocks.
                Sleep(1000);
            }
            while ((*(int*)lpArg) == 0);
        }

        return 0U;
    }

    internal static unsafe void Destroy(CSendToSocketThread* e)
    {
        // The string that SocketSenderThread polls lives at +8 and is destroyed here.
        Destroy((ATL.CStringT*)((nint)e + 8));
    }

    internal static unsafe uint SocketSenderThread(void* lpArg)
    {
        if ((*(int*)lpArg) == 0)
        {
            // The pending data is the string at +8 of the thread object, just after the stop flag
            // at offset 0.
            void* buffer = (void*)((nint)lpArg + 8);
            do
            {
                // SendToSocket is called only when the buffer holds text. An empty buffer costs
                // one check and a one-second sleep each turn.
                if (!IsEmpty((ATL.cd*)buffer))
                {
                    SendToSocket((CSendToSocketThread*)lpArg);
                }

                Sleep(1000);
            }
            while ((*(int*)lpArg) == 0);
        }

        return 0U;
    }

    internal static unsafe int strcpy_s(a.gh* _Dest, sbyte* _Source)
    {
        // The destination size is fixed at 1024 bytes, so _Dest must point to at least that much
        // memory.
        return strcpy_s((sbyte*)_Dest, 1024, _Source);
    }

    internal static unsafe CRuntimeClass* cfr()
    {
        return DialogClass();
    }

    internal static unsafe void DoDataExchange(CTransmitterDlg* e, CDataExchange* pDX)
    {
        // Binds the transmitter dialog's fields. Controls are 84 bytes apart and each is followed
        // by its value at +84. IDs 1040 and 1071 bind to ints, so text that MFC cannot convert
        // fails the exchange. The out-port controls at +120 to +540 map to IDs 1068 down to 1063.
        DDX_Control(pDX, 1048, (CWnd*)((nint)e + 624));
        DDX_Text(pDX, 1048, (ATL.CStringT*)((nint)e + 708));
        DDX_Control(pDX, 1040, (CWnd*)((nint)e + 712));
        DDX_Text(pDX, 1040, (int*)((nint)e + 796));
        DDX_Control(pDX, 1055, (CWnd*)((nint)e + 1064));
        DDX_Text(pDX, 1055, (ATL.CStringT*)((nint)e + 1148));
        DDX_Control(pDX, 1050, (CWnd*)((nint)e + 1152));
        DDX_Text(pDX, 1050, (ATL.CStringT*)((nint)e + 1236));
        DDX_Control(pDX, 1051, (CWnd*)((nint)e + 1240));
        DDX_Text(pDX, 1051, (ATL.CStringT*)((nint)e + 1324));
        DDX_Control(pDX, 1052, (CWnd*)((nint)e + 1328));
        DDX_Text(pDX, 1052, (ATL.CStringT*)((nint)e + 1412));
        DDX_Control(pDX, 1054, (CWnd*)((nint)e + 1416));
        DDX_Text(pDX, 1054, (ATL.CStringT*)((nint)e + 1500));
        DDX_Control(pDX, 1049, (CWnd*)((nint)e + 1504));
        DDX_Text(pDX, 1049, (ATL.CStringT*)((nint)e + 1588));
        // The check at +1592 (ID 1053) is the one OnDisableFields reads to decide whether the
        // remote-computer fields are usable.
        DDX_Check(pDX, 1053, (int*)((nint)e + 1592));
        DDX_Check(pDX, 1057, (int*)((nint)e + 1596));
        DDX_Control(pDX, 1060, (CWnd*)((nint)e + 1600));
        DDX_Text(pDX, 1060, (ATL.CStringT*)((nint)e + 1684));
        DDX_Control(pDX, 1058, (CWnd*)((nint)e + 1688));
        DDX_Control(pDX, 1059, (CWnd*)((nint)e + 1804));
        DDX_Check(pDX, 1061, (int*)((nint)e + 800));
        DDX_Control(pDX, 1056, (CWnd*)((nint)e + 980));
        DDX_Control(pDX, 1041, (CWnd*)((nint)e + 1924));
        DDX_Control(pDX, 1068, (CWnd*)((nint)e + 120));
        DDX_Control(pDX, 1067, (CWnd*)((nint)e + 204));
        DDX_Control(pDX, 1066, (CWnd*)((nint)e + 288));
        DDX_Control(pDX, 1065, (CWnd*)((nint)e + 372));
        DDX_Control(pDX, 1064, (CWnd*)((nint)e + 456));
        DDX_Control(pDX, 1063, (CWnd*)((nint)e + 540));
        DDX_Check(pDX, 1062, (int*)((nint)e + 116));
        DDX_Control(pDX, 1070, (CWnd*)((nint)e + 804));
        DDX_Text(pDX, 1070, (ATL.CStringT*)((nint)e + 888));
        DDX_Control(pDX, 1071, (CWnd*)((nint)e + 892));
        DDX_Text(pDX, 1071, (int*)((nint)e + 976));
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CTransmitterDlg* e)
    {
        return TransmitterMessageMap();
    }

    internal static unsafe void EnableOutPortColumn(CTransmitterDlg* e, int* bEnable)
    {
        // Walks the six out-port controls from +540 (ID 1063) up to ID 1068 at +120, all set to
        // the same state.
        EnableWindow((CWnd*)((nint)e + 540), *bEnable);
        EnableWindow((CWnd*)((nint)e + 456), *bEnable);
        EnableWindow((CWnd*)((nint)e + 372), *bEnable);
        EnableWindow((CWnd*)((nint)e + 288), *bEnable);
        EnableWindow((CWnd*)((nint)e + 204), *bEnable);
        EnableWindow((CWnd*)((nint)e + 120), *bEnable);
    }

    internal static unsafe void OnDisableFields(CTransmitterDlg* e)
    {
        // Values are read in first, so the check at +1592 reflects the box as the user has just
        // left it.
        UpdateData((CWnd*)e, 1);
        // The result is the inverse of the check: checked (nonzero) gives 0 and disables the
        // fields, unchecked gives 1 and enables them.
        int bEnable = *(int*)((nint)e + 1592) == 0 ? 1 : 0;
        EnableWindow((CWnd*)((nint)e + 980), bEnable);
        EnableWindow((CWnd*)((nint)e + 1152), bEnable);
        EnableWindow((CWnd*)((nint)e + 1240), bEnable);
        EnableWindow((CWnd*)((nint)e + 1328), bEnable);
        EnableWindow((CWnd*)((nint)e + 1416), bEnable);
        EnableWindow((CWnd*)((nint)e + 1504), bEnable);
        EnableWindow((CWnd*)((nint)e + 1600), bEnable);
        // ID 1057 is bound only as a check value, with no control member, so its window is looked
        // up by ID.
        EnableWindow(GetDlgItem((CWnd*)e, 1057), bEnable);
        // The document and forwarding are updated only after the controls are switched, and both
        // see the values UpdateData just read.
        RemoteComputerToDocument(e);
        ApplyForwarding(e);
    }

    internal static unsafe void cgt(CTransmitterDlg* e)
    {
        // Six handlers, one per out-port control, share this read-then-apply order, so
        // ApplyOutPortColumn always works from fresh values.
        UpdateData((CWnd*)e, 1);
        ApplyOutPortColumn(e);
    }

    internal static unsafe void cgu(CTransmitterDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyOutPortColumn(e);
    }

    internal static unsafe void cgv(CTransmitterDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyOutPortColumn(e);
    }

    internal static unsafe void cgw(CTransmitterDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyOutPortColumn(e);
    }

    internal static unsafe void cgx(CTransmitterDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyOutPortColumn(e);
    }

    internal static unsafe void cgy(CTransmitterDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        ApplyOutPortColumn(e);
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool NotEqual(ATL.CStringT* str1, sbyte* psz2)
    {
        // Compare returns 0 on a match, so this is true for any difference. The result is
        // marshaled as a one-byte bool.
        return Compare(str1, psz2) != 0;
    }

    internal static unsafe CWnd* GetDescendantWindow(CWnd* e, int nID, int bOnlyPerm)
    {
        // Forwards the window handle stored at +32 of the CWnd, not the object itself.
        return GetDescendantWindow(*(int*)((nint)e + 32), nID, bOnlyPerm);
    }

    internal static unsafe CRuntimeClass* GetMainFrameBaseClass()
    {
        return FrameWndClass();
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CMainFrame* e)
    {
        return MainFrameMessageMap();
    }

    internal static unsafe int PreCreateWindow(CMainFrame* e, tagCREATESTRUCTA* cs)
    {
        // If the base frame rejects the creation structure, the method stops before changing
        // anything.
        if (PreCreateWindow((CFrameWnd*)e, cs) == 0)
        {
            return 0;
        }

        *(int*)((nint)cs + 32) = 524288;
        int width = GetSystemMetrics(16);
        int height = GetSystemMetrics(17);
        *(int*)((nint)cs + 32) &= -262145;
        *(int*)((nint)cs + 28) = (width - 850) / 2;
        *(int*)((nint)cs + 24) = (height - 715) / 2;
        *(int*)((nint)cs + 20) = 850;
        *(int*)((nint)cs + 16) = 715;
        return 1;
    }

    internal static unsafe void chv(CMainFrame* e)
    {
    }

    internal static unsafe void chx(CMainFrame* e)
    {
    }

    internal static unsafe void chz(CMainFrame* e)
    {
    }

    internal static unsafe int vsprintf_s(a.gl* _Dest, sbyte* _Format, sbyte* _Args)
    {
        // The destination size is fixed at 256 bytes.
        return vsprintf_s((sbyte*)_Dest, 256, _Format, _Args);
    }

    internal static unsafe int InitInstance(CSeasTransceiverInterfaceApp* e)
    {
        return InitInstance((CAmverSeasApp*)e);
    }

    internal static unsafe int OnIdle(CSeasTransceiverInterfaceApp* e, int lCount)
    {
        return OnIdle((CWinApp*)e, lCount);
    }

    internal static unsafe void cin(void* _S1, uint _S1max, void* _S2, uint _N)
    {
        // Turns the memcpy_s error code into MFC exceptions. 0 and 80 return normally, 12 raises a
        // memory exception, and every other code, 22 and 34 included, raises an invalid-argument
        // exception.
        switch (memcpy_s(_S1, _S1max, _S2, _N))
        {
            case 0:
            case 80:
                break;
            case 12:
                AfxThrowMemoryException();
                break;
            case 22:
            case 34:
                AfxThrowInvalidArgException();
                break;
            default:
                AfxThrowInvalidArgException();
                break;
        }
    }

    /// <summary>
    /// Reads the modified flag stored at +72 of the document. SetModifiedFlag writes the same field.
    /// </summary>
    internal static unsafe int IsModified(CDocument* e)
    {
        return *(int*)((nint)e + 72);
    }

    internal static unsafe void SetModifiedFlag(CDocument* e, int bModified)
    {
        *(int*)((nint)e + 72) = bModified;
    }

    internal static unsafe void InitializeGlobalText()
    {
        // DestroyGlobalText is registered with the module's exit handlers, so the global text is
        // torn down at exit without an explicit call.
        _atexit_m(&DestroyGlobalText);
    }

    internal static unsafe sbyte* cit(sbyte* sz, int nSize)
    {
        // Lowercases sz in place within nSize bytes, with the same error mapping as cin. It
        // returns the same pointer, so the call can be nested.
        switch (_strlwr_s(sz, (uint)nSize))
        {
            case 0:
            case 80:
                break;
            case 12:
                AfxThrowMemoryException();
                break;
            case 22:
            case 34:
                AfxThrowInvalidArgException();
                break;
            default:
                AfxThrowInvalidArgException();
                break;
        }

        return sz;
    }

    internal static unsafe void Destroy(ATL.hf* e)
    {
        // The buffer pointer at +4 is freed but not cleared. Reset below frees it and also zeroes
        // the fields, leaving the object reusable.
        uint instructions = (uint)(*(int*)((nint)e + 4));
        if (instructions != 0)
        {
            free(instructions);
        }
    }

    internal static unsafe int Open(CSerialMFC* e, sbyte* lpszDevice, CWnd* pwndDest, uint nComMsg, int lParam, uint dwInQueue, uint dwOutQueue)
    {
        HWND__* hWnd;
        // A null destination window becomes a null handle. Otherwise the handle at +32 of the
        // window is passed, so serial notifications go to that window's handle.
        if (pwndDest == null)
        {
            hWnd = null;
        }
        else
        {
            hWnd = (HWND__*)(*(int*)((nint)pwndDest + 32));
        }

        return Open((CSerialWnd*)e, lpszDevice, hWnd, nComMsg, lParam, dwInQueue, dwOutQueue);
    }

    internal static unsafe CObject* CreateDocument()
    {
        // Allocates 11900 bytes, enough for every field offset used in this file, the highest
        // being +10828. A null allocation gives a null result with no constructor run.
        CSeasTransceiverInterfaceDoc* document = (CSeasTransceiverInterfaceDoc*)@new(11900);
        CSeasTransceiverInterfaceDoc* result;
        try
        {
            result = document != null ? CSeasTransceiverInterfaceDoc(document) : null;
        }
        catch
        {
            // If the constructor throws, the raw allocation is released through delete before the
            // exception is rethrown.
            ___CxxCallUnwindDelDtor(&delete, document);
            throw;
        }

        return (CObject*)result;
    }

    internal static unsafe CRuntimeClass* GetDocumentBaseClass()
    {
        return DocumentClass();
    }

    internal static unsafe void Destroy(CSerialMFC* e)
    {
        Destroy((CSerialWnd*)e);
    }

    internal static unsafe int OnNewDocument(CSeasTransceiverInterfaceDoc* e)
    {
        // Any nonzero base result is reduced to exactly 1.
        return OnNewDocument((CDocument*)e) != 0 ? 1 : 0;
    }

    internal static unsafe void Serialize(CSeasTransceiverInterfaceDoc* e, CArchive* ar)
    {
    }

    internal static unsafe CSerialMFC* GetGpsPort(CSeasTransceiverInterfaceDoc* e)
    {
        // The GPS port object pointer is stored as an int at +8224 and returned without any check.
        return (CSerialMFC*)(*(int*)((nint)e + 8224));
    }

    internal static unsafe void SetRawData(CSeasTransceiverInterfaceDoc* e, ATL.CStringT* sRemoteComputerRawData)
    {
        // The remote-computer raw data is assigned into the document's string at +10684.
        Assign((ATL.CStringT*)((nint)e + 10684), sRemoteComputerRawData);
    }

    internal static unsafe void DeleteContents(CSeasTransceiverInterfaceDoc* e)
    {
        DeleteContents((CDocument*)e);
    }

    internal static unsafe void OnCloseDocument(CSeasTransceiverInterfaceDoc* e)
    {
        // Shutdown order: the archive worker is stopped first and the GPS port closed, then each
        // optional link whose flag is set at +92, +88 or +84. The serial-port workers are stopped
        // next. The base OnCloseDocument runs last because, in MFC, it can delete the document.
        StopWorker((CArchiveGpsDataThread*)((nint)e + 10396), uint.MaxValue);
        GpsPortClose(e);
        if (*(int*)((nint)e + 92) != 0)
        {
            StopForwarding(e);
        }

        if (*(int*)((nint)e + 88) != 0)
        {
            // The thread object at +10424 holds a stop flag at offset 0 and a thread handle at +4.
            // A zero handle means no thread is running, and the wait is skipped.
            uint thread = (uint)(*(int*)((nint)e + 10424 + 4));
            if (thread != 0)
            {
                *(int*)((nint)e + 10424) = 1;
                WaitForSingleObject(thread, uint.MaxValue);
                CloseHandle(*(int*)((nint)e + 10424 + 4));
                *(int*)((nint)e + 10424 + 4) = 0;
            }

            StopIridium(e);
        }

        if (*(int*)((nint)e + 84) != 0)
        {
            // Same stop, wait, close and clear sequence for the thread object at +10444.
            uint thread = (uint)(*(int*)((nint)e + 10444 + 4));
            if (thread != 0)
            {
                *(int*)((nint)e + 10444) = 1;
                WaitForSingleObject(thread, uint.MaxValue);
                CloseHandle(*(int*)((nint)e + 10444 + 4));
                *(int*)((nint)e + 10444 + 4) = 0;
            }

            StopThraneAndThrane(e);
        }

        // The out port is closed only when the int at +10828 is nonzero.
        if (*(int*)((nint)e + 10828) != 0)
        {
            OutPortClose(e);
        }

        // Every worker gets an unlimited timeout, so closing blocks until each one has stopped.
        StopWorker((COpenNmeaSerialPortThread*)((nint)e + 10464), uint.MaxValue);
        StopWorker((CReadNmeaSerialPortThread*)((nint)e + 10492), uint.MaxValue);
        StopWorker((COpenThraneAndThraneSerialPortThread*)((nint)e + 10572), uint.MaxValue);
        StopWorker((CReadThraneAndThraneSerialPortThread*)((nint)e + 10604), uint.MaxValue);
        StopWorker((COpenIridiumSerialPortThread*)((nint)e + 10516), uint.MaxValue);
        StopWorker((CReadIridiumSerialPortThread*)((nint)e + 10548), uint.MaxValue);
        StopWorker((COpenOutSerialPortThread*)((nint)e + 10628), uint.MaxValue);
        OnCloseDocument((CDocument*)e);
    }

    internal static unsafe void Free(ATL.hi* e)
    {
        // The value at offset 0 goes to dkw and is then zeroed, so a repeated Free passes 0.
        dkw(*(int*)e);
        *(int*)e = 0;
    }

    internal static unsafe void Free(ATL.hj* e)
    {
        dkw(*(int*)e);
        *(int*)e = 0;
    }

    internal static unsafe void Destroy(std.hs* e)
    {
        // Deletes the pointer held at offset 0 without clearing it.
        delete(*(int*)e);
    }

    internal static unsafe void Reset(ATL.hf* e)
    {
        // Frees the buffer at +4 and zeroes the pointer so it cannot be freed twice.
        uint instructions = (uint)(*(int*)((nint)e + 4));
        if (instructions != 0)
        {
            free(instructions);
            *(int*)((nint)e + 4) = 0;
        }

        *(int*)((nint)e + 4 + 4) = 0;
        *(int*)((nint)e + 4 + 8) = 0;
        *(int*)((nint)e + 24) = 0;
        *(int*)((nint)e + 28) = 1;
        *(int*)((nint)e + 20) = 0;
        *(int*)e = 0;
    }

    /// <summary>
    /// Bounds-checked element access with 8-byte elements. An index greater than or equal to the
    /// count at +8 raises the error through AtlThrow with E_INVALIDARG.
    /// </summary>
    internal static unsafe ATL.hf.INSTRUCTION* GetInstruction(ATL.hf* e, uint nIndex)
    {
        if (nIndex >= (uint)(*(int*)((nint)e + 4 + 4)))
        {
            AtlThrow(-2147024809);
        }

        // Element addresses are the buffer plus index times 8, so index 3 gives buffer + 24.
        return (ATL.hf.INSTRUCTION*)(unchecked((int)(nIndex * 8)) + *(int*)((nint)e + 4));
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SetCount(ATL.ic* e, uint nNewSize, int nGrowBy)
    {
        // A growth step of -1 keeps the current step.
        if (nGrowBy != -1)
        {
            *(int*)((nint)e + 12) = nGrowBy;
        }

        // A new size of 0 frees the buffer and zeroes both count and capacity.
        if (nNewSize == 0)
        {
            uint buffer = (uint)(*(int*)e);
            if (buffer != 0)
            {
                free(buffer);
                *(int*)e = 0;
            }

            *(int*)((nint)e + 4) = 0;
            *(int*)((nint)e + 8) = 0;
        }
        else if (nNewSize <= (uint)(*(int*)((nint)e + 8)))
        {
            // Within capacity, only the slots past the old count are constructed. With count 3 and
            // new size 5, two slots are constructed from buffer + 12. Shrinking just lowers the
            // count.
            uint count = (uint)(*(int*)((nint)e + 4));
            if (nNewSize > count)
            {
                ConstructPointers(*(int*)e + (int)(count * 4), nNewSize - count);
            }

            *(int*)((nint)e + 4) = (int)nNewSize;
        }
        else
        {
            // Past capacity, the buffer is grown first. If growth fails, the method returns false
            // before the count changes.
            if (!GrowBuffer(e, nNewSize))
            {
                return false;
            }

            uint count = (uint)(*(int*)((nint)e + 4));
            // After growth, the slots from the old count up to the new size are constructed and
            // the count is raised. Example: count 2 and new size 5 constructs three slots from
            // buffer + 8.
            ConstructPointers(*(int*)e + (int)(count * 4), nNewSize - count);
            *(int*)((nint)e + 4) = (int)nNewSize;
        }

        return true;
    }

    internal static unsafe void Destroy(ATL.ic* e)
    {
        // Frees the raw buffer. No per-element cleanup is done here.
        uint buffer = (uint)(*(int*)e);
        if (buffer != 0)
        {
            free(buffer);
        }
    }

    /// <summary>
    /// Same resize rules as SetCount, but for 8-byte elements, so offsets scale by 8.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SetCount(ATL.id* e, uint nNewSize, int nGrowBy)
    {
        if (nGrowBy != -1)
        {
            *(int*)((nint)e + 12) = nGrowBy;
        }

        if (nNewSize == 0)
        {
            uint buffer = (uint)(*(int*)e);
            if (buffer != 0)
            {
                free(buffer);
                *(int*)e = 0;
            }

            *(int*)((nint)e + 4) = 0;
            *(int*)((nint)e + 8) = 0;
        }
        else if (nNewSize <= (uint)(*(int*)((nint)e + 8)))
        {
            uint count = (uint)(*(int*)((nint)e + 4));
            if (nNewSize > count)
            {
                // Example: count 2, capacity 8 and new size 5 constructs three instructions from
                // buffer + 16.
                ConstructInstructions(*(int*)e + (int)(count * 8), nNewSize - count);
            }

            *(int*)((nint)e + 4) = (int)nNewSize;
        }
        else
        {
            if (!GrowBuffer(e, nNewSize))
            {
                return false;
            }

            uint count = (uint)(*(int*)((nint)e + 4));
            ConstructInstructions(*(int*)e + (int)(count * 8), nNewSize - count);
            *(int*)((nint)e + 4) = (int)nNewSize;
        }

        return true;
    }

    internal static unsafe ATL.hf.INSTRUCTION* GetAt(ATL.id* e, uint iElement)
    {
        // The count here is at +4, because this array's buffer starts at offset 0. An index equal
        // to the count throws. Index 2 returns buffer + 16.
        if (iElement >= (uint)(*(int*)((nint)e + 4)))
        {
            AtlThrow(-2147024809);
        }

        return (ATL.hf.INSTRUCTION*)(unchecked((int)(iElement * 8)) + *(int*)e);
    }

    internal static unsafe void Destroy(ATL.id* e)
    {
        // Frees the raw buffer. No per-element cleanup is done here.
        uint buffer = (uint)(*(int*)e);
        if (buffer != 0)
        {
            free(buffer);
        }
    }
}
