/*
 * Low-level helpers that work on native objects through raw pointers, reading and writing their
 * fields at fixed byte offsets from the pointer e. They cover several areas: growable element
 * buffers, where GrowBuffer sizes a buffer and RelocateElements moves the old contents into it;
 * view and dialog glue that forwards to base MFC routines; a current-user registry write; and a
 * named shared-memory block whose Create, Open and Close all run under the mutex handle stored at
 * +48. They also handle TCP socket setup and teardown, and member-by-member copies of GPS records,
 * serial-port settings and string sequences. The copy routines share one pattern: skip
 * self-assignment where it is checked, assign each string through Assign, then copy plain ints
 * directly.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

internal partial class Module1
{
	/// <summary>
	/// Grows the buffer described by the header at e so it holds at least nNewSize 4-byte elements.
	/// The header fields are +0 (buffer pointer), +4 (elements in use), +8 (elements allocated) and
	/// +12 (grow-by step). Returns true when no growth is needed or allocation succeeds, and false
	/// when calloc fails; in the growth branch a failure leaves the old buffer and +8 untouched.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GrowBuffer(ATL.ic* e, uint nNewSize)
	{
		uint allocated = (uint)(*(int*)((nint)e + 8));
		if (nNewSize > allocated)
		{
			// No buffer yet: allocate max(grow-by, request) zeroed elements, so grow-by 16 and a
			// request of 3 give 16. The pointer is stored before the null check, so on failure +0
			// holds null and +8 keeps its old value.
			if (*(int*)e == 0)
			{
				uint growBy = (uint)(*(int*)((nint)e + 12));
				uint newSize;
				if (growBy > nNewSize)
				{
					newSize = growBy;
				}
				else
				{
					newSize = nNewSize;
				}
				void* buffer = calloc(newSize, 4u);
				*(int*)e = (int)buffer;
				if (buffer == null)
				{
					return false;
				}
				*(int*)((nint)e + 8) = (int)newSize;
			}
			else
			{
				uint step = (uint)(*(int*)((nint)e + 12));
				// With grow-by zero the step is one eighth of the used count clamped to 4..1024.
				// Used 100 gives 12, so allocated 100 and request 101 grow to 112; used 16 gives
				// 2, raised to 4; used 10000 gives 1250, cut to 1024. The request wins when it
				// exceeds allocated plus step.
				if (step == 0)
				{
					uint eighth = (uint)(*(int*)((nint)e + 4)) >> 3;
					step = eighth < 4 ? 4u : eighth > 1024 ? 1024u : eighth;
				}
				uint grown = step + allocated;
				uint newSize;
				if (nNewSize < grown)
				{
					newSize = grown;
				}
				else
				{
					newSize = nNewSize;
				}
				void** buffer = (void**)calloc(newSize, 4u);
				if (buffer == null)
				{
					return false;
				}
				// Only the used count (+4) of elements is copied into the zeroed new buffer, then
				// the old buffer is freed and replaced; the used count itself does not change.
				RelocateElements(buffer, (void**)(*(int*)e), (uint)(*(int*)((nint)e + 4)));
				free((void*)(*(int*)e));
				*(int*)e = (int)buffer;
				*(int*)((nint)e + 8) = (int)newSize;
			}
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GrowBuffer(ATL.id* e, uint nNewSize)
	{
		// Same growth rule as GrowBuffer, for 8-byte elements: the first buffer takes max(grow-by,
		// request), and later growth steps by one eighth of the used count, clamped to 4..1024,
		// when grow-by is zero.
		uint allocated = (uint)(*(int*)((nint)e + 8));
		if (nNewSize > allocated)
		{
			if (*(int*)e == 0)
			{
				uint growBy = (uint)(*(int*)((nint)e + 12));
				uint newSize;
				if (growBy > nNewSize)
				{
					newSize = growBy;
				}
				else
				{
					newSize = nNewSize;
				}
				void* buffer = calloc(newSize, 8u);
				*(int*)e = (int)buffer;
				if (buffer == null)
				{
					return false;
				}
				*(int*)((nint)e + 8) = (int)newSize;
			}
			else
			{
				uint step = (uint)(*(int*)((nint)e + 12));
				if (step == 0)
				{
					uint eighth = (uint)(*(int*)((nint)e + 4)) >> 3;
					step = eighth < 4 ? 4u : eighth > 1024 ? 1024u : eighth;
				}
				uint grown = step + allocated;
				uint newSize;
				if (nNewSize < grown)
				{
					newSize = grown;
				}
				else
				{
					newSize = nNewSize;
				}
				ATL.hf.INSTRUCTION* buffer = (ATL.hf.INSTRUCTION*)calloc(newSize, 8u);
				if (buffer == null)
				{
					return false;
				}
				RelocateElements(buffer, (ATL.hf.INSTRUCTION*)(*(int*)e), (uint)(*(int*)((nint)e + 4)));
				free((void*)(*(int*)e));
				*(int*)e = (int)buffer;
				*(int*)((nint)e + 8) = (int)newSize;
			}
		}
		return true;
	}

	/// <summary>
	/// Copies nElements 4-byte elements with memmove_s, passing the same byte count as both
	/// destination size and count, so the destination must hold at least that many bytes; nElements
	/// 3 moves 12 bytes. A result of 0 or 80 counts as success, 12 raises AfxThrowMemoryException,
	/// and any other result raises an invalid-argument exception.
	/// </summary>
	internal unsafe static void RelocateElements(void** pDest, void** pSrc, uint nElements)
	{
		uint size = nElements * 4u;
		switch (memmove_s(pDest, size, pSrc, size))
		{
		case 0:
		case 80:
			break;
		case 12:
			AfxThrowMemoryException();
			break;
		default:
			AfxThrowInvalidArgException();
			break;
		}
	}

	/// <summary>
	/// The 8-byte counterpart of the routine above: nElements 3 moves 24 bytes, with the same
	/// handling of memmove_s results.
	/// </summary>
	internal unsafe static void RelocateElements(ATL.hf.INSTRUCTION* pDest, ATL.hf.INSTRUCTION* pSrc, uint nElements)
	{
		uint size = nElements * 8u;
		switch (memmove_s(pDest, size, pSrc, size))
		{
		case 0:
		case 80:
			break;
		case 12:
			AfxThrowMemoryException();
			break;
		default:
			AfxThrowInvalidArgException();
			break;
		}
	}

	/// <summary>
	/// Posts rather than sends the message to the window handle stored at +32 of e, so it returns
	/// once the message is queued; the result is PostMessageA's.
	/// </summary>
	internal unsafe static int PostMessage(CWnd* e, uint message, uint wParam, int lParam)
	{
		return PostMessageA(*(int*)((nint)e + 32), message, wParam, lParam);
	}

	/// <summary>
	/// Allocates 5772 bytes and runs the view constructor on them; a null allocation yields null
	/// without construction. If the constructor throws, the unwind helper releases the allocation
	/// through delete before rethrowing, so no partly built view leaks.
	/// </summary>
	internal unsafe static CObject* CreateView()
	{
		CSeasTransceiverInterfaceView* view = (CSeasTransceiverInterfaceView*)@new(5772u);
		CSeasTransceiverInterfaceView* result;
		try
		{
			if (view != null)
			{
				result = CSeasTransceiverInterfaceView(view);
			}
			else
			{
				result = null;
			}
		}
		catch
		{
			___CxxCallUnwindDelDtor(&delete, view);
			throw;
		}
		return (CObject*)result;
	}

	internal unsafe static CRuntimeClass* GetViewBaseClass()
	{
		return ViewClass();
	}

	internal unsafe static AFX_MSGMAP* GetMessageMap(CSeasTransceiverInterfaceView* e)
	{
		return ViewMessageMap();
	}

	/// <summary>
	/// Forwards unchanged to the CView version, so creation settings stay as the base class sets
	/// them.
	/// </summary>
	internal unsafe static int PreCreateWindow(CSeasTransceiverInterfaceView* e, tagCREATESTRUCTA* cs)
	{
		return PreCreateWindow((CView*)e, cs);
	}

	internal unsafe static void OnDraw(CSeasTransceiverInterfaceView* e, CDC* pDC)
	{
	}

	/// <summary>
	/// Uses the framework's default print preparation, whose result decides whether printing goes
	/// ahead.
	/// </summary>
	internal unsafe static int OnPreparePrinting(CSeasTransceiverInterfaceView* e, CPrintInfo* pInfo)
	{
		return DoPreparePrinting((CView*)e, pInfo);
	}

	internal unsafe static void OnBeginPrinting(CSeasTransceiverInterfaceView* e, CDC* pDC, CPrintInfo* pInfo)
	{
	}

	internal unsafe static void OnEndPrinting(CSeasTransceiverInterfaceView* e, CDC* pDC, CPrintInfo* pInfo)
	{
	}

	/// <summary>
	/// Every update notification, whatever its sender or hint, is handled the same way by passing
	/// only the view to UpdateFromDocument.
	/// </summary>
	internal unsafe static void OnUpdate(CSeasTransceiverInterfaceView* e, CView* pSender, int lHint, CObject* pHint)
	{
		UpdateFromDocument(e);
	}

	/// <summary>
	/// Binds three control IDs: 1042, 1497 and 1498. For each one, the control object is bound
	/// before the text string 84 bytes after it; for 1042 the control is at +116 and the text at
	/// +200.
	/// </summary>
	internal unsafe static void DoDataExchange(CAboutDlg* e, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1042, (CWnd*)((nint)e + 116));
		DDX_Text(pDX, 1042, (ATL.CStringT*)((nint)e + 200));
		DDX_Control(pDX, 1497, (CWnd*)((nint)e + 204));
		DDX_Text(pDX, 1497, (ATL.CStringT*)((nint)e + 288));
		DDX_Control(pDX, 1498, (CWnd*)((nint)e + 292));
		DDX_Text(pDX, 1498, (ATL.CStringT*)((nint)e + 376));
	}

	internal unsafe static CRuntimeClass* GetApplicationExceptionBaseClass()
	{
		return ExceptionClass();
	}

	/// <summary>
	/// Only the string member at +8 is released here.
	/// </summary>
	internal unsafe static void Destroy(CApplicationException* e)
	{
		Destroy((ATL.CStringT*)((nint)e + 8));
	}

	/// <summary>
	/// Opens, writable, the HKEY_CURRENT_USER subkey whose path comes from the managed reference at
	/// +12 of e, then writes name and value. The key is closed in finally on both success and
	/// failure, and a null key is skipped there.
	/// </summary>
	internal unsafe static void SetValue(CCurrentUserRegistry* e, string name, object value)
	{
		RegistryKey registryKey = null;
		try
		{
			// OpenSubKey returns null when the key does not exist, so the next line then throws
			// NullReferenceException, which is rethrown.
			registryKey = Registry.CurrentUser.OpenSubKey(Target((gcroot*)((nint)e + 12)), true);
			registryKey.SetValue(name, value);
		}
		catch (Exception ex)
		{
			throw ex;
		}
		finally
		{
			(registryKey as IDisposable)?.Dispose();
		}
	}

	/// <summary>
	/// lpData is used as an address: the string object 12 bytes past it is read, and only a
	/// non-empty one is sent to hwnd as message 1126 with wParam 1. Any uMsg other than 1 does
	/// nothing, and 0 is returned in every case.
	/// </summary>
	internal unsafe static int BrowseCallbackProc(HWND__* hwnd, uint uMsg, int lParam, int lpData)
	{
		if (uMsg == 1u)
		{
			int initialFolder = lpData + 12;
			if (!IsEmpty(initialFolder))
			{
				SendMessageA(hwnd, 1126u, 1u, GetString(initialFolder));
			}
		}
		return 0;
	}

	internal unsafe static int Strncmp(sbyte* szLeft, sbyte* szRight, uint nCount)
	{
		return strncmp(szLeft, szRight, nCount);
	}

	/// <summary>
	/// Case-insensitive counterpart of Strncmp; both compare at most nCount characters and return
	/// negative, zero or positive as the C runtime functions do.
	/// </summary>
	internal unsafe static int Strnicmp(sbyte* szLeft, sbyte* szRight, uint nCount)
	{
		return _strnicmp(szLeft, szRight, nCount);
	}

	/// <summary>
	/// Reads the null-terminated byte string that szInput points to, so szInput must point at a
	/// valid pointer. The pattern is compiled on every call, and an invalid sPat makes the Regex
	/// constructor throw ArgumentException before any match.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsMatch(sbyte** szInput, string sPat)
	{
		string input = new string(*szInput);
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(sPat);
		bool result = regex.IsMatch(input);
		(regex as IDisposable)?.Dispose();
		return result;
	}

	/// <summary>
	/// n is handed over as the pointer value itself, not as the address of a number.
	/// </summary>
	internal unsafe static int Push(ATL.he* e, uint n)
	{
		return Push(e, (void*)n);
	}

	/// <summary>
	/// Returns the pointer kept in the first 4 bytes of e, reinterpreted as a match-group array,
	/// with no null check.
	/// </summary>
	internal unsafe static ATL.he.MatchGroup* GetMatchGroups(ATL.hj* e)
	{
		return (ATL.he.MatchGroup*)(*(int*)e);
	}

	/// <summary>
	/// Writes the string true under the value name close through SetValue, so a missing registry
	/// key makes this throw as well.
	/// </summary>
	internal unsafe static void RequestClose(CIridiumFtpRegistry* e)
	{
		SetValue((CCurrentUserRegistry*)e, "close", "true");
	}

	/// <summary>
	/// Copies the sequence _Right into e; both keep first, last and end-of-storage pointers at +12,
	/// +16 and +20, with 4-byte elements. Self-assignment does nothing and an empty source just
	/// clears e. Otherwise one of three cases is chosen by comparing the source count with e's
	/// count and capacity.
	/// </summary>
	internal unsafe static std.ea* Assign(std.ea* e, std.ea* _Right)
	{
		if (e != _Right)
		{
			int rightFirst = *(int*)((nint)_Right + 12);
			int rightLast = *(int*)((nint)_Right + 16);
			// Subtraction binds tighter than >> in C#, so this is (last - first) / 4, the element
			// count.
			int rightCount = rightLast - rightFirst >> 2;
			if (rightCount == 0)
			{
				clear(e);
			}
			else
			{
				int last = *(int*)((nint)e + 16);
				int first = *(int*)((nint)e + 12);
				int count = last - first >> 2;
				// Source fits in the live elements: assign over them, destroy the surplus and move
				// last. With 5 live and 3 incoming, elements 0..2 are assigned, 3 and 4 are
				// destroyed, and last becomes first + 12.
				if ((uint)rightCount <= (uint)count)
				{
					ATL.CStringT* newLast = CopyCStrings((ATL.CStringT*)rightFirst, (ATL.CStringT*)rightLast, (ATL.CStringT*)first);
					ATL.CStringT* oldLast = (ATL.CStringT*)(*(int*)((nint)e + 16));
					ATL.CStringT* item = newLast;
					if (newLast != oldLast)
					{
						do
						{
							Destroy(item);
							item = (ATL.CStringT*)((nint)item + 4);
						}
						while (item != oldLast);
					}
					*(int*)((nint)e + 16) = (*(int*)((nint)_Right + 16) - *(int*)((nint)_Right + 12) >> 2) * 4 + *(int*)((nint)e + 12);
				}
				else
				{
					int capacity;
					if (first == 0)
					{
						capacity = 0;
					}
					else
					{
						capacity = *(int*)((nint)e + 20) - first >> 2;
					}
					// Source fits in spare capacity: the first count elements are assigned over
					// live ones and _Ucopy constructs the rest into raw storage past last. With 2
					// live, capacity 8 and 5 incoming, 2 are assigned and 3 constructed.
					if ((uint)rightCount <= (uint)capacity)
					{
						int source = *(int*)((nint)_Right + 12);
						int sourceMiddle = count * 4 + source;
						CopyCStrings((ATL.CStringT*)source, (ATL.CStringT*)sourceMiddle, (ATL.CStringT*)first);
						*(int*)((nint)e + 16) = _Ucopy(e, sourceMiddle, *(int*)((nint)_Right + 16), *(int*)((nint)e + 16));
					}
					else
					{
						// Not enough capacity: every live element is destroyed and the storage
						// freed, then _Buy reserves room for exactly the source count and _Ucopy
						// constructs all of them.
						if (first != 0)
						{
							ATL.CStringT* end = (ATL.CStringT*)last;
							ATL.CStringT* current = (ATL.CStringT*)first;
							if (current != end)
							{
								do
								{
									Destroy(current);
									current = (ATL.CStringT*)((nint)current + 4);
								}
								while (current != end);
							}
							delete(*(int*)((nint)e + 12));
						}
						uint newCount = (uint)(*(int*)((nint)_Right + 16) - *(int*)((nint)_Right + 12) >> 2);
						if (_Buy(e, newCount))
						{
							*(int*)((nint)e + 16) = _Ucopy(e, *(int*)((nint)_Right + 12), *(int*)((nint)_Right + 16), *(int*)((nint)e + 12));
						}
					}
				}
			}
		}
		return e;
	}

	/// <summary>
	/// Creates a named mapping backed by the paging file (file handle -1), using the size at +20
	/// and the name at +28, and maps a view of that whole size. Results go to handle +12, view +16,
	/// read-only flag +24, error +40 and success flag +36. The mutex at +48 is held for the whole
	/// call with no timeout, so Create, Open and Close on one object wait for each other.
	/// </summary>
	internal unsafe static void Create(CSharedMemory* e, int bReadOnly)
	{
		WaitForSingleObject((void*)(*(int*)((nint)e + 48)), uint.MaxValue);
		*(int*)((nint)e + 40) = 0;
		*(int*)((nint)e + 24) = bReadOnly;
		uint protect;
		// Only the value 1 selects read-only; any other value, including 2, takes the writable
		// protection.
		if (bReadOnly == 1)
		{
			protect = 2u;
		}
		else
		{
			protect = 4u;
		}
		void* mapping = CreateFileMappingA((void*)(-1), null, protect, 0u, (uint)(*(int*)((nint)e + 20)), GetString((ATL.cd*)((nint)e + 28)));
		*(int*)((nint)e + 12) = (int)mapping;
		// Last error 183 sets the flag at +32 to 1; Create, Open and Close never reset it, so it
		// stays set on later calls.
		if (GetLastError() == 183u)
		{
			*(int*)((nint)e + 32) = 1;
		}
		void* handle = (void*)(*(int*)((nint)e + 12));
		if (handle != null)
		{
			// A read-only mapping gets a read view (4). On failure the error is kept at +40 and
			// the mapping handle is closed and marked so (-1).
			void* view = MapViewOfFile(handle, bReadOnly == 1 ? 4u : 983071u, 0u, 0u, (uint)(*(int*)((nint)e + 20)));
			*(int*)((nint)e + 16) = (int)view;
			if (view == null)
			{
				*(int*)((nint)e + 40) = (int)GetLastError();
				CloseHandle(*(int*)((nint)e + 12));
				*(int*)((nint)e + 12) = -1;
			}
			else
			{
				*(int*)((nint)e + 36) = 1;
			}
		}
		else
		{
			*(int*)((nint)e + 40) = (int)GetLastError();
		}
		ReleaseMutex((void*)(*(int*)((nint)e + 48)));
	}

	/// <summary>
	/// Attaches to an existing mapping named by the string at +28 instead of creating one, under
	/// the same mutex and with the same fields as Create; it leaves +32 alone.
	/// </summary>
	internal unsafe static void Open(CSharedMemory* e, int bReadOnly)
	{
		WaitForSingleObject((void*)(*(int*)((nint)e + 48)), uint.MaxValue);
		*(int*)((nint)e + 40) = 0;
		*(int*)((nint)e + 24) = bReadOnly;
		int access;
		// Opening and the view ask for FILE_MAP_READ (4) when read-only and for full access
		// otherwise; the mapping must already exist, or the error goes to +40.
		if (bReadOnly == 1)
		{
			access = 4;
		}
		else
		{
			access = 983071;
		}
		void* mapping = OpenFileMappingA((uint)access, 0, GetString((ATL.cd*)((nint)e + 28)));
		*(int*)((nint)e + 12) = (int)mapping;
		if (mapping == null)
		{
			*(int*)((nint)e + 40) = (int)GetLastError();
		}
		else
		{
			void* view = MapViewOfFile(mapping, (uint)access, 0u, 0u, (uint)(*(int*)((nint)e + 20)));
			*(int*)((nint)e + 16) = (int)view;
			if (view == null)
			{
				*(int*)((nint)e + 40) = (int)GetLastError();
				CloseHandle(*(int*)((nint)e + 12));
				*(int*)((nint)e + 12) = -1;
			}
			else
			{
				*(int*)((nint)e + 36) = 1;
			}
		}
		ReleaseMutex((void*)(*(int*)((nint)e + 48)));
	}

	/// <summary>
	/// Flushes the whole view (size 0) before unmapping it, records an unmap failure at +40 and
	/// clears the view pointer. The mapping handle is closed only when it is not already -1, so
	/// calling Close twice closes it once.
	/// </summary>
	internal unsafe static void Close(CSharedMemory* e)
	{
		WaitForSingleObject((void*)(*(int*)((nint)e + 48)), uint.MaxValue);
		*(int*)((nint)e + 40) = 0;
		void* view = (void*)(*(int*)((nint)e + 16));
		if (view != null)
		{
			FlushViewOfFile(view, 0u);
			if (UnmapViewOfFile((void*)(*(int*)((nint)e + 16))) == 0)
			{
				*(int*)((nint)e + 40) = (int)GetLastError();
			}
			*(int*)((nint)e + 16) = 0;
		}
		void* handle = (void*)(*(int*)((nint)e + 12));
		if ((nint)handle != -1)
		{
			CloseHandle(handle);
			*(int*)((nint)e + 12) = -1;
		}
		ReleaseMutex((void*)(*(int*)((nint)e + 48)));
	}

	/// <summary>
	/// Copies the speed that GetSpeed returns into the member at +84: strings at +12 and +16, then
	/// the int at +20. The copy is skipped when both are the same object.
	/// </summary>
	internal unsafe static void SetSpeed(CGpsData* e, hp* pSpeed)
	{
		CSpeed* speed = GetSpeed(pSpeed);
		CSpeed* target = (CSpeed*)((nint)e + 84);
		if ((nint)target != (nint)speed)
		{
			Assign((ATL.CStringT*)((nint)target + 12), (ATL.CStringT*)((nint)speed + 12));
			Assign((ATL.CStringT*)((nint)target + 16), (ATL.CStringT*)((nint)speed + 16));
			*(int*)((nint)target + 20) = *(int*)((nint)speed + 20);
		}
	}

	internal unsafe static void SetCourse(CGpsData* e, hq* pCourse)
	{
		CCourse* course = GetCourse(pCourse);
		CCourse* target = (CCourse*)((nint)e + 108);
		if ((nint)target != (nint)course)
		{
			Assign((ATL.CStringT*)((nint)target + 12), (ATL.CStringT*)((nint)course + 12));
			*(int*)((nint)target + 16) = *(int*)((nint)course + 16);
		}
	}

	/// <summary>
	/// Copies other into e member by member: position at +12 (latitude, longitude and an int at
	/// +68), speed at +84, course at +108, date at +128 and time at +156. It then copies the ints
	/// at +184 and +192 and the string at +188. Self-assignment returns at once, and the inner
	/// address checks repeat that test for each member.
	/// </summary>
	internal unsafe static CGpsData* Assign(CGpsData* e, CGpsData* other)
	{
		if ((nint)e != (nint)other)
		{
			CGpsPosition* position = (CGpsPosition*)((nint)e + 12);
			CGpsPosition* otherPosition = (CGpsPosition*)((nint)other + 12);
			if ((nint)position != (nint)otherPosition)
			{
				Assign((CGpsLatitude*)((nint)position + 12), (CGpsLatitude*)((nint)otherPosition + 12));
				Assign((CGpsLongitude*)((nint)position + 40), (CGpsLongitude*)((nint)otherPosition + 40));
				*(int*)((nint)position + 68) = *(int*)((nint)otherPosition + 68);
			}
			CSpeed* otherSpeed = (CSpeed*)((nint)other + 84);
			CSpeed* speed = (CSpeed*)((nint)e + 84);
			if ((nint)speed != (nint)otherSpeed)
			{
				Assign((ATL.CStringT*)((nint)speed + 12), (ATL.CStringT*)((nint)otherSpeed + 12));
				Assign((ATL.CStringT*)((nint)speed + 16), (ATL.CStringT*)((nint)otherSpeed + 16));
				*(int*)((nint)speed + 20) = *(int*)((nint)otherSpeed + 20);
			}
			CCourse* otherCourse = (CCourse*)((nint)other + 108);
			CCourse* course = (CCourse*)((nint)e + 108);
			if ((nint)course != (nint)otherCourse)
			{
				Assign((ATL.CStringT*)((nint)course + 12), (ATL.CStringT*)((nint)otherCourse + 12));
				*(int*)((nint)course + 16) = *(int*)((nint)otherCourse + 16);
			}
			Assign((CGpsDate*)((nint)e + 128), (CGpsDate*)((nint)other + 128));
			Assign((CGpsTime*)((nint)e + 156), (CGpsTime*)((nint)other + 156));
			*(int*)((nint)e + 184) = *(int*)((nint)other + 184);
			Assign((ATL.CStringT*)((nint)e + 188), (ATL.CStringT*)((nint)other + 188));
			*(int*)((nint)e + 192) = *(int*)((nint)other + 192);
		}
		return e;
	}

	/// <summary>
	/// The date, latitude, longitude and time overloads share one layout: three strings at +12, +16
	/// and +20 followed by an int at +24. They are copied in that order and skipped on
	/// self-assignment.
	/// </summary>
	internal unsafe static CGpsDate* Assign(CGpsDate* e, CGpsDate* other)
	{
		if ((nint)e != (nint)other)
		{
			Assign((ATL.CStringT*)((nint)e + 12), (ATL.CStringT*)((nint)other + 12));
			Assign((ATL.CStringT*)((nint)e + 16), (ATL.CStringT*)((nint)other + 16));
			Assign((ATL.CStringT*)((nint)e + 20), (ATL.CStringT*)((nint)other + 20));
			*(int*)((nint)e + 24) = *(int*)((nint)other + 24);
		}
		return e;
	}

	internal unsafe static CGpsLatitude* Assign(CGpsLatitude* e, CGpsLatitude* other)
	{
		if ((nint)e != (nint)other)
		{
			Assign((ATL.CStringT*)((nint)e + 12), (ATL.CStringT*)((nint)other + 12));
			Assign((ATL.CStringT*)((nint)e + 16), (ATL.CStringT*)((nint)other + 16));
			Assign((ATL.CStringT*)((nint)e + 20), (ATL.CStringT*)((nint)other + 20));
			*(int*)((nint)e + 24) = *(int*)((nint)other + 24);
		}
		return e;
	}

	internal unsafe static CGpsLongitude* Assign(CGpsLongitude* e, CGpsLongitude* other)
	{
		if ((nint)e != (nint)other)
		{
			Assign((ATL.CStringT*)((nint)e + 12), (ATL.CStringT*)((nint)other + 12));
			Assign((ATL.CStringT*)((nint)e + 16), (ATL.CStringT*)((nint)other + 16));
			Assign((ATL.CStringT*)((nint)e + 20), (ATL.CStringT*)((nint)other + 20));
			*(int*)((nint)e + 24) = *(int*)((nint)other + 24);
		}
		return e;
	}

	internal unsafe static CGpsTime* Assign(CGpsTime* e, CGpsTime* other)
	{
		if ((nint)e != (nint)other)
		{
			Assign((ATL.CStringT*)((nint)e + 12), (ATL.CStringT*)((nint)other + 12));
			Assign((ATL.CStringT*)((nint)e + 16), (ATL.CStringT*)((nint)other + 16));
			Assign((ATL.CStringT*)((nint)e + 20), (ATL.CStringT*)((nint)other + 20));
			*(int*)((nint)e + 24) = *(int*)((nint)other + 24);
		}
		return e;
	}

	internal unsafe static void Create(CWSocket* e)
	{
		// Opens an IPv4 TCP socket (AF_INET, SOCK_STREAM). On INVALID_SOCKET the error handler ThrowError
		// is called with 0.
		uint handle = socket(2, 1, 0);
		*(int*)((nint)e + 4) = (int)handle;
		if (handle == uint.MaxValue)
		{
			ThrowError(0);
		}
		// A 4-byte heap counter starting at 1 is stored at +8; if the allocation returns null, +8
		// holds null.
		int* counter = (int*)@new(4u);
		if (counter != null)
		{
			*counter = 1;
		}
		*(int*)((nint)e + 8) = (int)counter;
	}

	/// <summary>
	/// Does nothing when the handle is already -1, so repeated calls close the socket once; each
	/// close also clears the field at +12.
	/// </summary>
	internal unsafe static void Close(CWSocket* e)
	{
		uint handle = (uint)(*(int*)((nint)e + 4));
		if (handle != uint.MaxValue)
		{
			closesocket(handle);
			*(int*)((nint)e + 4) = -1;
			*(int*)((nint)e + 12) = 0;
		}
	}

	/// <summary>
	/// Passes the string's data and full size to send in one call with no flags; because the byte
	/// count comes from size, embedded zero bytes are sent too.
	/// </summary>
	internal unsafe static void Send(CWSocket* e, std.basic_string* i)
	{
		send((uint)(*(int*)((nint)e + 4)), c_str(i), (int)size(i), 0);
	}

	internal unsafe static void Destroy(CWSocketClient* e)
	{
		Destroy((CWSocket*)e);
	}

	internal unsafe static CRuntimeClass* GetWSocketExceptionBaseClass()
	{
		return ExceptionClass();
	}

	internal unsafe static void Destroy(CWSocketException* e)
	{
	}

	internal unsafe static void Destroy(CWSocketServer* e)
	{
		Destroy((CWSocket*)e);
	}

	/// <summary>
	/// Copies i into e field by field: the string at +12, then the 1000 raw bytes from +16 through
	/// +1015 one at a time, then seven strings at +1016 to +1040 and the ints at +1044 and +1048.
	/// There is no self-assignment check; copying onto itself rewrites each field with its own
	/// value.
	/// </summary>
	internal unsafe static CSerialPortHandle* Assign(CSerialPortHandle* e, CSerialPortHandle* i)
	{
		Assign((ATL.CStringT*)((nint)e + 12), (ATL.CStringT*)((nint)i + 12));
		CSerialPortHandle* target = (CSerialPortHandle*)((nint)e + 16);
		// distance is i minus e, so target + distance addresses the same offset inside i; for
		// target e+16 it reads i+16.
		int distance = (int)((nint)i - (nint)e);
		uint remaining = 1000u;
		do
		{
			*(sbyte*)target = *(sbyte*)(distance + (nint)target);
			target = (CSerialPortHandle*)((nint)target + 1);
			remaining -= 1u;
		}
		while (remaining > 0u);
		Assign((ATL.CStringT*)((nint)e + 1016), (ATL.CStringT*)((nint)i + 1016));
		Assign((ATL.CStringT*)((nint)e + 1020), (ATL.CStringT*)((nint)i + 1020));
		Assign((ATL.CStringT*)((nint)e + 1024), (ATL.CStringT*)((nint)i + 1024));
		Assign((ATL.CStringT*)((nint)e + 1028), (ATL.CStringT*)((nint)i + 1028));
		Assign((ATL.CStringT*)((nint)e + 1032), (ATL.CStringT*)((nint)i + 1032));
		Assign((ATL.CStringT*)((nint)e + 1036), (ATL.CStringT*)((nint)i + 1036));
		Assign((ATL.CStringT*)((nint)e + 1040), (ATL.CStringT*)((nint)i + 1040));
		*(int*)((nint)e + 1044) = *(int*)((nint)i + 1044);
		*(int*)((nint)e + 1048) = *(int*)((nint)i + 1048);
		return e;
	}

	/// <summary>
	/// Returns the element at _Pos in a sequence of 72-byte elements starting at the pointer at
	/// +12, with the count taken as (last - first) / 72 and last at +16. An index at or past the
	/// count calls _invalid_parameter_noinfo; _Pos 2 gives first + 144.
	/// </summary>
	internal unsafe static CIniFile.section* At(std.cf* e, uint _Pos)
	{
		if (_Pos >= (uint)((*(int*)((nint)e + 16) - *(int*)((nint)e + 12)) / 72))
		{
			_invalid_parameter_noinfo();
		}
		return (CIniFile.section*)((int)(_Pos * 72u) + *(int*)((nint)e + 12));
	}

	/// <summary>
	/// Assigns each 28-byte string in [_First, _Last) to the matching slot from _Dest, walking
	/// forward. It returns the end of the destination range, computed before the loop, so 3 strings
	/// return _Dest + 84. Forward order keeps overlapping ranges correct when the destination
	/// starts before the source.
	/// </summary>
	internal unsafe static std.basic_string* CopyStrings(std.basic_string* _First, std.basic_string* _Last, std.basic_string* _Dest)
	{
		std.basic_string* result = (std.basic_string*)(((nint)_Last - (nint)_First) / 28 * 28 + (nint)_Dest);
		std.basic_string* current = _First;
		if (_First != _Last)
		{
			std.basic_string* offset = (std.basic_string*)((nint)_Dest - (nint)_First);
			do
			{
				Assign((std.basic_string*)((nint)offset + (nint)current), current);
				current = (std.basic_string*)((nint)current + 28);
			}
			while (current != _Last);
		}
		return result;
	}

	/// <summary>
	/// Backward counterpart: _Dest is the end of the destination range and elements are assigned
	/// from the last one down. It returns the start of the destination, so 3 strings return _Dest -
	/// 84. Backward order keeps overlapping ranges correct when the destination starts after the
	/// source.
	/// </summary>
	internal unsafe static std.basic_string* CopyStringsBackward(std.basic_string* _First, std.basic_string* _Last, std.basic_string* _Dest)
	{
		std.basic_string* result = (std.basic_string*)((nint)_Dest - ((nint)_Last - (nint)_First) / 28 * 28);
		std.basic_string* current = _Last;
		if (_First != _Last)
		{
			std.basic_string* offset = (std.basic_string*)((nint)_Dest - (nint)_Last);
			do
			{
				current = (std.basic_string*)((nint)current - 28);
				Assign((std.basic_string*)((nint)offset + (nint)current), current);
			}
			while (current != _First);
		}
		return result;
	}

	/// <summary>
	/// Same three-case assignment as the 4-byte-element version above, but with 28-byte string
	/// elements counted by dividing by 28. With 4 live, capacity 6 and 5 incoming, 4 are assigned
	/// and 1 is constructed after last.
	/// </summary>
	internal unsafe static std.ce* Assign(std.ce* e, std.ce* _Right)
	{
		if (e != _Right)
		{
			int rightFirst = *(int*)((nint)_Right + 12);
			int rightLast = *(int*)((nint)_Right + 16);
			int rightCount = (rightLast - rightFirst) / 28;
			if (rightCount == 0)
			{
				clear(e);
			}
			else
			{
				int last = *(int*)((nint)e + 16);
				int first = *(int*)((nint)e + 12);
				int count = (last - first) / 28;
				if ((uint)rightCount <= (uint)count)
				{
					std.basic_string* newLast = CopyStrings((std.basic_string*)rightFirst, (std.basic_string*)rightLast, (std.basic_string*)first);
					std.basic_string* oldLast = (std.basic_string*)(*(int*)((nint)e + 16));
					std.basic_string* item = newLast;
					if (newLast != oldLast)
					{
						do
						{
							Destroy(item);
							item = (std.basic_string*)((nint)item + 28);
						}
						while (item != oldLast);
					}
					*(int*)((nint)e + 16) = (*(int*)((nint)_Right + 16) - *(int*)((nint)_Right + 12)) / 28 * 28 + *(int*)((nint)e + 12);
				}
				else
				{
					int capacity;
					if (first == 0)
					{
						capacity = 0;
					}
					else
					{
						capacity = (*(int*)((nint)e + 20) - first) / 28;
					}
					if ((uint)rightCount <= (uint)capacity)
					{
						int source = *(int*)((nint)_Right + 12);
						std.basic_string* sourceMiddle = (std.basic_string*)(count * 28 + source);
						CopyStrings((std.basic_string*)source, sourceMiddle, (std.basic_string*)first);
						*(int*)((nint)e + 16) = _Ucopy(e, (int)sourceMiddle, *(int*)((nint)_Right + 16), *(int*)((nint)e + 16));
					}
					else
					{
						if (first != 0)
						{
							std.basic_string* end = (std.basic_string*)last;
							std.basic_string* current = (std.basic_string*)first;
							if (current != end)
							{
								do
								{
									Destroy(current);
									current = (std.basic_string*)((nint)current + 28);
								}
								while (current != end);
							}
							delete(*(int*)((nint)e + 12));
						}
						uint newCount = (uint)((*(int*)((nint)_Right + 16) - *(int*)((nint)_Right + 12)) / 28);
						if (_Buy(e, newCount))
						{
							*(int*)((nint)e + 16) = _Ucopy(e, *(int*)((nint)_Right + 12), *(int*)((nint)_Right + 16), *(int*)((nint)e + 12));
						}
					}
				}
			}
		}
		return e;
	}

	/// <summary>
	/// Copies each 72-byte section from [_First, _Last) onto _Dest by assigning its three 24-byte
	/// sequences at +0, +24 and +48. Returns _Dest advanced past the last section written; the
	/// three tag parameters are not read.
	/// </summary>
	internal unsafe static CIniFile.section* CopyIniSections(CIniFile.section* _First, CIniFile.section* _Last, CIniFile.section* _Dest, std.forward_iterator_tag __unnamed003, std._Nonscalar_ptr_iterator_tag __unnamed004, std._Range_checked_iterator_tag __unnamed005)
	{
		if (_First != _Last)
		{
			do
			{
				Assign((std.ce*)_Dest, (std.ce*)_First);
				Assign((std.ce*)((nint)_Dest + 24), (std.ce*)((nint)_First + 24));
				Assign((std.ce*)((nint)_Dest + 48), (std.ce*)((nint)_First + 48));
				_Dest = (CIniFile.section*)((nint)_Dest + 72);
				_First = (CIniFile.section*)((nint)_First + 72);
			}
			while (_First != _Last);
		}
		return _Dest;
	}
}
