// Members not written yet, each throwing until its issue is resolved.
using System;

internal partial class Module1
{
    internal static unsafe int djx(CSerialWnd* e, sbyte* lpszDevice, HWND__* hwndDest, uint nComMsg, int lParam, uint dwInQueue, uint dwOutQueue) => throw new NotImplementedException("issue 4");
    internal static unsafe void djw(CSerialWnd* e) => throw new NotImplementedException("issue 4");
    internal static unsafe uint djs(CSerialEx* e) => throw new NotImplementedException("issue 4");
    internal static unsafe int djp(CSerialEx* e) => throw new NotImplementedException("issue 4");
    internal static unsafe void GpsPortOpen(CSeasTransceiverInterfaceDoc* doc) => throw new NotImplementedException("issue 4");
    internal static unsafe void GpsPortClose(CSeasTransceiverInterfaceDoc* doc) => throw new NotImplementedException("issue 4");
    internal static unsafe void OnGpsSerialEvent(CSeasTransceiverInterfaceDoc* doc, uint wParam) => throw new NotImplementedException("issue 4");
}
