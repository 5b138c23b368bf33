// Members not written yet, each throwing until its issue is resolved.
using System;

internal partial class Module1
{
    internal static void cis() => throw new NotImplementedException("issue 7");
    internal static unsafe CSpeed* cyz(hp* p) => throw new NotImplementedException("issue 7");
    internal static unsafe CCourse* czb(hq* p) => throw new NotImplementedException("issue 7");
    internal static unsafe void cea(LockedHandle* e) => throw new NotImplementedException("issue 7");
    internal static unsafe void cnq(SharedTicket* e) => throw new NotImplementedException("issue 7");
    internal static unsafe void cnt(ChannelHandle* e) => throw new NotImplementedException("issue 7");
    internal static unsafe void cnz(EventSlot* e) => throw new NotImplementedException("issue 7");
    internal static unsafe void coc(QueueNode* e) => throw new NotImplementedException("issue 7");
    internal static unsafe void cof(TimerHandle* e) => throw new NotImplementedException("issue 7");
    internal static unsafe void coi(SignalHandle* e) => throw new NotImplementedException("issue 7");
    internal static unsafe void* CreateFileMappingA(void* hFile, _SECURITY_ATTRIBUTES* sa, uint protect, uint sizeHigh, uint sizeLow, sbyte* name) => throw new NotImplementedException("issue 7");
    internal static unsafe void* OpenFileMappingA(uint access, int inherit, sbyte* name) => throw new NotImplementedException("issue 7");
    internal static unsafe void* MapViewOfFile(void* mapping, uint access, uint offsetHigh, uint offsetLow, uint size) => throw new NotImplementedException("issue 7");
    internal static unsafe int FlushViewOfFile(void* view, uint size) => throw new NotImplementedException("issue 7");
    internal static unsafe int UnmapViewOfFile(void* view) => throw new NotImplementedException("issue 7");
    internal static unsafe uint dyg(void* handle, uint timeout) => throw new NotImplementedException("issue 7");
    internal static unsafe int dyh(void* handle) => throw new NotImplementedException("issue 7");
    internal static unsafe HINSTANCE__* GetModuleHandleA(sbyte* name) => throw new NotImplementedException("issue 7");
    internal static unsafe HINSTANCE__* LoadLibraryA(sbyte* name) => throw new NotImplementedException("issue 7");
    internal static unsafe void dhl(eo* e, int nNewSize, int nGrowBy) => throw new NotImplementedException("issue 7");
    internal static unsafe uint ReadArchiveBytes(CArchive* ar, void* p, uint n) => throw new NotImplementedException("issue 7");
    internal static unsafe void WriteArchiveBytes(CArchive* ar, void* p, uint n) => throw new NotImplementedException("issue 7");
    internal static unsafe uint ReadArchiveCount(CArchive* ar) => throw new NotImplementedException("issue 7");
    internal static unsafe void WriteArchiveCount(CArchive* ar, uint n) => throw new NotImplementedException("issue 7");
    internal static unsafe void AfxThrowArchiveException(int cause, sbyte* name) => throw new NotImplementedException("issue 7");
}
