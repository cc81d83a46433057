/*
 * Connects native C++ document-processing objects to managed MeldeRa classes, and carries the
 * start-up and shutdown support for this mixed native and managed module. Each native wrapper
 * struct keeps a GCHandle in a four-byte slot at a fixed offset. The GcRootConstruct,
 * GcRootAssign, GcRootGet/GcRootDeref and GcRootDestruct families allocate, retarget, read and
 * free that handle. The forwarding methods read the handle, copy native wide strings into managed
 * strings and call the managed object. FoldTemplate runs a field-by-field loop in which a native
 * parser fills a text builder that the managed view then folds in. The rest tracks module, domain
 * and native initialization in fixed-address statics, turns load failures into
 * ModuleLoadException, runs exit callbacks once on unload, and reference-counts a shared lock used
 * when exit lists are set up.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;

internal partial class Module1
{
	/// <summary>
	/// Set to 1 by OnDomainUnload through Interlocked.Exchange, so its shutdown work runs at most
	/// once until ResetUnloadFlag clears it. FixedAddressValueType keeps this and the other statics
	/// here at one address for their lifetime, so native code can hold pointers to them.
	/// </summary>
	[FixedAddressValueType]
	internal static int unloadHandled;

	/// <summary>
	/// Progress marker that ResetVtableInitState returns to NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State vtableInitState;

	/// <summary>
	/// Separate from the nativeInitialized flag that DomainExitCallback and IsInitializationPending
	/// use; only ResetNativeFlag writes this one here.
	/// </summary>
	[FixedAddressValueType]
	internal static bool isNativeInitialized;

	[FixedAddressValueType]
	internal static Progress.State nativeInitState;

	/// <summary>
	/// While this is 0, OnDomainUnload returns without doing anything; ResetInitializedFlag sets it
	/// back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int moduleInitialized;

	[FixedAddressValueType]
	internal static Progress.State processInitState;

	[FixedAddressValueType]
	internal static Progress.State appDomainInitState;

	/// <summary>
	/// Raw GCHandle value for the shared lock object, or null when none is stored. GetLockHandle
	/// turns it back into a GCHandle, and SetLockObject nulls it before storing a new object.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* lockHandle;

	/// <summary>
	/// Number of AddLockRef calls not yet matched by ReleaseLockRef. When it reaches 0 the lock
	/// object is cleared, and AddLockRef restarts it at 0 whenever no lock exists.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Capacity of the per-domain exit list, in entries; _initatexit_app_domain sets it to 32 for
	/// its 128-byte block.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Start of the per-domain exit list, kept in EncodePointer form, so it has to go through
	/// DecodePointer before it is dereferenced.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// End of the used part of the same list. It equals the start right after initialization, which
	/// marks the list as empty.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Windows API that reverses EncodePointer within the same process; needed to read the encoded
	/// exit-list pointers.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi, EntryPoint = "DecodePointer", SetLastError = false, ThrowOnUnmappableChar = false)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* DecodePointer(void* Ptr);

	/// <summary>
	/// CRT helper that returns the encoded form of a null pointer, so an encoded slot can be
	/// compared with empty without decoding it first.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encoded_null", SetLastError = false, ThrowOnUnmappableChar = false)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* _encoded_null();

	/// <summary>
	/// Windows API that encodes a pointer with a per-process value; _initatexit_m and
	/// _initatexit_app_domain store their list starts this way.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi, EntryPoint = "EncodePointer", SetLastError = false, ThrowOnUnmappableChar = false)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* EncodePointer(void* Ptr);

	/// <summary>
	/// Methods marked MethodImplOptions.Unmanaged have no managed body and run as native code.
	/// SuppressUnmanagedCodeSecurity skips the unmanaged-code permission stack walk on every call.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zb(CSpeedStr* p0, char* p1);

	/// <summary>
	/// The @ prefix lets the C# keyword serve as the method name. The single-pointer delete
	/// declared below is the matching release.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void* @new(uint p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __CxxQueryExceptionSize();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __CxxDetectRethrow(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern CSpeedStr* SpeedStrConstruct(CSpeedStr* p0);

	/// <summary>
	/// DotCmdCharPropsDestruct uses this to destroy a CSpeedStr that is embedded inside another
	/// struct.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SpeedStrDestruct(CSpeedStr* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ze(CSpeedStr* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void zf(CSpanList* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void delete(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zg(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CBaseDotCmdFormProc* BaseDotCmdFormProcConstruct(CBaseDotCmdFormProc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void BaseDotCmdFormProcDestruct(CBaseDotCmdFormProc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool zj(CBaseDotCmdFormProc* p0, char* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void zk(CSpanItem* p0);

	/// <summary>
	/// Standard C memmove, which copies correctly even when the ranges overlap; WStringAssign uses
	/// it for a string's inline characters.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void* memmove(void* p0, void* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zl(sbyte* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zm(sbyte* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern std.exception* ExceptionCopy(std.exception* p0, std.exception* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern std.exception* ExceptionConstruct(std.exception* p0, sbyte** p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ExceptionDestruct(std.exception* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern char* StringData(RWWString* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern std.wstring* UTF8ToWide(std.wstring* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern HDFileName* FileNameConstruct(HDFileName* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void FileNameDestruct(HDFileName* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern RWWString* zs(HDFileName* p0, RWWString* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zt(HDFileName* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	/// <summary>
	/// Win32 CopyFileW returns nonzero on success; a nonzero third argument makes it fail if the
	/// destination already exists.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int CopyFileW(char* p0, char* p1, int p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern HWND__* GetActiveWindow();

	/// <summary>
	/// Win32 MessageBoxW takes the owner window, the text, the caption and a style flag set, and
	/// returns the id of the button that was pressed.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int MessageBoxW(HWND__* p0, char* p1, char* p2, uint p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void StringDestruct(RWWString* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern std._Container_base12* ContainerBaseConstruct(std._Container_base12* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zw(std._Container_base12* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zx(std._Container_base12* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CRtfFormProc* RtfFormProcConstruct(CRtfFormProc* p0, std.wstring* p1, HDFormProc.FormProcMode p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CWordDoc* WordDocConstruct(CWordDoc* p0, IDispatch* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void WordDocDestruct(CWordDoc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool aab(CWordDoc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern char* aac(CWordDoc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool aad(CWordDoc* p0, char* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool aae(CSpanList* p0, HDFormProc.ITextFormProc* p1);

	/// <summary>
	/// Releases a BSTR allocated by the COM string functions.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SysFreeString(char* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern FileType GetFileType(HDFileName* p0);

	/// <summary>
	/// COM support helper that raises a _com_error for the given HRESULT, so it does not return
	/// normally.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void _com_issue_error(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CTxtFormProc* TxtFormProcConstruct(CTxtFormProc* p0, std.wstring* p1, HDFormProc.FormProcMode p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern HDFileName* FileNameConstruct(HDFileName* p0, char* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CTextFormProc* TextFormProcConstruct(CTextFormProc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CTextFormProc* TextFormProcConstruct(CTextFormProc* p0, CTextFormProc* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CTextFormProc* TextFormProcConstruct(CTextFormProc* p0, HDFormProc.FormProcMode p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void TextFormProcDestruct(CTextFormProc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void aai(CTextFormProc* p0, CTextFormProc* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern HDFormProc.ISpanList* TextFormProcGetSpanList(CTextFormProc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern HDFormProc.ISpanItem* aak(CTextFormProc* p0, char* p1, char* p2, HDFormProc.STMT_TYPE p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern RWCollectable* OrderedAt(RWOrdered* p0, uint p1);

	/// <summary>
	/// Standard wcsncpy copies at most the given count of characters and adds no terminating null
	/// when the source is that long or longer.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern char* wcsncpy(char* p0, char* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void* _getFiberPtrId();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _amsg_exit(int p0);

	/// <summary>
	/// Sets up the buffer-overrun security cookie that /GS stack checks compare against.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern void __security_init_cookie();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void Sleep(uint p0);

	/// <summary>
	/// Runs the C runtime's exit-time cleanup without ending the process; DomainExitCallback calls
	/// it only when this module started the native runtime.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _cexit();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void terminate();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void InsertLevelDestruct(SDocxInsertLevel* p0);

	/// <summary>
	/// Native overload that takes an offset and a count. The two-argument WStringAssign below would
	/// route here only on its allocator-mismatch path, passing 0 and npos for the whole string.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern std.wstring* WStringAssign(std.wstring* p0, std.wstring* p1, uint p2, uint p3);

	/// <summary>
	/// WStringAssign calls this on the destination with true before taking over the source's
	/// contents, and on the source with false afterwards.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void WStringTidy(std.wstring* p0, [MarshalAs(UnmanagedType.U1)] bool p1, uint p2);

	/// <summary>
	/// Largest uint, used as a count that means through the end, the same way std::wstring::npos is
	/// used.
	/// </summary>
	internal const uint npos = uint.MaxValue;

	/// <summary>
	/// FoldTemplate passes this the parser, the pinned field text, the in-table flag and the
	/// builder whose managed target it then folds into the document.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool ParseField(IFieldParser* p0, char* p1, [MarshalAs(UnmanagedType.U1)] bool p2, CDocxTextBuilder* p3);

	/// <summary>
	/// Does nothing with either pointer; the single-pointer delete is the overload that goes to
	/// native code.
	/// </summary>
	internal unsafe static void delete(void* c, void* r)
	{
	}

	/// <summary>
	/// Destroys only the CSpeedStr that sits 48 bytes into the properties struct.
	/// </summary>
	internal unsafe static void DotCmdCharPropsDestruct(HDFormProc.SDotCmdCharProps* c)
	{
		SpeedStrDestruct((CSpeedStr*)((int)c + 48));
	}

	/// <summary>
	/// A maker counts as valid when the GCHandle at offset 4 has a target. A root that was
	/// constructed but never assigned still has a null target, so it returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsValid(CDocxDotCmdMkr* c)
	{
		return GcRootDeref((GcRootDocxFormProcMkr*)((int)c + 4)) != null;
	}

	/// <summary>
	/// Returns the same target that IsValid tests, which can be null.
	/// </summary>
	internal unsafe static MeldeRa.DocxFormProcMkr GetMkr(CDocxDotCmdMkr* c)
	{
		return GcRootGet((GcRootDocxFormProcMkr*)((int)c + 4));
	}

	/// <summary>
	/// Writes through the managed row definition at offset 4, so a root with no target throws
	/// NullReferenceException here.
	/// </summary>
	internal unsafe static void SetColCnt(CDocxTblRowDef* c, int nColCnt)
	{
		GcRootDeref((GcRootDocxTblRowDef*)((int)c + 4)).ColCnt = nColCnt;
	}

	/// <summary>
	/// Offset 40 of a CDocxDotCmdFormProc holds the handle to its DocxDotCodeFormProc, and every
	/// CDocxDotCmdFormProc forwarder below reads it the same way. new string(char*) copies the
	/// native text up to its terminating null, so the native buffer may be reused once the call
	/// returns.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SaveAs(CDocxDotCmdFormProc* c, char* szFileName)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).SaveAs(new string(szFileName));
	}

	/// <summary>
	/// Returns false at once and leaves pFldText untouched, so a caller looping on it stops on the
	/// first call.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetNextField(CDocxDotCmdFormProc* c, CSpeedStr* pFldText, HDFormProc.IDotCmdFormProc.DestDepthOption destDepthOption)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DeleteCurChar(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).DeleteCurChar();
	}

	/// <summary>
	/// The out values are written through the caller's pointers only when the managed call
	/// succeeds; on false, the caller's variables keep their earlier contents. The char is widened
	/// to int, so 'A' arrives as 65.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetPrevEntity(CDocxDotCmdFormProc* c, bool* pbIsChar, int* pnChar)
	{
		bool result = GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).GetPrevEntity(out bool isChar, out char entity);
		if (result)
		{
			*pbIsChar = isChar;
			*pnChar = entity;
		}
		return result;
	}

	/// <summary>
	/// Uses the same copy-on-success rule as GetPrevEntity; bSkipSpace is passed through unchanged.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetNextEntity(CDocxDotCmdFormProc* c, bool* pbIsChar, int* pChar, [MarshalAs(UnmanagedType.U1)] bool bSkipSpace)
	{
		bool result = GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).GetNextEntity(out bool isChar, out char entity, bSkipSpace);
		if (result)
		{
			*pbIsChar = isChar;
			*pChar = entity;
		}
		return result;
	}

	/// <summary>
	/// Copy-on-success, like the other entity getters: on false, *pbIsChar and *pnChar are left as
	/// they were.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetCurEntity(CDocxDotCmdFormProc* c, bool* pbIsChar, int* pnChar)
	{
		bool result = GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).GetCurEntity(out bool isChar, out char entity);
		if (result)
		{
			*pbIsChar = isChar;
			*pnChar = entity;
		}
		return result;
	}

	/// <summary>
	/// Forwarded as is; whether the current entity is a character or something else is up to the
	/// managed processor.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DeleteCurEntity(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).DeleteCurEntity();
	}

	/// <summary>
	/// Here r is the form processor and c the character code. Narrowing to char keeps the low 16
	/// bits only, so 0x10041 becomes 'A'.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetEntityChar(CDocxDotCmdFormProc* r, int c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)r + 40)).SetEntityChar((char)c);
	}

	/// <summary>
	/// Maps each listed property to the one with the same name. Every value without a case,
	/// including the source's own CP_TCAPS, reaches the default and comes out as CP_TCAPS.
	/// </summary>
	internal static MeldeRa.CharProp ToDocxCharProp(HDFormProc.CharProp prop)
	{
		switch (prop)
		{
		case HDFormProc.CharProp.CP_CAPS:
			return MeldeRa.CharProp.CP_CAPS;
		case HDFormProc.CharProp.CP_BOLD:
			return MeldeRa.CharProp.CP_BOLD;
		case HDFormProc.CharProp.CP_HIDDEN:
			return MeldeRa.CharProp.CP_HIDDEN;
		case HDFormProc.CharProp.CP_ITALICS:
			return MeldeRa.CharProp.CP_ITALICS;
		case HDFormProc.CharProp.CP_SMALL_CAPS:
			return MeldeRa.CharProp.CP_SMALL_CAPS;
		case HDFormProc.CharProp.CP_UNDERLINE:
			return MeldeRa.CharProp.CP_UNDERLINE;
		case HDFormProc.CharProp.CP_STRIKE:
			return MeldeRa.CharProp.CP_STRIKE;
		case HDFormProc.CharProp.CP_LCAPS:
			return MeldeRa.CharProp.CP_LCAPS;
		default:
			return MeldeRa.CharProp.CP_TCAPS;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginCharProp(CDocxDotCmdFormProc* c, HDFormProc.CharProp prop)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).BeginCharProp(ToDocxCharProp(prop));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndCharProp(CDocxDotCmdFormProc* c, HDFormProc.CharProp prop)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).EndCharProp(ToDocxCharProp(prop));
	}

	/// <summary>
	/// The font name is copied into a managed string before forwarding; EndFontName takes no name
	/// and closes the most recent one on the managed side.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginFontName(CDocxDotCmdFormProc* c, char* szFontName)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).BeginFontName(new string(szFontName));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndFontName(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).EndFontName();
	}

	/// <summary>
	/// The percentage is forwarded without any range check here; e.g. 150 is passed on as 150.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginFontZoom(CDocxDotCmdFormProc* c, int percent)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).BeginFontZoom(percent);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndFontZoom(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).EndFontZoom();
	}

	/// <summary>
	/// The link target text is copied before forwarding; EndLink closes the link on the managed
	/// side.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginLink(CDocxDotCmdFormProc* c, char* szTarget)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).BeginLink(new string(szTarget));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndLink(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).EndLink();
	}

	/// <summary>
	/// Returns true whatever the managed SetError did, so callers learn the error state through
	/// HasError.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetError(CDocxDotCmdFormProc* c, char* szError)
	{
		GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).SetError(new string(szError));
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasError(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).HasError();
	}

	/// <summary>
	/// One overload forwards text; the next forwards a symbol code, and the third, for
	/// CDocxTextBuilder, reads its handle at offset 4 instead.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Insert(CDocxDotCmdFormProc* c, char* szText)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).Insert(new string(szText));
	}

	/// <summary>
	/// Translates the native symbol code case by case. A value without a case keeps the starting
	/// Unknown, so the managed side receives Unknown rather than the call failing.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Insert(CDocxDotCmdFormProc* c, HDFormProc.SymbolCode sc)
	{
		MeldeRa.DocxDotCodeFormProc.SymbolCode symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.Unknown;
		switch (sc)
		{
		case HDFormProc.SymbolCode.Unknown:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.Unknown;
			break;
		case HDFormProc.SymbolCode.Bullet:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.Bullet;
			break;
		case HDFormProc.SymbolCode.EnDash:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.EnDash;
			break;
		case HDFormProc.SymbolCode.EmDash:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.EmDash;
			break;
		case HDFormProc.SymbolCode.SgType:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.SgType;
			break;
		case HDFormProc.SymbolCode.PgType:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.PgType;
			break;
		case HDFormProc.SymbolCode.NbSp:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.NbSp;
			break;
		case HDFormProc.SymbolCode.RsQuote:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.RsQuote;
			break;
		case HDFormProc.SymbolCode.LsQuote:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.LsQuote;
			break;
		case HDFormProc.SymbolCode.RdQuote:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.RdQuote;
			break;
		case HDFormProc.SymbolCode.LdQuote:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.LdQuote;
			break;
		case HDFormProc.SymbolCode.Ellipsis:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.Ellipsis;
			break;
		case HDFormProc.SymbolCode.NbHyphen:
			symbol = MeldeRa.DocxDotCodeFormProc.SymbolCode.NbHyphen;
			break;
		}
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).Insert(symbol);
	}

	/// <summary>
	/// Only the file name is copied and forwarded; opening and reading the file happen on the
	/// managed side.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool InsertFile(CDocxDotCmdFormProc* c, char* szFileName)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).InsertFile(new string(szFileName));
	}

	/// <summary>
	/// Returns false at once and writes nothing through pc or pBoundaryType.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool nd(CDocxDotCmdFormProc* c, int* pc, HDFormProc.IDotCmdFormProc.DestDepthOption destDepthOption, HDFormProc.IDotCmdFormProc.BoundaryType* pBoundaryType)
	{
		return false;
	}

	/// <summary>
	/// The table calls forward one to one with no checks here, so the order of BeginTable,
	/// BeginCell, EndCell, EndRow and EndTable is left to the caller and the managed processor.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginTable(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).BeginTable();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginCell(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).BeginCell();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndCell(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).EndCell();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndRow(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).EndRow();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndTable(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).EndTable();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool InTable(CDocxDotCmdFormProc* c)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).InTable();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AppendDefaultBreak(CDocxDotCmdFormProc* c, char* szText)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).AppendDefaultBreak(new string(szText));
	}

	/// <summary>
	/// Both name and value are copied into managed strings before the call.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetDocVar(CDocxDotCmdFormProc* c, char* szName, char* szValue)
	{
		return GcRootDeref((GcRootDocxDotCodeFormProc*)((int)c + 40)).SetDocVar(new string(szName), new string(szValue));
	}

	/// <summary>
	/// The first four bytes of every GcRoot struct hold a GCHandle stored as an int. Converting it
	/// back and reading Target yields the managed object, and the cast throws InvalidCastException
	/// if the target has another type.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFormProc GcRootGet(GcRootDocxFormProc* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxFormProc)handle.Target;
	}

	/// <summary>
	/// Allocates a normal, strong handle with a null target and stores it in the slot, which owns
	/// that handle until GcRootDestruct. A root must be constructed before GcRootAssign, because
	/// assignment writes through the stored handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static GcRootDocxDotCodeFormProc* GcRootConstruct(GcRootDocxDotCodeFormProc* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	/// <summary>
	/// Frees the handle so its target can be collected, then zeroes the slot so the freed value
	/// does not stay behind.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void GcRootDestruct(GcRootDocxDotCodeFormProc* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	/// <summary>
	/// Changes the target of the existing handle instead of allocating a new one. The slot's value
	/// stays the same, so reassigning several times still leaves exactly one handle to free.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static GcRootDocxDotCodeFormProc* GcRootAssign(GcRootDocxDotCodeFormProc* c, MeldeRa.DocxDotCodeFormProc t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	/// <summary>
	/// GcRootGet and GcRootDeref have identical bodies; both return the current target, which can
	/// be null.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxDotCodeFormProc GcRootGet(GcRootDocxDotCodeFormProc* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxDotCodeFormProc)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxDotCodeFormProc GcRootDeref(GcRootDocxDotCodeFormProc* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxDotCodeFormProc)handle.Target;
	}

	/// <summary>
	/// Same handle lifecycle as the GcRootDocxDotCodeFormProc family, for DocxFormProcMkr targets
	/// kept at offset 4 of the maker structs.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static GcRootDocxFormProcMkr* GcRootConstruct(GcRootDocxFormProcMkr* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void GcRootDestruct(GcRootDocxFormProcMkr* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static GcRootDocxFormProcMkr* GcRootAssign(GcRootDocxFormProcMkr* c, MeldeRa.DocxFormProcMkr t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFormProcMkr GcRootGet(GcRootDocxFormProcMkr* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxFormProcMkr)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFormProcMkr GcRootDeref(GcRootDocxFormProcMkr* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxFormProcMkr)handle.Target;
	}

	/// <summary>
	/// Same handle lifecycle, for table row definitions; SetColCnt reaches its target through
	/// GcRootDeref.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static GcRootDocxTblRowDef* GcRootConstruct(GcRootDocxTblRowDef* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void GcRootDestruct(GcRootDocxTblRowDef* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static GcRootDocxTblRowDef* GcRootAssign(GcRootDocxTblRowDef* c, MeldeRa.DocxDotCodeFormProc.DocxTblRowDef t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxDotCodeFormProc.DocxTblRowDef GcRootGet(GcRootDocxTblRowDef* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxDotCodeFormProc.DocxTblRowDef)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxDotCodeFormProc.DocxTblRowDef GcRootDeref(GcRootDocxTblRowDef* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxDotCodeFormProc.DocxTblRowDef)handle.Target;
	}

	/// <summary>
	/// Moves the contents of _Right into c and leaves _Right empty, returning c. The move either
	/// copies a short string's inline characters or takes over a long string's heap buffer.
	/// </summary>
	internal unsafe static std.wstring* WStringAssign(std.wstring* c, std.wstring* _Right)
	{
		// allocatorsEqual is fixed at 1, so allocatorsDiffer is always 0 and the else branch,
		// which moves the contents, is the one that runs.
		int allocatorsEqual = 1;
		std.wstring* result;
		// Assigning a string to itself returns at once; otherwise tidying c would also wipe the
		// source.
		if (c == (void*)_Right)
		{
			result = c;
		}
		else
		{
			int allocatorsDiffer;
			if (allocatorsEqual == 0)
			{
				allocatorsDiffer = 1;
			}
			else
			{
				allocatorsDiffer = 0;
			}
			if (allocatorsDiffer != 0 && 8u <= (uint)(*(int*)((int)_Right + 20)))
			{
				WStringAssign(c, _Right, 0u, npos);
				result = c;
			}
			else
			{
				// Releases whatever c held before its fields are overwritten.
				WStringTidy(c, true, 0u);
				// A capacity below 8 means the characters sit in the inline buffer at the start of
				// the object, so they are copied: size plus one for the terminating null, times 2
				// bytes each. Size 5 with capacity 7 copies 6 characters, 12 bytes. Otherwise c
				// takes the heap pointer from the first four bytes and the source's pointer is
				// zeroed, so the buffer has one owner.
				if ((uint)(*(int*)((int)_Right + 20)) < 8u)
				{
					uint length = (uint)(*(int*)((int)_Right + 16) + 1);
					memmove(c, (void*)_Right, length * 2);
				}
				else
				{
					*(int*)c = *(int*)_Right;
					*(int*)_Right = 0;
				}
				*(int*)((int)c + 16) = *(int*)((int)_Right + 16);
				*(int*)((int)c + 20) = *(int*)((int)_Right + 20);
				// Size and capacity have been copied by this point. Tidying the source with false
				// resets it to empty without releasing the buffer, which in the heap case now
				// belongs to c.
				WStringTidy(_Right, false, 0u);
				result = c;
			}
		}
		return result;
	}

	/// <summary>
	/// Does nothing with c.
	/// </summary>
	internal unsafe static void oi(std.q* c)
	{
	}

	/// <summary>
	/// Same handle lifecycle, for DocxFieldExtractor targets.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static GcRootDocxFieldExtractor* GcRootConstruct(GcRootDocxFieldExtractor* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void GcRootDestruct(GcRootDocxFieldExtractor* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static GcRootDocxFieldExtractor* GcRootAssign(GcRootDocxFieldExtractor* c, MeldeRa.DocxFieldExtractor t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFieldExtractor GcRootGet(GcRootDocxFieldExtractor* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxFieldExtractor)handle.Target;
	}

	/// <summary>
	/// Does nothing with c.
	/// </summary>
	internal unsafe static void IteratorBaseDestruct(std._Iterator_base12* c)
	{
	}

	/// <summary>
	/// Returns 0 and neither reads nor writes buffer.
	/// </summary>
	internal unsafe static int pf(CDocXFormProc* c, char* buffer, int bufSize)
	{
		return 0;
	}

	/// <summary>
	/// Same rule as the other IsValid: true only when the handle at offset 4 has a target.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsValid(CDocXFormProcMkr* c)
	{
		return GcRootDeref((GcRootDocxFormProcMkr*)((int)c + 4)) != null;
	}

	internal unsafe static MeldeRa.DocxFormProcMkr GetMkr(CDocXFormProcMkr* c)
	{
		return GcRootGet((GcRootDocxFormProcMkr*)((int)c + 4));
	}

	/// <summary>
	/// Stores the flag as one byte at offset 12, 1 for true and 0 for false; IsAtTrailer treats any
	/// nonzero byte as true.
	/// </summary>
	internal unsafe static void SetAtTrailer(CDocXFormProcMkr* c, [MarshalAs(UnmanagedType.U1)] bool bAtTrailer)
	{
		*(byte*)((int)c + 12) = (bAtTrailer ? ((byte)1) : ((byte)0));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsAtTrailer(CDocXFormProcMkr* c)
	{
		return *(byte*)((int)c + 12) != 0;
	}

	/// <summary>
	/// Copy constructor that delegates to DocXFormProcAssign and returns c.
	/// </summary>
	internal unsafe static CDocXFormProc* DocXFormProcConstruct(CDocXFormProc* c, CDocXFormProc* formProc)
	{
		DocXFormProcAssign(c, formProc);
		return c;
	}

	/// <summary>
	/// Copies the target of formProc's handle at offset 184 into c's own handle, so both native
	/// objects reach the same managed DocxFormProc while each keeps a separate handle. The ints at
	/// 140, 144 and 148 and the bytes at 180 and 188 are copied as plain values. c's slot at 184
	/// must already hold an allocated handle, since GcRootAssign writes through it.
	/// </summary>
	internal unsafe static void DocXFormProcAssign(CDocXFormProc* c, CDocXFormProc* formProc)
	{
		GcRootAssign((GcRootDocxFormProc*)((int)c + 184), GcRootGet((GcRootDocxFormProc*)((int)formProc + 184)));
		*(int*)((int)c + 140) = *(int*)((int)formProc + 140);
		*(int*)((int)c + 144) = *(int*)((int)formProc + 144);
		*(int*)((int)c + 148) = *(int*)((int)formProc + 148);
		*(sbyte*)((int)c + 180) = *(sbyte*)((int)formProc + 180);
		*(sbyte*)((int)c + 188) = *(sbyte*)((int)formProc + 188);
	}

	/// <summary>
	/// Unfold runs only when Open returns true and bUnfold is set. A failed open is not reported to
	/// the caller, and c is not used.
	/// </summary>
	internal unsafe static void OpenFormProc(CDocXFormProc* c, MeldeRa.DocxFormProc formProc, char* szFilename, [MarshalAs(UnmanagedType.U1)] bool bUnfold)
	{
		if (formProc.Open(new string(szFilename)) && bUnfold)
		{
			formProc.Unfold();
		}
	}

	/// <summary>
	/// Each call puts a fresh processor from CreateFormProc into the handle and zeroes the state
	/// fields at 140, 144, 148, 180 and 188 before opening, so nothing from an earlier document
	/// carries over. The handle no longer refers to the earlier DocxFormProc.
	/// </summary>
	internal unsafe static void Open(CDocXFormProc* c, char* szFilename, [MarshalAs(UnmanagedType.U1)] bool bUnfold)
	{
		GcRootAssign((GcRootDocxFormProc*)((int)c + 184), CreateFormProc(c));
		*(int*)((int)c + 140) = 0;
		*(int*)((int)c + 148) = 0;
		*(sbyte*)((int)c + 180) = 0;
		*(int*)((int)c + 144) = 0;
		*(sbyte*)((int)c + 188) = 0;
		OpenFormProc(c, GcRootGet((GcRootDocxFormProc*)((int)c + 184)), szFilename, bUnfold);
	}

	/// <summary>
	/// Unlike Paste there is no null check, so calling this while the handle has no target throws
	/// NullReferenceException.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginHidden(CDocXFormProc* c)
	{
		return GcRootDeref((GcRootDocxFormProc*)((int)c + 184)).BeginHidden();
	}

	/// <summary>
	/// Returns false without reading c.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ru(CDocXFormProc* c)
	{
		return false;
	}

	/// <summary>
	/// Returns false when no processor has been attached yet, for example before Open.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Paste(CDocXFormProc* c)
	{
		if (GcRootGet((GcRootDocxFormProc*)((int)c + 184)) == null)
		{
			return false;
		}
		return GcRootDeref((GcRootDocxFormProc*)((int)c + 184)).Paste();
	}

	/// <summary>
	/// Returns false without reading c.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool rz(CDocXFormProc* c)
	{
		return false;
	}

	/// <summary>
	/// Returns false without reading c.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool sb(CDocXFormProc* c)
	{
		return false;
	}

	/// <summary>
	/// Returns 0 without reading c.
	/// </summary>
	internal unsafe static int sj(CDocXFormProc* c)
	{
		return 0;
	}

	/// <summary>
	/// Always reports the DOCX document type, whatever c holds.
	/// </summary>
	internal unsafe static FORMPROC_SPECIFIC_TYPE GetSpecificType(CDocXFormProc* c)
	{
		return FORMPROC_SPECIFIC_TYPE.FPST_DOCX_DOC;
	}

	/// <summary>
	/// Does nothing with c or szTxt.
	/// </summary>
	internal unsafe static void sl(CDocXFormProc* c, char* szTxt)
	{
	}

	/// <summary>
	/// Works because a CDocXFormProc begins with the CTextFormProc layout, so the base span list is
	/// what comes back.
	/// </summary>
	internal unsafe static HDFormProc.ISpanList* GetSpanList(CDocXFormProc* c)
	{
		return TextFormProcGetSpanList((CTextFormProc*)c);
	}

	/// <summary>
	/// Returns false without reading c.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool td(CDocXFormProc* c)
	{
		return false;
	}

	/// <summary>
	/// Returns a new DocxFormProc on every call; c is not used.
	/// </summary>
	internal unsafe static MeldeRa.DocxFormProc CreateFormProc(CDocXFormProc* c)
	{
		return new MeldeRa.DocxFormProc();
	}

	/// <summary>
	/// Returns true without reading c.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool tr(CDocXFormProc* c)
	{
		return true;
	}

	/// <summary>
	/// CDocxTextBuilder keeps its handle at offset 4. FoldTemplate calls Clear after each field so
	/// that text from one field does not carry into the next.
	/// </summary>
	internal unsafe static void Clear(CDocxTextBuilder* c)
	{
		GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).Clear();
	}

	/// <summary>
	/// Returns the managed builder itself, which FoldTemplate hands to FoldField and
	/// CompleteTextBuilderMerges.
	/// </summary>
	internal unsafe static MeldeRa.DocxTextBuilder GetTextBuilder(CDocxTextBuilder* c)
	{
		return GcRootGet((GcRootDocxTextBuilder*)((int)c + 4));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Insert(CDocxTextBuilder* c, char* szText)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).Insert(new string(szText));
	}

	/// <summary>
	/// BeginRun and EndRun, like the other Begin and End pairs below, forward without checking
	/// pairing here.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginRun(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).BeginRun();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndRun(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).EndRun();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginEndOfRowText(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).BeginEndOfRowText();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndEndOfRowText(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).EndEndOfRowText();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginBold(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).BeginBold();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginItalic(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).BeginItalic();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginSuper(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).BeginSuper();
	}

	/// <summary>
	/// Each colour channel is a byte, 0 to 255, forwarded unchanged; e.g. pure red is 255, 0, 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginFgndColor(CDocxTextBuilder* c, byte byRed, byte byGreen, byte byBlue)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).BeginFgndColor(byRed, byGreen, byBlue);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginBgndColor(CDocxTextBuilder* c, byte byRed, byte byGreen, byte byBlue)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).BeginBgndColor(byRed, byGreen, byBlue);
	}

	/// <summary>
	/// The endnote flag and the id are passed through unchanged.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginFootnote(CDocxTextBuilder* c, [MarshalAs(UnmanagedType.U1)] bool bIsEndNote, int id)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).BeginFootnote(bIsEndNote, id);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndFootnote(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).EndFootnote();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool InsertAutoFootnoteChar(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).InsertAutoFootnoteChar();
	}

	/// <summary>
	/// Unlike the entity getters, the id is written through pnId even when the call returns false,
	/// so pnId must always point to writable memory.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BeginFootnoteRef(CDocxTextBuilder* c, [MarshalAs(UnmanagedType.U1)] bool bIsEndnote, int* pnId)
	{
		bool result = GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).BeginFootnoteRef(bIsEndnote, out int id);
		*pnId = id;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndFootnoteRef(CDocxTextBuilder* c)
	{
		return GcRootDeref((GcRootDocxTextBuilder*)((int)c + 4)).EndFootnoteRef();
	}

	/// <summary>
	/// Opens the input document, folds every field, saves to the output name and closes. It returns
	/// false only when OpenFile fails; once the file is open it returns true, whatever SaveAs does.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FoldTemplateAsDocx(char* szInFileName, char* szOutFileName, IFieldParser* pParser, char* szError, int cbError)
	{
		MeldeRa.DocxMarkupViewProc docxMarkupViewProc = new MeldeRa.DocxMarkupViewProc();
		if (docxMarkupViewProc.OpenFile(new string(szInFileName)))
		{
			FoldTemplate(docxMarkupViewProc, pParser);
			docxMarkupViewProc.SaveAs(new string(szOutFileName));
			docxMarkupViewProc.Close();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Folds each field of an open document, using a single text builder that is reused for all
	/// fields.
	/// </summary>
	internal unsafe static void FoldTemplate(MeldeRa.DocxMarkupViewProc docxMarkupViewProc, IFieldParser* pParser)
	{
		CDocxTextBuilder cDocxTextBuilder;
		// The builder lives on the stack, and only its handle slot at offset 4 is set up, which is
		// all the CDocxTextBuilder forwarders touch.
		GcRootConstruct((GcRootDocxTextBuilder*)((int)(&cDocxTextBuilder) + 4));
		GcRootAssign((GcRootDocxTextBuilder*)((int)(&cDocxTextBuilder) + 4), docxMarkupViewProc.CreateTextBuilder());
		// Each pass reads the field text and table flag, lets the native parser fill the builder,
		// folds the builder into the field and clears it for the next one.
		while (docxMarkupViewProc.GetNextField())
		{
			docxMarkupViewProc.GetFieldInfo(out string fldTxt, out bool inTbl);
			// fixed pins the managed string so the native parser sees a stable pointer during the
			// call. A .NET string ends with a null character, so the parser can read it as a C
			// wide string.
			fixed (char* szFldTxt = fldTxt)
			{
				ParseField(pParser, szFldTxt, inTbl, &cDocxTextBuilder);
			}
			docxMarkupViewProc.FoldField(GetTextBuilder(&cDocxTextBuilder));
			Clear(&cDocxTextBuilder);
		}
		// Pending merges are completed before the handle is freed, because GcRootDestruct releases
		// the only route from the native struct to the builder.
		docxMarkupViewProc.CompleteTextBuilderMerges(GetTextBuilder(&cDocxTextBuilder));
		GcRootDestruct((GcRootDocxTextBuilder*)((int)(&cDocxTextBuilder) + 4));
	}

	/// <summary>
	/// Same handle lifecycle, for DocxFormProc targets kept at offset 184 of CDocXFormProc.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static GcRootDocxFormProc* GcRootConstruct(GcRootDocxFormProc* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	/// <summary>
	/// Copy constructor: allocates a new handle to the same target instead of copying the handle
	/// value, so each root frees its own handle and destroying one leaves the other usable.
	/// </summary>
	[SpecialName]
	internal unsafe static GcRootDocxFormProc* GcRootConstruct(GcRootDocxFormProc* c, GcRootDocxFormProc* r)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)r);
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(handle.Target)).ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void GcRootDestruct(GcRootDocxFormProc* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static GcRootDocxFormProc* GcRootAssign(GcRootDocxFormProc* c, MeldeRa.DocxFormProc t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFormProc GcRootDeref(GcRootDocxFormProc* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxFormProc)handle.Target;
	}

	/// <summary>
	/// Same handle lifecycle, for DocxTextBuilder targets; FoldTemplate constructs and destroys one
	/// around its loop.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static GcRootDocxTextBuilder* GcRootConstruct(GcRootDocxTextBuilder* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void GcRootDestruct(GcRootDocxTextBuilder* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static GcRootDocxTextBuilder* GcRootAssign(GcRootDocxTextBuilder* c, MeldeRa.DocxTextBuilder t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxTextBuilder GcRootGet(GcRootDocxTextBuilder* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxTextBuilder)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxTextBuilder GcRootDeref(GcRootDocxTextBuilder* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxTextBuilder)handle.Target;
	}

	/// <summary>
	/// Does nothing with c.
	/// </summary>
	internal unsafe static void va(std.p* c)
	{
	}

	/// <summary>
	/// Does nothing with c.
	/// </summary>
	internal unsafe static void vg(std.bj* c)
	{
	}

	/// <summary>
	/// Runs the element's native destructor in place; its storage is not released here.
	/// </summary>
	internal unsafe static void Destroy(std.InsertLevelAllocator* _Alval, SDocxInsertLevel* _Pdest)
	{
		InsertLevelDestruct(_Pdest);
	}

	/// <summary>
	/// Does nothing with either pointer.
	/// </summary>
	internal unsafe static void Destroy(std.InsertLevelPtrAllocator* _Alval, SDocxInsertLevel** _Pdest)
	{
	}

	/// <summary>
	/// Does nothing with either pointer.
	/// </summary>
	internal unsafe static void Destroy(std.ContainerProxyAllocator* _Alval, std._Container_proxy* _Pdest)
	{
	}

	/// <summary>
	/// Returns 0 without reading c.
	/// </summary>
	internal unsafe static int wa(CDocxModelToHdTplFormProcMkr* c)
	{
		return 0;
	}

	/// <summary>
	/// The model processor keeps its handle at offset 4; the error text is copied before
	/// forwarding.
	/// </summary>
	internal unsafe static void SetError(CDocxModelToHdTplFormProc* c, char* szError)
	{
		GcRootDeref((GcRootDocxModelToHdTplFormProc*)((int)c + 4)).SetError(new string(szError));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Insert(CDocxModelToHdTplFormProc* c, char* szText)
	{
		return GcRootDeref((GcRootDocxModelToHdTplFormProc*)((int)c + 4)).Insert(new string(szText));
	}

	/// <summary>
	/// Frees the maker with the native single-pointer delete, so pMkr must have been allocated by
	/// the native new; c is not involved.
	/// </summary>
	internal unsafe static void DeleteMkr(CDocxModelToHdTplFormProc* c, IMarkupToHDTplMkr* pMkr)
	{
		delete(pMkr);
	}

	/// <summary>
	/// Destroying the maker struct frees only its managed handle at offset 4.
	/// </summary>
	internal unsafe static void ModelToHdTplFormProcMkrDestruct(CDocxModelToHdTplFormProcMkr* c)
	{
		GcRootDestruct((GcRootDocxModelToHdTplFormProcMkr*)((int)c + 4));
	}

	/// <summary>
	/// Same handle lifecycle, for DocxModelToHdTplFormProcMkr targets.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static GcRootDocxModelToHdTplFormProcMkr* GcRootConstruct(GcRootDocxModelToHdTplFormProcMkr* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void GcRootDestruct(GcRootDocxModelToHdTplFormProcMkr* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static GcRootDocxModelToHdTplFormProcMkr* GcRootAssign(GcRootDocxModelToHdTplFormProcMkr* c, MeldeRa.DocxModelToHdTplFormProcMkr t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxModelToHdTplFormProcMkr GcRootGet(GcRootDocxModelToHdTplFormProcMkr* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxModelToHdTplFormProcMkr)handle.Target;
	}

	/// <summary>
	/// Same handle lifecycle, for DocxModelToHdTplFormProc targets used by SetError and Insert
	/// above.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static GcRootDocxModelToHdTplFormProc* GcRootConstruct(GcRootDocxModelToHdTplFormProc* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void GcRootDestruct(GcRootDocxModelToHdTplFormProc* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static GcRootDocxModelToHdTplFormProc* GcRootAssign(GcRootDocxModelToHdTplFormProc* c, MeldeRa.DocxModelToHdTplFormProc t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxModelToHdTplFormProc GcRootDeref(GcRootDocxModelToHdTplFormProc* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (MeldeRa.DocxModelToHdTplFormProc)handle.Target;
	}

	/// <summary>
	/// Same handle lifecycle, for CMarkupToHdTplParserWrapper targets.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static GcRootParserWrapper* GcRootConstruct(GcRootParserWrapper* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void GcRootDestruct(GcRootParserWrapper* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static GcRootParserWrapper* GcRootAssign(GcRootParserWrapper* c, CMarkupToHdTplParserWrapper t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	[SecuritySafeCritical]
	internal unsafe static CMarkupToHdTplParserWrapper GcRootGet(GcRootParserWrapper* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (CMarkupToHdTplParserWrapper)handle.Target;
	}

	[SecuritySafeCritical]
	internal unsafe static CMarkupToHdTplParserWrapper GcRootDeref(GcRootParserWrapper* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (CMarkupToHdTplParserWrapper)handle.Target;
	}

	/// <summary>
	/// If __native_dllmain_reason is uint.MaxValue, meaning it was never set, loading is allowed.
	/// If it is set but __native_vcclrit_reason is also set, loading is allowed too. Otherwise
	/// loading is allowed only when the DllMain reason is neither 1, process attach, nor 0, process
	/// detach: reason 2, thread attach, gives true and reason 1 gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeLoadAllowed()
	{
		int dllMainReasonSet;
		if (__native_dllmain_reason != uint.MaxValue)
		{
			dllMainReasonSet = 1;
		}
		else
		{
			dllMainReasonSet = 0;
		}
		if (dllMainReasonSet == 0)
		{
			return true;
		}
		int vcclritReasonSet;
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			vcclritReasonSet = 1;
		}
		else
		{
			vcclritReasonSet = 0;
		}
		if (vcclritReasonSet != 0)
		{
			return true;
		}
		int allowed;
		if (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u)
		{
			allowed = 1;
		}
		else
		{
			allowed = 0;
		}
		return allowed != 0;
	}

	/// <summary>
	/// Keeps both the original failure and the one that occurred during cleanup, so neither is
	/// lost.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds the handler to the shared ModuleUninitializer list; InitializeUninitializer registers
	/// OnDomainUnload this way.
	/// </summary>
	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Reads the native GUID field by field: a 4-byte value at offset 0, 2-byte values at 4 and 6,
	/// then single bytes at 8 through 15, in the same order the Guid constructor takes them.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Guid ToManagedGuid(_GUID* guid)
	{
		return new Guid((uint)(*(int*)guid), *(ushort*)((int)guid + 4), *(ushort*)((int)guid + 6), *(byte*)((int)guid + 8), *(byte*)((int)guid + 9), *(byte*)((int)guid + 10), *(byte*)((int)guid + 11), *(byte*)((int)guid + 12), *(byte*)((int)guid + 13), *(byte*)((int)guid + 14), *(byte*)((int)guid + 15));
	}

	/// <summary>
	/// Ignores cookie and always returns 0.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when per-process initialization is needed but not done. Also true when native
	/// initialization is needed, not done, and the native startup state is still uninitialized, so
	/// a native start already under way does not count as pending.
	/// </summary>
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInitializationPending()
	{
		int pending;
		if ((HasPerProcess() && !perProcessInitialized) || (HasNative() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized))
		{
			pending = 1;
		}
		else
		{
			pending = 0;
		}
		return pending != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetProcessStartupFlag()
	{
		return processStartupFlag;
	}

	/// <summary>
	/// Each Reset method puts one flag or state back to its starting value without touching the
	/// others, so a full reset needs all of them.
	/// </summary>
	internal static void ResetInitializedFlag()
	{
		moduleInitialized = 0;
	}

	internal static void ResetUnloadFlag()
	{
		unloadHandled = 0;
	}

	internal static void ResetNativeFlag()
	{
		isNativeInitialized = false;
	}

	internal static void ResetProcessInitState()
	{
		processInitState = Progress.State.NotStarted;
	}

	internal static void ResetNativeInitState()
	{
		nativeInitState = Progress.State.NotStarted;
	}

	internal static void ResetAppDomainInitState()
	{
		appDomainInitState = Progress.State.NotStarted;
	}

	internal static void ResetVtableInitState()
	{
		vtableInitState = Progress.State.NotStarted;
	}

	/// <summary>
	/// Stores the stage message before the step runs, so a failure in DefaultDomainInitialize is
	/// reported with this text by LanguageSupportInitialize.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void InitializeDefaultDomain(LanguageSupport* c)
	{
		GcRootAssign((GcRootString*)c, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		DefaultDomainInitialize();
	}

	/// <summary>
	/// Stores its own stage message first, then registers OnDomainUnload to run when the domain
	/// unloads.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void InitializeUninitializer(LanguageSupport* c)
	{
		GcRootAssign((GcRootString*)c, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(OnDomainUnload);
	}

	[SecurityCritical]
	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks, then clears perProcessInitialized. Only when this module started
	/// the native runtime does it call _cexit and reset the native startup state, so a runtime
	/// started elsewhere keeps running. nativeInitialized is cleared in both cases, and the method
	/// always returns 0.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int DomainExitCallback(void* cookie)
	{
		_exit_callback();
		perProcessInitialized = false;
		if (nativeStartedByModule)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			nativeStartedByModule = false;
		}
		nativeInitialized = false;
		return 0;
	}

	/// <summary>
	/// Does nothing before the module is initialized, and the Interlocked.Exchange lets only the
	/// first call through even if the event fires again or on several threads. domainCount is
	/// decremented before the app exit callbacks run, and only the call that takes it to 0 also
	/// uninitializes the default domain; with two domains loaded, the first unload leaves 1 and
	/// skips that step.
	/// </summary>
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		if (moduleInitialized == 0)
		{
			return;
		}
		if (Interlocked.Exchange(ref unloadHandled, 1) == 0)
		{
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				DefaultDomainUninitialize();
			}
		}
	}

	/// <summary>
	/// Undoes the domain count the same way OnDomainUnload does, but without its guards, since it
	/// runs only after LanguageSupportInitialize has raised the count. A failure during cleanup is
	/// rethrown as a nested load exception that carries both the original and the cleanup
	/// exception.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void CleanupAfterFailure(LanguageSupport* c, Exception innerException)
	{
		try
		{
			bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				DefaultDomainUninitialize();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// LanguageSupport begins with a GcRootString, so its message handle sits in the first four
	/// bytes.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* LanguageSupportConstruct(LanguageSupport* c)
	{
		GcRootConstruct((GcRootString*)c);
		return c;
	}

	[SecurityCritical]
	internal unsafe static void LanguageSupportDestruct(LanguageSupport* c)
	{
		GcRootDestruct((GcRootString*)c);
	}

	/// <summary>
	/// Stores a general failure message, raises domainCount and initializes the module. On any
	/// failure it undoes what was started and throws ModuleLoadException with whichever stage
	/// message was stored last.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void LanguageSupportInitialize(LanguageSupport* c)
	{
		bool initStarted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			GcRootAssign((GcRootString*)c, "The C++ module failed to load.\n");
			// The increment and the flag update sit in the finally of an empty try inside a
			// constrained region, which a thread abort cannot interrupt. As a result initStarted
			// is true exactly when domainCount was raised.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref domainCount);
				initStarted = true;
			}
			InitializeModule(c);
		}
		catch (Exception innerException)
		{
			// Cleanup runs only when the domain count was actually raised, so a failure before the
			// increment does not lower it.
			if (initStarted)
			{
				CleanupAfterFailure(c, innerException);
			}
			// The message is the text from the most recent GcRootAssign on this LanguageSupport,
			// which names the stage that failed.
			ThrowModuleLoadException(GcRootGetString((GcRootString*)c), innerException);
		}
		catch
		{
			if (initStarted)
			{
				CleanupAfterFailure(c, null);
			}
			ThrowModuleLoadException(GcRootGetString((GcRootString*)c), null);
		}
	}

	/// <summary>
	/// Same handle lifecycle, for the message string inside LanguageSupport.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static GcRootString* GcRootConstruct(GcRootString* c)
	{
		*(int*)c = (int)((IntPtr)GCHandle.Alloc(null)).ToPointer();
		return c;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void GcRootDestruct(GcRootString* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static GcRootString* GcRootAssign(GcRootString* c, string t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		handle.Target = t;
		return c;
	}

	/// <summary>
	/// Returns the stored message, or null if the root was never assigned.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GcRootGetString(GcRootString* c)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)c);
		return (string)handle.Target;
	}

	/// <summary>
	/// Returns the boxed GCHandle when a lock handle is stored, and null otherwise, which is why
	/// the return type is ValueType.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetLockHandle()
	{
		if (lockHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(lockHandle));
		}
		return null;
	}

	/// <summary>
	/// Clears the raw handle before storing the new object.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		lockHandle = null;
		StoreLockObject(value);
	}

	/// <summary>
	/// True when GetLockObject returns an object, false when it returns null.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockCreated()
	{
		int created;
		if (GetLockObject() == null)
		{
			created = 0;
		}
		else
		{
			created = 1;
		}
		return created != 0;
	}

	/// <summary>
	/// Creates the lock object on first use and starts the count from 0, so the first call leaves
	/// it at 1 and a second call leaves it at 2.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockRef()
	{
		if (!IsLockCreated())
		{
			SetLockObject(new object());
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	/// <summary>
	/// Clears the lock object when the last reference goes; two adds and two releases take the
	/// count 1, 2, 1, 0, and the clear happens at 0.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ReleaseLockRef()
	{
		lockRefCount--;
		if (lockRefCount == 0)
		{
			ClearLockObject();
		}
	}

	/// <summary>
	/// Adds a reference, then reports whether a lock object exists afterwards.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireLockRef()
	{
		AddLockRef();
		return IsLockCreated();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLock()
	{
		ReleaseLockRef();
	}

	/// <summary>
	/// The 128-byte block holds 32 four-byte function pointers, hence the size of 32. Begin and end
	/// are set to the same encoded pointer, which marks the list as empty. Returns 1 only when
	/// AcquireLockRef reports a lock; otherwise it returns 0 without allocating.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool expected = true;
		int initialized = 0;
		if (AcquireLockRef() == expected)
		{
			IntPtr block = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)EncodePointer(block.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			initialized = 1;
		}
		return initialized;
	}

	/// <summary>
	/// Same set-up for the per-domain list, except that it returns 1 whether or not the block was
	/// allocated.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool expected = true;
		if (AcquireLockRef() == expected)
		{
			IntPtr block = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Takes the module that contains the ThisModule type, so tokens are resolved against this
	/// module.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The incoming value is a metadata method token, not a callable pointer. It is resolved
	/// against this module, and the function pointer of the resolved method is what callers invoke.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
