// Members not written yet, each throwing until its issue is resolved.
using System;

internal partial class Module1
{
    internal static unsafe void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl) => throw new NotImplementedException("issue 2");
    internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, ATL.TextHandle* value) => throw new NotImplementedException("issue 2");
    internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, int* value) => throw new NotImplementedException("issue 2");
    internal static unsafe void DDX_Check(CDataExchange* pDX, int nIDC, int* value) => throw new NotImplementedException("issue 2");
    internal static unsafe void DDX_Radio(CDataExchange* pDX, int nIDC, int* value) => throw new NotImplementedException("issue 2");
    internal static unsafe int dpv(CWnd* e, int bEnable) => throw new NotImplementedException("issue 2");
    internal static unsafe int dpw(CWnd* e, int bSaveAndValidate) => throw new NotImplementedException("issue 2");
    internal static unsafe void dpx(CWnd* e) => throw new NotImplementedException("issue 2");
    internal static unsafe CWnd* drm(CWnd* e, int nID) => throw new NotImplementedException("issue 2");
    internal static unsafe CWnd* chj(int hWnd, int nID, int bOnlyPerm) => throw new NotImplementedException("issue 2");
    internal static int KillTimer(int hWnd, uint nIDEvent) => throw new NotImplementedException("issue 2");
    internal static int GetSystemMetrics(int nIndex) => throw new NotImplementedException("issue 2");
    internal static unsafe int dsx(CFrameWnd* e, tagCREATESTRUCTA* cs) => throw new NotImplementedException("issue 2");
    internal static unsafe int dxb(CView* e, tagCREATESTRUCTA* cs) => throw new NotImplementedException("issue 2");
    internal static unsafe CRuntimeClass* drs() => throw new NotImplementedException("issue 2");
    internal static unsafe CRuntimeClass* dwf() => throw new NotImplementedException("issue 2");
    internal static unsafe CRuntimeClass* duv() => throw new NotImplementedException("issue 2");
    internal static unsafe CRuntimeClass* doo() => throw new NotImplementedException("issue 2");
    internal static unsafe CRuntimeClass* dxq() => throw new NotImplementedException("issue 2");
    internal static unsafe CRuntimeClass* GetSeasBaseRuntimeClass() => throw new NotImplementedException("issue 2");
    internal static unsafe CRuntimeClass* GetSerialClassInfo() => throw new NotImplementedException("issue 2");
    internal static unsafe int duk(CWinApp* e, int lCount) => throw new NotImplementedException("issue 2");
    internal static unsafe void dvc(CDocument* e) => throw new NotImplementedException("issue 2");
    internal static unsafe int dvd(CDocument* e) => throw new NotImplementedException("issue 2");
    internal static unsafe void dvg(CDocument* e) => throw new NotImplementedException("issue 2");
    internal static unsafe int dwh(CView* e, CPrintInfo* pInfo) => throw new NotImplementedException("issue 2");
    internal static unsafe int InitializeWindow(CWnd* e) => throw new NotImplementedException("issue 2");
    internal static unsafe int SendWindowMessage(CWnd* e, uint dwRemove, uint dwAdd, uint nFlags) => throw new NotImplementedException("issue 2");
    internal static int PostMessageA(int hWnd, uint msg, uint wParam, int lParam) => throw new NotImplementedException("issue 2");
    internal static unsafe int PostMessageA(HWND__* hWnd, uint msg, uint wParam, int lParam) => throw new NotImplementedException("issue 2");
    internal static unsafe int SendMessageA(HWND__* hWnd, uint msg, uint wParam, int lParam) => throw new NotImplementedException("issue 2");
    internal static unsafe AFX_MSGMAP* cho() => throw new NotImplementedException("issue 2");
    internal static unsafe AFX_MSGMAP* csf() => throw new NotImplementedException("issue 2");
    internal static unsafe AFX_MSGMAP* dgd() => throw new NotImplementedException("issue 2");
    internal static unsafe AFX_MSGMAP* dgz() => throw new NotImplementedException("issue 2");
    internal static unsafe CSeasTransceiverInterfaceDoc* cjj(CSeasTransceiverInterfaceDoc* e) => throw new NotImplementedException("issue 2");
    internal static unsafe CSeasTransceiverInterfaceView* csg(CSeasTransceiverInterfaceView* e) => throw new NotImplementedException("issue 2");
    internal static unsafe CSeasStatusBar* dgg(CSeasStatusBar* e) => throw new NotImplementedException("issue 2");
    internal static unsafe int ctn(CAmverSeasApp* e) => throw new NotImplementedException("issue 2");
    internal static unsafe void btm(void* p) => throw new NotImplementedException("issue 2");
    internal static unsafe void btm(CSeasTransceiverInterfaceDoc* p) => throw new NotImplementedException("issue 2");
    internal static unsafe void css(CSeasTransceiverInterfaceView* e) => throw new NotImplementedException("issue 2");
    internal const uint WM_SERIAL = 0x8001;
    internal static unsafe CSeasTransceiverInterfaceDoc* theDocument;
    internal static string messageText;
    internal static void SetMessageText(string text) => messageText = text;
}
