// The Transmitter page (CTransmitterDlg): the out port's six settings, the remote computer's
// host and port, and forwarding. The document is at +2008.
internal partial class Module1
{
    private static int transmitterVtable, transmitterMap;

    internal static unsafe CTransmitterDlg* CTransmitterDlg(CTransmitterDlg* e)
    {
        if (transmitterVtable == 0)
        {
            transmitterVtable = MakeVtable((VtMessageMap, (nint)(delegate*<CTransmitterDlg*, AFX_MSGMAP*>)&GetMessageMap),
                (VtDataExchange, (nint)(delegate*<CTransmitterDlg*, CDataExchange*, void>)&DoDataExchange),
                (VtInitDialog, (nint)(delegate*<CTransmitterDlg*, int>)&TransmitterInitDialog));
        }
        *(int*)e = transmitterVtable;
        return e;
    }

    private static unsafe nint Handler(delegate*<CTransmitterDlg*, void> handler) => (nint)handler;

    internal static unsafe AFX_MSGMAP* TransmitterMessageMap()
    {
        if (transmitterMap == 0)
        {
            transmitterMap = (int)MessageMap((WM_COMMAND, BN_CLICKED, 1053, SigVoid, Handler(&OnDisableFields)),
                (WM_COMMAND, BN_CLICKED, 1062, SigVoid, Handler(&OnOutPortUse)),
                (WM_COMMAND, BN_CLICKED, 1061, SigVoid, Handler(&OnForwarding)),
                (WM_COMMAND, CBN_SELCHANGE, 1063, SigVoid, Handler(&cgt)),
                (WM_COMMAND, CBN_SELCHANGE, 1064, SigVoid, Handler(&cgu)),
                (WM_COMMAND, CBN_SELCHANGE, 1065, SigVoid, Handler(&cgv)),
                (WM_COMMAND, CBN_SELCHANGE, 1066, SigVoid, Handler(&cgw)),
                (WM_COMMAND, CBN_SELCHANGE, 1067, SigVoid, Handler(&cgx)),
                (WM_COMMAND, CBN_SELCHANGE, 1068, SigVoid, Handler(&cgy)));
        }
        return (AFX_MSGMAP*)(nint)transmitterMap;
    }

    private static unsafe CSeasTransceiverInterfaceDoc* TransmitterDocument(CTransmitterDlg* e) => (CSeasTransceiverInterfaceDoc*)(nint)(*(int*)((nint)e + 2008));

    internal static unsafe int TransmitterInitDialog(CTransmitterDlg* e)
    {
        UpdateData((CWnd*)e, 0);
        FillSettingColumn(e, 540, 84, 3);
        EnableOutPortColumn(e, (int*)((nint)e + 116));
        ApplyOutPortColumn(e);
        return 1;
    }

    /// <summary>1062 turns the out port's column on and off, and opens or closes the port.</summary>
    internal static unsafe void OnOutPortUse(CTransmitterDlg* e)
    {
        UpdateData((CWnd*)e, 1);
        EnableOutPortColumn(e, (int*)((nint)e + 116));
        OutPortClose(TransmitterDocument(e));
        if (*(int*)((nint)e + 116) != 0)
        {
            OutPortOpen(TransmitterDocument(e));
        }
    }

    /// <summary>The forwarding check: refused, with the value as it was, while the port is not a number.</summary>
    internal static unsafe void OnForwarding(CTransmitterDlg* e)
    {
        if (UpdateData((CWnd*)e, 1) != 0)
        {
            RemoteComputerToDocument(e);
            ApplyForwarding(e);
        }
    }

    /// <summary>The out port's six settings go to the document; an open out port opens again with them.</summary>
    internal static unsafe void ApplyOutPortColumn(CTransmitterDlg* e)
    {
        var doc = TransmitterDocument(e);
        SettingColumnToDocument(e, 540, 84, doc, 172);
        if (*(int*)((nint)doc + 10828) != 0)
        {
            OutPortClose(doc);
            OutPortOpen(doc);
        }
    }

    /// <summary>The remote computer's host and port go to the document.</summary>
    internal static unsafe void RemoteComputerToDocument(CTransmitterDlg* e)
    {
        var doc = TransmitterDocument(e);
        Assign((ATL.CStringT*)((nint)doc + 196), (ATL.CStringT*)((nint)e + 888));
        *(int*)((nint)doc + 200) = *(int*)((nint)e + 976);
    }

    /// <summary>Forwarding follows the check box 1061.</summary>
    internal static unsafe void ApplyForwarding(CTransmitterDlg* e)
    {
        var doc = TransmitterDocument(e);
        if (*(int*)((nint)e + 800) != 0 && *(int*)((nint)doc + 92) == 0)
        {
            StartForwarding(doc);
        }
        else if (*(int*)((nint)e + 800) == 0 && *(int*)((nint)doc + 92) != 0)
        {
            StopForwarding(doc);
        }
    }
}
