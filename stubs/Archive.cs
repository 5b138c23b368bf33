// Stand-in for MFC's CArchive on a file (mode at +24, bit 1 set = loading; the file's handle at
// +28), its counts (here a DWORD), CArray<CWnd*>::SetSize, and the MFC exceptions that the
// program throws (CArchiveException, CMemoryException, CInvalidArgException).
using System;
using System.IO;
using System.Runtime.InteropServices;

internal sealed class CArchiveException : Exception
{
    internal readonly int Cause;

    internal CArchiveException(int cause) => Cause = cause;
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

    internal static unsafe void AfxThrowArchiveException(int cause, sbyte* name) => throw new CArchiveException(cause);

    /// <summary>A CArchive on the file at path: loading reads it, storing creates it.</summary>
    internal static unsafe CArchive* OpenArchive(string path, bool load)
    {
        CArchive* ar = (CArchive*)@new(32);
        *(int*)((nint)ar + 24) = load ? 1 : 0;
        *(int*)((nint)ar + 28) = NewHandle(load ? File.OpenRead(path) : File.Create(path));
        return ar;
    }

    internal static unsafe void CloseArchive(CArchive* ar)
    {
        CloseHandle(*(int*)((nint)ar + 28));
        free(ar);
    }

    private static unsafe Stream ArchiveFile(CArchive* ar) => HandleObject<Stream>(*(int*)((nint)ar + 28));

    /// <summary>Reads up to n bytes; fewer only where the file ends.</summary>
    internal static unsafe uint ReadArchiveBytes(CArchive* ar, void* p, uint n)
    {
        byte[] bytes = new BinaryReader(ArchiveFile(ar)).ReadBytes((int)n);
        Marshal.Copy(bytes, 0, (nint)p, bytes.Length);
        return (uint)bytes.Length;
    }

    internal static unsafe void WriteArchiveBytes(CArchive* ar, void* p, uint n)
    {
        using (var source = new UnmanagedMemoryStream((byte*)p, n))
        {
            source.CopyTo(ArchiveFile(ar));
        }
    }

    /// <summary>A file ending first is endOfFile (3).</summary>
    internal static unsafe uint ReadArchiveCount(CArchive* ar)
    {
        uint count;
        if (ReadArchiveBytes(ar, &count, 4) != 4)
        {
            AfxThrowArchiveException(3, null);
        }
        return count;
    }

    internal static unsafe void WriteArchiveCount(CArchive* ar, uint n) => WriteArchiveBytes(ar, &n, 4);

    /// <summary>CArray&lt;CWnd*&gt;::SetSize: +4 data, +8 size, +12 allocated (the only caller
    /// keeps the grow-by, so growth takes exactly the new size).</summary>
    internal static unsafe void SetSize(eo* e, int nNewSize, int nGrowBy)
    {
        int* a = (int*)e;
        if (nNewSize < 0)
        {
            AfxThrowInvalidArgException();
        }
        if (nNewSize > a[3])
        {
            int* data = nNewSize < 0x10000000 ? (int*)calloc((uint)nNewSize, 4) : null;
            if (data == null)
            {
                AfxThrowMemoryException();
            }
            Buffer.MemoryCopy((void*)(nint)a[1], data, nNewSize * 4L, a[2] * 4L);
            free(a[1]);
            a[1] = (int)data;
            a[3] = nNewSize;
        }
        else if (nNewSize > a[2])
        {
            MemZero((void*)(nint)(a[1] + a[2] * 4), (uint)(nNewSize - a[2]) * 4);
        }
        a[2] = nNewSize;
    }
}
