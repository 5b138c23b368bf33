// Members not written yet, each throwing until its issue is resolved.
using System;

internal partial class Module1
{
    internal static unsafe void cfi(CSendCommandThraneAndThraneThread* e) => throw new NotImplementedException("issue 6");
    internal static unsafe uint cfc(CSendCommandIridiumThread* e) => throw new NotImplementedException("issue 6");
    internal static unsafe void StartIridium(CSeasTransceiverInterfaceDoc* doc) => throw new NotImplementedException("issue 6");
    internal static unsafe void StopIridium(CSeasTransceiverInterfaceDoc* doc) => throw new NotImplementedException("issue 6");
    internal static unsafe void StartThraneAndThrane(CSeasTransceiverInterfaceDoc* doc) => throw new NotImplementedException("issue 6");
    internal static unsafe void StopThraneAndThrane(CSeasTransceiverInterfaceDoc* doc) => throw new NotImplementedException("issue 6");
    internal static unsafe void QueueTransceiverCommands(CSeasTransceiverInterfaceDoc* doc, string text) => throw new NotImplementedException("issue 6");
}
