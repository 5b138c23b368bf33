// Members not written yet, each throwing until its issue is resolved.
using System;

internal partial class Module1
{
    internal static unsafe AFX_MSGMAP* cax() => throw new NotImplementedException("issue 3");
    internal static unsafe void cbg(CReceiverDlg* e) => throw new NotImplementedException("issue 3");
    internal static unsafe void cci(CReceiverDlg* e) => throw new NotImplementedException("issue 3");
    internal static unsafe void cbk(CReceiverDlg* e) => throw new NotImplementedException("issue 3");
    internal static unsafe void cbj(CReceiverDlg* e) => throw new NotImplementedException("issue 3");
    internal static unsafe void cbn(CReceiverDlg* e) => throw new NotImplementedException("issue 3");
    internal static unsafe void cbo(CReceiverDlg* e) => throw new NotImplementedException("issue 3");
    internal static unsafe void cbp(CReceiverDlg* e) => throw new NotImplementedException("issue 3");
}
