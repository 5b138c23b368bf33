// Stand-in for ATL and the C++/CLI runtime: CString (a 4-byte pointer to its characters in the
// heap, 0 for empty), the CAtlArray element helpers, the match context's push, AtlThrow and
// gcroot<String^>.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private static int emptyBlock;

    private static unsafe sbyte* emptyChars => (sbyte*)(nint)(emptyBlock != 0 ? emptyBlock : (emptyBlock = (int)@new(4)));

    internal static unsafe string CStr(ATL.CStringT* s) => Str(dlw((ATL.cd*)s));

    internal static unsafe void SetCStr(ATL.CStringT* s, string value)
    {
        int old = *(int*)s;
        *(int*)s = string.IsNullOrEmpty(value) ? 0 : (int)Sz(value);
        free(old);
    }

    internal static unsafe void dlf(ATL.CStringT* target, ATL.CStringT* source)
    {
        *(int*)target = 0;
        dlh(target, source);
    }

    internal static unsafe void dlg(ATL.CStringT* s)
    {
        free(*(int*)s);
        *(int*)s = 0;
    }

    internal static unsafe void dlh(ATL.CStringT* target, ATL.CStringT* source)
    {
        if (target != source)
        {
            SetCStr(target, CStr(source));
        }
    }

    internal static unsafe sbyte* dlw(ATL.cd* s) => *(int*)s == 0 ? emptyChars : (sbyte*)(nint)(*(int*)s);

    internal static unsafe int dlw(int s) => (int)dlw((ATL.cd*)(nint)s);

    internal static unsafe bool dlz(ATL.cd* s) => *dlw(s) == 0;

    internal static unsafe bool dlz(int s) => dlz((ATL.cd*)(nint)s);

    internal static unsafe sbyte* GetBuffer(ATL.cd* s) => dlw(s);

    internal static unsafe int dmd(ATL.CStringT* s, sbyte* other) => string.CompareOrdinal(CStr(s), Str(other));

    internal static unsafe void crl(int first, uint count) => MemZero((void*)(nint)first, count * 4);

    internal static unsafe void crn(int first, uint count) => MemZero((void*)(nint)first, count * 8);

    internal static void bsn(int hr) => throw new COMException("AtlThrow", hr);

    internal static void dkw(int block) => free(block);

    /// <summary>The match context's Push(void*): its stack is a CAtlArray of pointers (ic) at +0.</summary>
    internal static unsafe int cvi(ATL.he* e, void* p)
    {
        uint count = *(uint*)((nint)e + 4);
        if (!crf((ATL.ic*)e, count + 1, -1))
        {
            return 0;
        }
        ((int*)*(int*)e)[count] = (int)p;
        return 1;
    }

    internal static unsafe void GcNew(d* root, object value) => *(int*)root = (int)GCHandle.ToIntPtr(GCHandle.Alloc(value));

    internal static unsafe string brp(d* root) => (string)GCHandle.FromIntPtr((nint)(*(int*)root)).Target;

    internal static unsafe void bro(d* root, string value)
    {
        GCHandle handle = GCHandle.FromIntPtr((nint)(*(int*)root));
        handle.Target = value;
    }
}
