// Members not written yet, each throwing until its issue is resolved.
using System;

internal partial class Module1
{
    internal static unsafe AFX_MSGMAP* cfy() => throw new NotImplementedException("issue 8");
    internal static unsafe void cgb(CTransmitterDlg* e) => throw new NotImplementedException("issue 8");
    internal static unsafe void cgn(CTransmitterDlg* e) => throw new NotImplementedException("issue 8");
    internal static unsafe void cgo(CTransmitterDlg* e) => throw new NotImplementedException("issue 8");
}
