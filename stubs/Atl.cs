// Stand-in for ATL and the C++/CLI runtime: CString (a 4-byte pointer to its characters in the
// heap, 0 for empty), the CAtlArray element helpers, the match context's push, AtlThrow and
// gcroot<String^>.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private static int emptyBlock;

    private static unsafe sbyte* emptyChars => (sbyte*)(nint)(emptyBlock != 0 ? emptyBlock : (emptyBlock = (int)@new(4)));

    internal static unsafe string CStr(ATL.CStringT* s) => Str(GetString((ATL.cd*)s));

    internal static unsafe void SetCStr(ATL.CStringT* s, string value)
    {
        int old = *(int*)s;
        *(int*)s = string.IsNullOrEmpty(value) ? 0 : (int)Sz(value);
        free(old);
    }

    internal static unsafe void CopyConstruct(ATL.CStringT* target, ATL.CStringT* source)
    {
        *(int*)target = 0;
        Assign(target, source);
    }

    internal static unsafe void Destroy(ATL.CStringT* s)
    {
        free(*(int*)s);
        *(int*)s = 0;
    }

    internal static unsafe void Assign(ATL.CStringT* target, ATL.CStringT* source)
    {
        if (target != source)
        {
            SetCStr(target, CStr(source));
        }
    }

    internal static unsafe sbyte* GetString(ATL.cd* s) => *(int*)s == 0 ? emptyChars : (sbyte*)(nint)(*(int*)s);

    internal static unsafe int GetString(int s) => (int)GetString((ATL.cd*)(nint)s);

    internal static unsafe bool IsEmpty(ATL.cd* s) => *GetString(s) == 0;

    internal static unsafe bool IsEmpty(int s) => IsEmpty((ATL.cd*)(nint)s);

    /// <summary>
    /// ATL's GetBuffer first makes the buffer the string's own and writable; this one returns the
    /// current characters as they are, which for an empty string is the shared zeroed block.
    /// </summary>
    internal static unsafe sbyte* GetBuffer(ATL.cd* s) => GetString(s);

    internal static unsafe int Compare(ATL.CStringT* s, sbyte* other) => string.CompareOrdinal(CStr(s), Str(other));

    internal static unsafe void ConstructPointers(int first, uint count) => MemZero((void*)(nint)first, count * 4);

    internal static unsafe void ConstructInstructions(int first, uint count) => MemZero((void*)(nint)first, count * 8);

    internal static void AtlThrow(int hr) => throw new COMException("AtlThrow", hr);

    internal static void dkw(int block) => free(block);

    /// <summary>The match context's Push(void*): its stack is a CAtlArray of pointers (ic) at +0.</summary>
    internal static unsafe int Push(ATL.he* e, void* p)
    {
        uint count = *(uint*)((nint)e + 4);
        if (!SetCount((ATL.ic*)e, count + 1, -1))
        {
            return 0;
        }
        ((int*)*(int*)e)[count] = (int)p;
        return 1;
    }

    internal static unsafe void GcNew(gcroot* root, object value) => *(int*)root = (int)GCHandle.ToIntPtr(GCHandle.Alloc(value));

    internal static unsafe string Target(gcroot* root) => (string)GCHandle.FromIntPtr((nint)(*(int*)root)).Target;

    internal static unsafe void Assign(gcroot* root, string value)
    {
        GCHandle handle = GCHandle.FromIntPtr((nint)(*(int*)root));
        handle.Target = value;
    }
}
