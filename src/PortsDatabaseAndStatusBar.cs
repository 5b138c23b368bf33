/*
 * Bridges native serial-port, status-bar, tab-control and INI helpers with a SQLite-backed data
 * provider, working directly on raw object memory at fixed byte offsets. The serial helpers parse
 * port settings from text, probe and close Win32 handles, and forward serial events to a window as
 * posted messages. The provider methods share state stored inside the provider: an error message
 * at offset 0, a database path at 4 and a connection string at 8. SetDataSourcePath must run
 * before the connection-based checks and queries, each of which opens and closes its own
 * connection. The struct declarations at the end give fixed-size native layouts whose copy and
 * cleanup methods forward to Module1 routines.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using ATL;
using Microsoft.VisualC;

internal partial class Module1
{
	/// <summary>
	/// Copies the half-open range [_First, _Last) of 72-byte INI sections backward, so the last
	/// element lands just before _Dest; this order keeps overlapping ranges correct when the
	/// destination lies after the source. Each section is copied as three 24-byte parts at offsets
	/// 0, 24 and 48. Returns the start of the written range, and an empty range returns _Dest
	/// unchanged. The tag parameters are not used.
	/// </summary>
	internal static unsafe CIniFile.section* CopyIniSectionsBackward(CIniFile.section* _First, CIniFile.section* _Last, CIniFile.section* _Dest, std.forward_iterator_tag __unnamed003, std._Nonscalar_ptr_iterator_tag __unnamed004, std._Range_checked_iterator_tag __unnamed005)
	{
		if (_First != _Last)
		{
			do
			{
				// Both pointers step back one element before copying, so _Last and _Dest act as
				// one-past-the-end positions; e.g. copying two sections to a destination ending at
				// D writes D-144 through D-1.
				_Last = (CIniFile.section*)((byte*)_Last - 72);
				_Dest = (CIniFile.section*)((byte*)_Dest - 72);
				Assign((std.ce*)_Dest, (std.ce*)_Last);
				Assign((std.ce*)((byte*)_Dest + 24), (std.ce*)((byte*)_Last + 24));
				Assign((std.ce*)((byte*)_Dest + 48), (std.ce*)((byte*)_Last + 48));
			}
			while (_Last != _First);
		}
		return _Dest;
	}

	/// <summary>
	/// Allocates 168 bytes and runs the CSeasStatusBar constructor in place. A null allocation
	/// yields a null result instead of constructing.
	/// </summary>
	internal static unsafe CObject* CreateSeasStatusBar()
	{
		CSeasStatusBar* statusBar = (CSeasStatusBar*)@new(168u);
		bool constructed = false;
		CSeasStatusBar* result;
		try
		{
			if (statusBar != null)
			{
				result = CSeasStatusBar(statusBar);
			}
			else
			{
				result = null;
			}
			// Set only after construction returns normally, so the finally block frees the raw
			// memory only when the constructor threw.
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor(&delete, statusBar);
			}
		}
		return (CObject*)result;
	}

	internal static unsafe CRuntimeClass* GetStatusBarBaseClass()
	{
		return Module1.StatusBarClass();
	}

	/// <summary>
	/// The status bar argument is ignored; every instance gets the same message map.
	/// </summary>
	internal static unsafe AFX_MSGMAP* GetStatusBarMessageMap(CSeasStatusBar* statusBar)
	{
		return Module1.StatusBarMessageMap();
	}

	/// <summary>
	/// Returns a module handle cached at offset 4, resolving it on first use from the name stored
	/// at offset 12. A module that is already loaded is found with GetModuleHandleA; otherwise
	/// LoadLibraryA loads it and the byte at offset 8 records whether that load succeeded. If both
	/// fail the cache stays zero, so the next call tries again.
	/// </summary>
	internal static unsafe HINSTANCE__* GetWrappedModuleHandle(CDllIsolationWrapperBase* wrapper)
	{
		if (*(int*)((byte*)wrapper + 4) == 0)
		{
			cd* name = (cd*)((byte*)wrapper + 12);
			HINSTANCE__* module = GetModuleHandleA(Module1.GetString(name));
			*(int*)((byte*)wrapper + 4) = (int)module;
			if (module == null)
			{
				HINSTANCE__* loaded = LoadLibraryA(Module1.GetString(name));
				*(int*)((byte*)wrapper + 4) = (int)loaded;
				*((byte*)wrapper + 8) = (byte)(loaded == null ? 0 : 1);
			}
		}
		return (HINSTANCE__*)*(int*)((byte*)wrapper + 4);
	}

	internal static unsafe CRuntimeClass* GetSerialRuntimeClass()
	{
		return Module1.GetSerialClassInfo();
	}

	internal static unsafe AFX_MSGMAP* GetSeasTabMessageMap(CSeasTabCtrl* tabCtrl)
	{
		return Module1.TabMessageMap();
	}

	/// <summary>
	/// Passes the show notification straight to default window processing; bShow and nStatus are
	/// not examined.
	/// </summary>
	internal static unsafe void OnShowTab(CSeasTabCtrl* tabCtrl, int bShow, uint nStatus)
	{
		Module1.Default((CWnd*)tabCtrl);
	}

	/// <summary>
	/// Default processing creates the window first and its -1 failure is passed on; only on success
	/// are style bits 8192 added, with none removed.
	/// </summary>
	internal static unsafe int OnCreateTab(CSeasTabCtrl* tabCtrl, tagCREATESTRUCTA* lpCreateStruct)
	{
		if (Module1.Default((CWnd*)tabCtrl) == -1)
		{
			return -1;
		}
		Module1.ModifyStyle((CWnd*)tabCtrl, 0u, 8192u, 0u);
		return 0;
	}

	/// <summary>
	/// Runs the base destroy handling first, then makes the same style change as OnCreateTab,
	/// adding bits 8192 and removing none.
	/// </summary>
	internal static unsafe void OnDestroyTab(CSeasTabCtrl* tabCtrl)
	{
		Module1.OnDestroy((CWnd*)tabCtrl);
		Module1.ModifyStyle((CWnd*)tabCtrl, 0u, 8192u, 0u);
	}

	/// <summary>
	/// Bit 0 of the archive flags at offset 24 being clear means storing, so the element count at
	/// offset 8 is written. Otherwise the count is read first and the array resized to it, because
	/// the elements that follow need that storage to land in.
	/// </summary>
	internal static unsafe void SerializeCollection(eo* collection, CArchive* archive)
	{
		if ((*(int*)((byte*)archive + 24) & 1) == 0)
		{
			Module1.WriteArchiveCount(archive, (uint)(*(int*)((byte*)collection + 8)));
		}
		else
		{
			uint count = Module1.ReadArchiveCount(archive);
			Module1.SetSize(collection, (int)count, -1);
		}
		// The buffer pointer and count are read here, after any resize, so loading fills the
		// resized storage.
		Module1.SerializeWindowArray(archive, (CWnd**)*(int*)((byte*)collection + 4), *(int*)((byte*)collection + 8));
	}

	/// <summary>
	/// Moves nCount 4-byte pointer values as raw bytes, in chunks of at most 536870911 elements so
	/// the byte count chunk*4 (at most 2147483644) never overflows a uint. A null array with a
	/// non-zero count is rejected up front; a zero count does nothing.
	/// </summary>
	internal static unsafe void SerializeWindowArray(CArchive* ar, CWnd** pElements, int nCount)
	{
		if (nCount != 0 && pElements == null)
		{
			Module1.AfxThrowInvalidArgException();
		}
		bool storing = (*(int*)((byte*)ar + 24) & 1) == 0;
		uint remaining = (uint)nCount;
		CWnd** current = pElements;
		while (remaining > 0u)
		{
			uint chunk = remaining < 536870911u ? remaining : 536870911u;
			uint chunkBytes = chunk * 4u;
			if (storing)
			{
				Module1.WriteArchiveBytes(ar, (void*)current, chunkBytes);
			}
			else if (Module1.ReadArchiveBytes(ar, (void*)current, chunkBytes) != chunkBytes)
			{
				// A short read means the archive ran out of data; MFC archive cause 3 is
				// endOfFile.
				Module1.AfxThrowArchiveException(3, (sbyte*)null);
				return;
			}
			remaining -= chunk;
			// Advances by bytes rather than elements, e.g. a full chunk moves current 2147483644
			// bytes forward.
			current = (CWnd**)((byte*)current + chunkBytes);
		}
	}

	/// <summary>
	/// The CSerial pointer lives at offset 1044 of the port handle object, with the error code
	/// right after it at 1048.
	/// </summary>
	internal static unsafe CSerial* GetPortHandle(CSerialPortHandle* portHandle)
	{
		return (CSerial*)*(int*)((byte*)portHandle + 1044);
	}

	internal static unsafe int GetPortErrorCode(CSerialPortHandle* portHandle)
	{
		return *(int*)((byte*)portHandle + 1048);
	}

	/// <summary>
	/// Converts the text with atoi and accepts only the listed standard rates, whose enum values
	/// equal the numeric rate. For example "9600" yields 9600, while "9601", or non-numeric text
	/// for which atoi gives 0, yields EBaudUnknown.
	/// </summary>
	internal static unsafe CSerial.EBaudrate ParseBaudRate(CStringT* sBaudRate)
	{
		int baudRate = Module1.atoi(GetBuffer((cd*)sBaudRate));
		switch (baudRate)
		{
			case 300:
			case 1200:
			case 2400:
			case 4800:
			case 9600:
			case 19200:
			case 38400:
			case 57600:
			case 115200:
			case 128000:
			case 256000:
				return (CSerial.EBaudrate)baudRate;
			default:
				return CSerial.EBaudrate.EBaudUnknown;
		}
	}

	/// <summary>
	/// Same scheme for data bits: only 5 through 8 map to themselves, and "9" or non-numeric text
	/// becomes EDataUnknown.
	/// </summary>
	internal static unsafe CSerial.EDataBits ParseDataBits(CStringT* sDataBits)
	{
		int dataBits = Module1.atoi(GetBuffer((cd*)sDataBits));
		switch (dataBits)
		{
			case 5:
			case 6:
			case 7:
			case 8:
				return (CSerial.EDataBits)dataBits;
			default:
				return CSerial.EDataBits.EDataUnknown;
		}
	}

	/// <summary>
	/// Opens the device for reading and writing with no sharing and OPEN_EXISTING, so nothing is
	/// created, and closes it at once if it opened. A failure is classified by GetLastError:
	/// ERROR_FILE_NOT_FOUND (2) gives EPortNotAvailable, ERROR_ACCESS_DENIED (5) gives EPortInUse,
	/// and any other code gives EPortUnknownError.
	/// </summary>
	internal static unsafe CSerial.EPort ProbePort(sbyte* lpszDevice)
	{
		void* handle = Module1.CreateFileA(lpszDevice, 3221225472u, 0u, (_SECURITY_ATTRIBUTES*)null, 3u, 0u, null);
		if (handle != (void*)-1)
		{
			Module1.CloseHandle(handle);
			return CSerial.EPort.EPortAvailable;
		}
		uint error = Module1.GetLastError();
		if (error != 2u)
		{
			return error == 5u ? CSerial.EPort.EPortInUse : CSerial.EPort.EPortUnknownError;
		}
		return CSerial.EPort.EPortNotAvailable;
	}

	/// <summary>
	/// Clears the field at offset 4, then returns 0 at once when no handle is stored at offset 12.
	/// Otherwise the secondary handle at offset 24, if present, is closed before the main handle.
	/// Each slot is zeroed after closing, so a repeated call finds nothing to close.
	/// </summary>
	internal static unsafe int ClosePortHandles(CSerial* serial)
	{
		*(int*)((byte*)serial + 4) = 0;
		if (*(int*)((byte*)serial + 12) == 0)
		{
			return 0;
		}
		uint handle = (uint)(*(int*)((byte*)serial + 24));
		if (handle != 0u)
		{
			Module1.CloseHandle((void*)handle);
			*(int*)((byte*)serial + 24) = 0;
		}
		Module1.CloseHandle((void*)*(int*)((byte*)serial + 12));
		*(int*)((byte*)serial + 12) = 0;
		return *(int*)((byte*)serial + 4);
	}

	/// <summary>
	/// Casts the untyped thread argument back to the CSerialEx instance and returns its ThreadProc
	/// result.
	/// </summary>
	internal static unsafe uint DispatchSerialEx(void* lpArg)
	{
		return Module1.ThreadProc((CSerialEx*)lpArg);
	}

	/// <summary>
	/// Clears the target window (offset 44) and message id (offset 48) that PostSerialEvent reads,
	/// then hands off to the CSerialEx close.
	/// </summary>
	internal static unsafe int Close(CSerialWnd* serialWnd)
	{
		*(int*)((byte*)serialWnd + 44) = 0;
		*(int*)((byte*)serialWnd + 48) = 0;
		return Module1.Close((CSerialEx*)serialWnd);
	}

	internal static unsafe void PostSerialEvent(CSerialWnd* serialWnd, CSerial.EEvent eEvent, CSerial.EError eError)
	{
		// wParam packs the error into the high 16 bits and the event into the low 16, e.g. event 1
		// with error 2 gives 0x00020001; lParam is the value stored at offset 52.
		Module1.PostMessageA((HWND__*)*(int*)((byte*)serialWnd + 44), (uint)(*(int*)((byte*)serialWnd + 48)), (uint)(ushort)eError << 16 | (ushort)eEvent, *(int*)((byte*)serialWnd + 52));
	}

	/// <summary>
	/// True only when the file at the stored path (offset 4) exists and contains the table
	/// CmsCommandErrorMessages. The file check runs first, so no connection is attempted for a
	/// missing file.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasDatabaseFile(CIridiumSmsServiceDataProvider* provider)
	{
		bool exists = false;
		if (System.IO.File.Exists(Module1.Target((gcroot*)((byte*)provider + 4))))
		{
			exists = Module1.TableExists((CSQLiteDataProvider*)provider, "CmsCommandErrorMessages");
		}
		return exists;
	}

	/// <summary>
	/// Stores the path at offset 4 and builds the connection string "Data Source=" plus that path
	/// at offset 8. The connection-based methods below read offset 8, so this must run first.
	/// </summary>
	internal static unsafe void SetDataSourcePath(CSQLiteDataProvider* provider, string sDataBasePath)
	{
		Module1.Assign((gcroot*)((byte*)provider + 4), sDataBasePath);
		Module1.Assign((gcroot*)((byte*)provider + 8), "Data Source=" + Module1.Target((gcroot*)((byte*)provider + 4)));
	}

	/// <summary>
	/// Opens and closes a fresh connection to check that the database can be reached. On any
	/// exception it returns false and stores the exception message in the error slot at offset 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool TestConnection(CSQLiteDataProvider* provider)
	{
		SQLiteConnection connection = null;
		bool connected = true;
		try
		{
			connection = new SQLiteConnection(Module1.Target((gcroot*)((byte*)provider + 8)));
			connection.Open();
			connection.Close();
			connection.Dispose();
		}
		catch (Exception ex)
		{
			connected = false;
			Module1.Assign((gcroot*)provider, ex.Message);
			(ex as IDisposable)?.Dispose();
			if (connection != null && connection.State == ConnectionState.Open)
			{
				connection.Close();
				connection.Dispose();
			}
		}
		return connected;
	}

	/// <summary>
	/// Searches the "Tables" schema collection for a row whose Table_Name equals sTableName.
	/// Returns false, with a message recorded at offset 0, for an empty name, a missing table or
	/// any exception.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool TableExists(CSQLiteDataProvider* provider, string sTableName)
	{
		SQLiteConnection connection = null;
		bool exists = false;
		if (sTableName.Length != 0)
		{
			try
			{
				connection = new SQLiteConnection(Module1.Target((gcroot*)((byte*)provider + 8)));
				connection.Open();
				// Single quotes are doubled for the DataTable.Select filter, so O'Brien becomes
				// 'O''Brien' inside the expression.
				if (connection.GetSchema("Tables").Select("Table_Name = '" + sTableName.Replace("'", "''") + "'").Length > 0)
				{
					exists = true;
				}
				else
				{
					Module1.Assign((gcroot*)provider, "Table '" + sTableName + "' in " + Module1.Target((gcroot*)((byte*)provider + 4)) + " doesn't exist.");
				}
				connection.Close();
				connection.Dispose();
			}
			catch (Exception ex)
			{
				Module1.Assign((gcroot*)provider, ex.Message);
				(ex as IDisposable)?.Dispose();
				if (connection != null && connection.State == ConnectionState.Open)
				{
					connection.Close();
					connection.Dispose();
				}
			}
		}
		else
		{
			Module1.Assign((gcroot*)provider, "CSQLiteDataProvider::IsTableExists - Table name empty.");
		}
		return exists;
	}

	/// <summary>
	/// Runs sql on a new connection and loads every result row into a new DataTable, closing the
	/// reader, connection and command on success. On failure it releases whatever was opened and
	/// throws a plain Exception carrying only the message text, so callers see neither the original
	/// exception type nor its inner exception. The error slot at offset 0 is not set here.
	/// </summary>
	internal static unsafe DataTable ExecuteQuery(CSQLiteDataProvider* provider, string sql)
	{
		SQLiteConnection connection = null;
		SQLiteCommand command = null;
		SQLiteDataReader reader = null;
		DataTable dataTable = new DataTable();
		try
		{
			connection = new SQLiteConnection(Module1.Target((gcroot*)((byte*)provider + 8)));
			connection.Open();
			command = new SQLiteCommand(connection);
			command.CommandText = sql;
			reader = command.ExecuteReader();
			dataTable.Load(reader);
			reader.Close();
			connection.Close();
			connection.Dispose();
			command.Dispose();
		}
		catch (Exception ex)
		{
			string message = ex.Message;
			(ex as IDisposable)?.Dispose();
			if (reader != null && !reader.IsClosed)
			{
				reader.Close();
			}
			if (connection != null && connection.State == ConnectionState.Open)
			{
				connection.Close();
				connection.Dispose();
			}
			if (command != null)
			{
				command.Dispose();
			}
			throw new Exception(message);
		}
		return dataTable;
	}
}
namespace std
{
	/// <summary>
	/// 28-byte native layout; copying and releasing forward to Module1's copy-construct and destroy
	/// routines.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	[NativeCppClass]
	[DebugInfoInPDB]
	[UnsafeValueType]
	[MiscellaneousBits(64)]
	internal struct basic_string
	{
		[SpecialName]
		public static unsafe void CopyFrom(basic_string* target, basic_string* source)
		{
			Module1.CopyConstruct(target, source);
		}

		[SpecialName]
		public static unsafe void Release(basic_string* block)
		{
			Module1.Destroy(block);
		}
	}
}
namespace ATL
{
	/// <summary>
	/// 4-byte native layout with the same forwarding copy and release pair as basic_string.
	/// </summary>
	[NativeCppClass]
	[MiscellaneousBits(64)]
	[DebugInfoInPDB]
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct CStringT
	{
		[SpecialName]
		public static unsafe void CopyFrom(CStringT* target, CStringT* source)
		{
			Module1.CopyConstruct(target, source);
		}

		[SpecialName]
		public static unsafe void Release(CStringT* text)
		{
			Module1.Destroy(text);
		}
	}
}
[StructLayout(LayoutKind.Sequential, Size = 116)]
[System.Runtime.CompilerServices.NativeCppClass]
[UnsafeValueType]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct CIniFile
{
	/// <summary>
	/// 72 bytes per section, matching the stride CopyIniSectionsBackward uses when it walks a
	/// section array.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 72)]
	[DebugInfoInPDB]
	[MiscellaneousBits(65)]
	[System.Runtime.CompilerServices.NativeCppClass]
	internal struct section
	{
		[SpecialName]
		public static unsafe void Reset(section* iniSection)
		{
			Module1.Destroy(iniSection);
		}
	}
}
namespace std
{
	[MiscellaneousBits(64)]
	[DebugInfoInPDB]
	[NativeCppClass]
	internal struct OrderedPairA
	{
		[SpecialName]
		public static unsafe void CopyFrom(OrderedPairA* target, OrderedPairA* source)
		{
		}
	}
	[MiscellaneousBits(64)]
	[NativeCppClass]
	[DebugInfoInPDB]
	internal struct OrderedPairB
	{
		[SpecialName]
		public static unsafe void CopyFrom(OrderedPairB* target, OrderedPairB* source)
		{
		}
	}
	[MiscellaneousBits(64)]
	[NativeCppClass]
	[DebugInfoInPDB]
	internal struct OrderedPairC
	{
		[SpecialName]
		public static unsafe void CopyFrom(OrderedPairC* target, OrderedPairC* source)
		{
		}
	}
	[NativeCppClass]
	[DebugInfoInPDB]
	[MiscellaneousBits(64)]
	internal struct OrderedPairD
	{
		[SpecialName]
		public static unsafe void CopyFrom(OrderedPairD* target, OrderedPairD* source)
		{
		}
	}
}
/// <summary>
/// This and each of the following 8-byte structs expose one cleanup method that passes the pointer
/// unchanged to the Module1 routine of the same name.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(64)]
internal struct RefCountedLink
{
	[SpecialName]
	public static unsafe void Destroy(RefCountedLink* link)
	{
		Module1.Destroy(link);
	}
}
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
[Microsoft.VisualC.MiscellaneousBits(64)]
[System.Runtime.CompilerServices.NativeCppClass]
[Microsoft.VisualC.DebugInfoInPDB]
internal struct LockedHandle
{
	[System.Runtime.CompilerServices.SpecialName]
	public static unsafe void Unlock(LockedHandle* handle)
	{
		Module1.Unlock(handle);
	}
}
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
[Microsoft.VisualC.DebugInfoInPDB]
[System.Runtime.CompilerServices.NativeCppClass]
[Microsoft.VisualC.MiscellaneousBits(64)]
internal struct SharedTicket
{
	[System.Runtime.CompilerServices.SpecialName]
	public static unsafe void Reset(SharedTicket* ticket)
	{
		Module1.Reset(ticket);
	}
}
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
[Microsoft.VisualC.DebugInfoInPDB]
[System.Runtime.CompilerServices.NativeCppClass]
[Microsoft.VisualC.MiscellaneousBits(64)]
internal struct ChannelHandle
{
	[System.Runtime.CompilerServices.SpecialName]
	public static unsafe void Clear(ChannelHandle* channel)
	{
		Module1.Clear(channel);
	}
}
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
[Microsoft.VisualC.DebugInfoInPDB]
[System.Runtime.CompilerServices.NativeCppClass]
[Microsoft.VisualC.MiscellaneousBits(64)]
internal struct EventSlot
{
	[System.Runtime.CompilerServices.SpecialName]
	public static unsafe void Close(EventSlot* slot)
	{
		Module1.Close(slot);
	}
}
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
[Microsoft.VisualC.MiscellaneousBits(64)]
[System.Runtime.CompilerServices.NativeCppClass]
[Microsoft.VisualC.DebugInfoInPDB]
internal struct QueueNode
{
	[System.Runtime.CompilerServices.SpecialName]
	public static unsafe void Free(QueueNode* node)
	{
		Module1.Free(node);
	}
}
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
[System.Runtime.CompilerServices.NativeCppClass]
[Microsoft.VisualC.MiscellaneousBits(64)]
[Microsoft.VisualC.DebugInfoInPDB]
internal struct TimerHandle
{
	[System.Runtime.CompilerServices.SpecialName]
	public static unsafe void Finish(TimerHandle* timer)
	{
		Module1.Finish(timer);
	}
}
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
[Microsoft.VisualC.DebugInfoInPDB]
[Microsoft.VisualC.MiscellaneousBits(64)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct SignalHandle
{
	/// <summary>
	/// Like the other wrappers it adds no checks of its own, so the routine it calls receives
	/// exactly the pointer given.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static unsafe void Shutdown(SignalHandle* signal)
	{
		Module1.Shutdown(signal);
	}
}
