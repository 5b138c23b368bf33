// The program's CWSocket (16 bytes: +0 vtable, unused here; +4 socket handle, -1 for none; +8
// the shared count that dbi makes; +12 connected) and CWSocketClient (the same block), the
// members that the first commit calls and does not hold.
using System;

namespace Seas
{
    /// <summary>What CWSocket throws (dbh): the WSA error code. The 12-byte native object of
    /// the same name (src/Types.cs, dbz) keeps the global name.</summary>
    internal sealed class CWSocketException : Exception
    {
        internal readonly int Error;

        internal CWSocketException(int error) : base("socket error " + error)
        {
            Error = error;
        }
    }
}

internal partial class Module1
{
    internal static unsafe void CWSocketInit(CWSocket* e)
    {
        MemZero(e, 16);
        *(int*)((nint)e + 4) = -1;
    }

    internal static unsafe void CWSocketClientInit(CWSocketClient* e) => CWSocketInit((CWSocket*)e);

    /// <summary>Connects the socket that dbi made to host and port; throws through dbh on failure.</summary>
    internal static unsafe void CWSocketClientConnect(CWSocketClient* e, string host, int port)
    {
        if (connect((uint)(*(int*)((nint)e + 4)), host, port) != 0)
        {
            dbh(0);
        }
        *(int*)((nint)e + 12) = 1;
    }

    /// <summary>Throws the error nError, or the last error when nError is 0.</summary>
    internal static void dbh(int nError) => throw new Seas.CWSocketException(nError != 0 ? nError : (int)GetLastError());

    /// <summary>CWSocket's destructor: closes the socket, then releases the shared count.</summary>
    internal static unsafe void dbl(CWSocket* e)
    {
        dbm(e);
        int* count = (int*)(nint)(*(int*)((nint)e + 8));
        if (count != null && --*count == 0)
        {
            free(count);
        }
        *(int*)((nint)e + 8) = 0;
    }
}
