// Stand-in for MFC's CArchive on a file (mode at +24, bit 1 set = loading; the file's handle at
// +28), its count encoding, CArray<CWnd*>::SetSize, and the MFC exceptions that the program
// throws (CArchiveException, CMemoryException, CInvalidArgException).
using System;
using System.IO;
using System.Runtime.InteropServices;

internal sealed class CArchiveException : Exception
{
    internal readonly int Cause;

    internal CArchiveException(int cause, string file) : base("archive exception " + cause + " " + file) => Cause = cause;
}

internal sealed class CMemoryException : Exception
{
}

internal sealed class CInvalidArgException : Exception
{
}

internal partial class Module1
{
    internal static void AfxThrowMemoryException() => throw new CMemoryException();

    internal static void AfxThrowInvalidArgException() => throw new CInvalidArgException();

    internal static unsafe void AfxThrowArchiveException(int cause, sbyte* name) => throw new CArchiveException(cause, Str(name));

    /// <summary>A CArchive on the file at path: loading reads it, storing creates it.</summary>
    internal static unsafe CArchive* OpenArchive(string path, bool load)
    {
        CArchive* ar = (CArchive*)@new(32);
        *(int*)((nint)ar + 24) = load ? 1 : 0;
        *(int*)((nint)ar + 28) = NewHandle(load ? File.OpenRead(path) : File.Create(path));
        return ar;
    }

    /// <summary>Closes the archive's file and frees the archive.</summary>
    internal static unsafe void CloseArchive(CArchive* ar)
    {
        CloseHandle(*(int*)((nint)ar + 28));
        free(ar);
    }

    private static unsafe Stream ArchiveFile(CArchive* ar) => HandleObject<Stream>(*(int*)((nint)ar + 28));

    /// <summary>Reads up to n bytes; fewer only where the file ends.</summary>
    internal static unsafe uint ReadArchiveBytes(CArchive* ar, void* p, uint n)
    {
        var buffer = new byte[4096];
        uint done = 0;
        int got = 1;
        while (done < n && got > 0)
        {
            got = ArchiveFile(ar).Read(buffer, 0, (int)Math.Min(4096u, n - done));
            Marshal.Copy(buffer, 0, (nint)p + (nint)done, got);
            done += (uint)got;
        }
        return done;
    }

    internal static unsafe void WriteArchiveBytes(CArchive* ar, void* p, uint n)
    {
        using (var source = new UnmanagedMemoryStream((byte*)p, n))
        {
            source.CopyTo(ArchiveFile(ar));
        }
    }

    /// <summary>A WORD, or 0xFFFF then a DWORD; a file ending first is endOfFile (3).</summary>
    internal static unsafe uint ReadArchiveCount(CArchive* ar)
    {
        uint count = 0;
        if (ReadArchiveBytes(ar, &count, 2) != 2 || count == 0xFFFF && ReadArchiveBytes(ar, &count, 4) != 4)
        {
            AfxThrowArchiveException(3, null);
        }
        return count;
    }

    internal static unsafe void WriteArchiveCount(CArchive* ar, uint n)
    {
        uint word = n < 0xFFFF ? n : 0xFFFF;
        WriteArchiveBytes(ar, &word, 2);
        if (word == 0xFFFF)
        {
            WriteArchiveBytes(ar, &n, 4);
        }
    }

    /// <summary>CArray&lt;CWnd*&gt;::SetSize: +4 data, +8 size, +12 allocated, +16 grow-by (kept
    /// when nGrowBy is -1). Growth takes grow-by, or with 0 one eighth of the size within 4..1024.</summary>
    internal static unsafe void dhl(eo* e, int nNewSize, int nGrowBy)
    {
        int* a = (int*)e;
        if (nNewSize < 0)
        {
            AfxThrowInvalidArgException();
        }
        if (nGrowBy >= 0)
        {
            a[4] = nGrowBy;
        }
        if (nNewSize == 0)
        {
            free(a[1]);
            a[1] = a[3] = 0;
        }
        else if (nNewSize > a[3])
        {
            int step = a[4] != 0 ? a[4] : Math.Min(1024, Math.Max(4, a[2] / 8));
            int max = a[1] == 0 ? Math.Max(nNewSize, a[4]) : Math.Max(nNewSize, a[3] + step);
            int* data = max < 0x10000000 ? (int*)calloc((uint)max, 4) : null;
            if (data == null)
            {
                AfxThrowMemoryException();
            }
            Buffer.MemoryCopy((void*)(nint)a[1], data, max * 4L, a[2] * 4L);
            free(a[1]);
            a[1] = (int)data;
            a[3] = max;
        }
        else if (nNewSize > a[2])
        {
            MemZero((void*)(nint)(a[1] + a[2] * 4), (uint)(nNewSize - a[2]) * 4);
        }
        a[2] = nNewSize;
    }
}
