// Stand-in declarations of the outside native types (MFC, Win32, ATL, the C++ standard library,
// the serial-port library): opaque blocks of the original 32-bit layout.
using System.Runtime.InteropServices;

/// <summary>
/// Each type here is a bare block of its 32-bit size with no fields or methods, unlike the MFC,
/// Win32 and ATL types it stands for.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CWnd { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CFrameWnd { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CView { }
[StructLayout(LayoutKind.Sequential, Size = 80)] internal struct CDocument { }
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CWinApp { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CObject { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CDC { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CPrintInfo { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct CArchive { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CDataExchange { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CRuntimeClass { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct AFX_MSGMAP { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct eo { }
[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct tagCREATESTRUCTA { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HWND__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HINSTANCE__ { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct _SECURITY_ATTRIBUTES { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot { }
namespace a
{
    [StructLayout(LayoutKind.Sequential, Size = 1024)] internal struct gh { }
    [StructLayout(LayoutKind.Sequential, Size = 256)] internal struct gl { }
}
namespace ATL
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct cd { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct he { [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct MatchGroup { } }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct hf { [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct INSTRUCTION { } }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct hi { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct hj { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct ic { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct id { }
}
namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct ce { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct cf { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct ea { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct hs { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct forward_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Nonscalar_ptr_iterator_tag { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Range_checked_iterator_tag { }
}
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct CSerial
{
    /// <summary>
    /// Only these members exist, unlike the serial library, whose enums also name each baud rate,
    /// data-bit count, event and error.
    /// </summary>
    internal enum EBaudrate { EBaudUnknown = -1 }
    internal enum EDataBits { EDataUnknown = -1 }
    internal enum EPort { EPortUnknownError = -1, EPortAvailable = 0, EPortNotAvailable = 1, EPortInUse = 2 }
    internal enum EEvent { EEventRecv = 1 }
    internal enum EError { }
}
[StructLayout(LayoutKind.Sequential, Size = 44)] internal struct CSerialEx { }
[StructLayout(LayoutKind.Sequential, Size = 56)] internal struct CSerialWnd { }
[StructLayout(LayoutKind.Sequential, Size = 56)] internal struct CSerialMFC { }
