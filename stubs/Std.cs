// Stand-in for the C++ standard library containers of the original: std::string (28 bytes, the
// characters at +4, size +20, capacity +24) and vectors (first +12, last +16, end +20).
using System;

internal partial class Module1
{
    internal static unsafe string StdStr(std.basic_string* s) => Str(c_str(s));

    internal static unsafe void SetStdStr(std.basic_string* s, string value)
    {
        sbyte* chars = Sz(value);
        free(*(int*)((nint)s + 4));
        *(int*)((nint)s + 4) = (int)chars;
        *(int*)((nint)s + 20) = (int)strlen(chars);
        *(int*)((nint)s + 24) = *(int*)((nint)s + 20);
    }

    internal static unsafe void CopyConstruct(std.basic_string* target, std.basic_string* source)
    {
        *(int*)((nint)target + 4) = 0;
        SetStdStr(target, StdStr(source));
    }

    internal static unsafe void Destroy(std.basic_string* s)
    {
        free(*(int*)((nint)s + 4));
        *(int*)((nint)s + 4) = 0;
        *(int*)((nint)s + 20) = 0;
    }

    internal static unsafe sbyte* c_str(std.basic_string* s) => *(int*)((nint)s + 4) == 0 ? emptyChars : (sbyte*)(nint)(*(int*)((nint)s + 4));

    internal static unsafe uint size(std.basic_string* s) => (uint)(*(int*)((nint)s + 20));

    internal static unsafe void Assign(std.basic_string* target, std.basic_string* source)
    {
        if (target != source)
        {
            SetStdStr(target, StdStr(source));
        }
    }

    /// <summary>Allocates room for count elements of size bytes; false for none.</summary>
    private static unsafe bool Buy(void* v, uint count, int size)
    {
        if (count == 0)
        {
            return false;
        }
        // Unlike the standard library's vector, which throws a length error when the count exceeds
        // max_size, this stub has no upper bound check and multiplies count by the element size as
        // it stands. A count of zero gives false and leaves the three pointers untouched, as the
        // library's _Buy does.
        int first = (int)@new(count * (uint)size);
        *(int*)((nint)v + 12) = first;
        *(int*)((nint)v + 16) = first;
        *(int*)((nint)v + 20) = first + (int)count * size;
        return true;
    }

    internal static unsafe bool _Buy(std.ce* v, uint count) => Buy(v, count, 28);

    internal static unsafe bool _Buy(std.ea* v, uint count) => Buy(v, count, 4);

    internal static unsafe void clear(std.ce* v)
    {
        for (int i = *(int*)((nint)v + 12); i != *(int*)((nint)v + 16); i += 28)
        {
            Destroy((std.basic_string*)(nint)i);
        }
        *(int*)((nint)v + 16) = *(int*)((nint)v + 12);
    }

    internal static unsafe void clear(std.ea* v)
    {
        for (int i = *(int*)((nint)v + 12); i != *(int*)((nint)v + 16); i += 4)
        {
            Destroy((ATL.CStringT*)(nint)i);
        }
        *(int*)((nint)v + 16) = *(int*)((nint)v + 12);
    }

    internal static unsafe int _Ucopy(std.ce* v, int first, int last, int dest)
    {
        for (; first != last; first += 28, dest += 28)
        {
            CopyConstruct((std.basic_string*)(nint)dest, (std.basic_string*)(nint)first);
        }
        return dest;
    }

    internal static unsafe int _Ucopy(std.ea* v, int first, int last, int dest)
    {
        for (; first != last; first += 4, dest += 4)
        {
            CopyConstruct((ATL.CStringT*)(nint)dest, (ATL.CStringT*)(nint)first);
        }
        return dest;
    }

    internal static unsafe ATL.CStringT* CopyCStrings(ATL.CStringT* first, ATL.CStringT* last, ATL.CStringT* dest)
    {
        for (; first != last; first++, dest++)
        {
            Assign(dest, first);
        }
        return dest;
    }

    /// <summary>The INI section's destructor: its three vectors of strings, last first.</summary>
    internal static unsafe void Destroy(CIniFile.section* section)
    {
        for (int part = 48; part >= 0; part -= 24)
        {
            std.ce* v = (std.ce*)((nint)section + part);
            clear(v);
            delete(*(int*)((nint)v + 12));
            *(int*)((nint)v + 12) = *(int*)((nint)v + 16) = *(int*)((nint)v + 20) = 0;
        }
    }
}
