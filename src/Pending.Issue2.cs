// Members not written yet, each throwing until its issue is resolved.
using System;

internal partial class Module1
{
    internal static void AfxThrowMemoryException() => throw new NotImplementedException("issue 2");
    internal static void AfxThrowInvalidArgException() => throw new NotImplementedException("issue 2");
}
