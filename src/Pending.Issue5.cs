// Members not written yet, each throwing until its issue is resolved.
using System;

internal partial class Module1
{
    internal static unsafe void cfn(CSendToSocketThread* e) => throw new NotImplementedException("issue 5");
    internal static unsafe void bxy(RefCountedLink* e) => throw new NotImplementedException("issue 5");
    internal static void dbh(int nError) => throw new NotImplementedException("issue 5");
    internal static unsafe void dbl(CWSocket* e) => throw new NotImplementedException("issue 5");
    internal static uint socket(int af, int type, int protocol) => throw new NotImplementedException("issue 5");
    internal static unsafe int send(uint s, sbyte* buf, int len, int flags) => throw new NotImplementedException("issue 5");
    internal static int closesocket(uint s) => throw new NotImplementedException("issue 5");
    internal static unsafe void clf(CSeasTransceiverInterfaceDoc* e) => throw new NotImplementedException("issue 5");
    internal static unsafe void clz(CSeasTransceiverInterfaceDoc* e) => throw new NotImplementedException("issue 5");
    internal static unsafe void cma(CSeasTransceiverInterfaceDoc* e) => throw new NotImplementedException("issue 5");
    internal static unsafe void cly(CSeasTransceiverInterfaceDoc* e) => throw new NotImplementedException("issue 5");
    internal static unsafe void cmb(CSeasTransceiverInterfaceDoc* e) => throw new NotImplementedException("issue 5");
    internal static unsafe void bug(CArchiveGpsDataThread* e, uint timeout) => throw new NotImplementedException("issue 5");
    internal static unsafe void byk(COpenNmeaSerialPortThread* e, uint timeout) => throw new NotImplementedException("issue 5");
    internal static unsafe void bzw(CReadNmeaSerialPortThread* e, uint timeout) => throw new NotImplementedException("issue 5");
    internal static unsafe void byy(COpenThraneAndThraneSerialPortThread* e, uint timeout) => throw new NotImplementedException("issue 5");
    internal static unsafe void cad(CReadThraneAndThraneSerialPortThread* e, uint timeout) => throw new NotImplementedException("issue 5");
    internal static unsafe void bxv(COpenIridiumSerialPortThread* e, uint timeout) => throw new NotImplementedException("issue 5");
    internal static unsafe void bzp(CReadIridiumSerialPortThread* e, uint timeout) => throw new NotImplementedException("issue 5");
    internal static unsafe void byr(COpenOutSerialPortThread* e, uint timeout) => throw new NotImplementedException("issue 5");
    internal static unsafe void HandOverRawData(CSeasTransceiverInterfaceDoc* doc, string text) => throw new NotImplementedException("issue 5");
    internal static unsafe void StartForwarding(CSeasTransceiverInterfaceDoc* doc) => throw new NotImplementedException("issue 5");
    internal static unsafe void StopForwarding(CSeasTransceiverInterfaceDoc* doc) => throw new NotImplementedException("issue 5");
}
