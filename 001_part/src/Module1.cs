using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using c;

internal partial class Module1
{
	[FixedAddressValueType]
	internal static int jv;

	[FixedAddressValueType]
	internal static c.Progress.State jy;

	[FixedAddressValueType]
	internal static bool ka;

	[FixedAddressValueType]
	internal static c.Progress.State kd;

	[FixedAddressValueType]
	internal static int kf;

	[FixedAddressValueType]
	internal static c.Progress.State ki;

	[FixedAddressValueType]
	internal static c.Progress.State kl;

	[FixedAddressValueType]
	internal static unsafe void* la;

	[FixedAddressValueType]
	internal static int lb;

	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi, EntryPoint = "DecodePointer", SetLastError = false, ThrowOnUnmappableChar = false)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* DecodePointer(void* Ptr);

	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encoded_null", SetLastError = false, ThrowOnUnmappableChar = false)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* _encoded_null();

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Winapi, EntryPoint = "EncodePointer", SetLastError = false, ThrowOnUnmappableChar = false)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public unsafe static extern void* EncodePointer(void* Ptr);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zb(CSpeedStr* p0, char* p1);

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
	internal unsafe static extern CSpeedStr* zc(CSpeedStr* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zd(CSpeedStr* p0);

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
	internal unsafe static extern CBaseDotCmdFormProc* zh(CBaseDotCmdFormProc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void zi(CBaseDotCmdFormProc* p0);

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
	internal unsafe static extern std.exception* zn(std.exception* p0, std.exception* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern std.exception* zn(std.exception* p0, sbyte** p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zo(std.exception* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern char* zp(RWWString* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern std.i* UTF8ToWide(std.i* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern HDFileName* zq(HDFileName* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zr(HDFileName* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern RWWString* zs(HDFileName* p0, RWWString* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zt(HDFileName* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int CopyFileW(char* p0, char* p1, int p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern HWND__* GetActiveWindow();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int MessageBoxW(HWND__* p0, char* p1, char* p2, uint p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zu(RWWString* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern std._Container_base12* zv(std._Container_base12* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zw(std._Container_base12* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void zx(std._Container_base12* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CRtfFormProc* zy(CRtfFormProc* p0, std.i* p1, HDFormProc.FormProcMode p2, [MarshalAs(UnmanagedType.U1)] bool p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CWordDoc* zz(CWordDoc* p0, IDispatch* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void aaa(CWordDoc* p0);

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

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void SysFreeString(char* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern FileType GetFileType(HDFileName* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void _com_issue_error(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CTxtFormProc* aaf(CTxtFormProc* p0, std.i* p1, HDFormProc.FormProcMode p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern HDFileName* zq(HDFileName* p0, char* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CTextFormProc* aag(CTextFormProc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CTextFormProc* aag(CTextFormProc* p0, CTextFormProc* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern CTextFormProc* aag(CTextFormProc* p0, HDFormProc.FormProcMode p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void aah(CTextFormProc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void aai(CTextFormProc* p0, CTextFormProc* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern HDFormProc.ISpanList* aaj(CTextFormProc* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern HDFormProc.ISpanItem* aak(CTextFormProc* p0, char* p1, char* p2, HDFormProc.STMT_TYPE p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern RWCollectable* aal(RWOrdered* p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern char* wcsncpy(char* p0, char* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal unsafe static extern void* _getFiberPtrId();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _amsg_exit(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal static extern void __security_init_cookie();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void Sleep(uint p0);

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
	internal unsafe static extern void vx(SDocxInsertLevel* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern std.i* og(std.i* p0, std.i* p1, uint p2, uint p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern void oh(std.i* p0, [MarshalAs(UnmanagedType.U1)] bool p1, uint p2);

	internal const uint fy = uint.MaxValue;

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool aam(IFieldParser* p0, char* p1, [MarshalAs(UnmanagedType.U1)] bool p2, CDocxTextBuilder* p3);

	internal unsafe static void delete(void* c, void* r)
	{
	}

	internal unsafe static void lo(HDFormProc.SDotCmdCharProps* c)
	{
		zd((CSpeedStr*)((int)c + 48));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ls(CDocxDotCmdMkr* c)
	{
		int result;
		if (oa((l*)((int)c + 4)) != null)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		bool result2 = (byte)result != 0;
		return result2;
	}

	internal unsafe static MeldeRa.DocxFormProcMkr lt(CDocxDotCmdMkr* c)
	{
		MeldeRa.DocxFormProcMkr result = nz((l*)((int)c + 4));
		return result;
	}

	internal unsafe static void lw(CDocxTblRowDef* c, int nColCnt)
	{
		of((m*)((int)c + 4)).ColCnt = nColCnt;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mb(CDocxDotCmdFormProc* c, char* szFileName)
	{
		bool result = nv((k*)((int)c + 40)).SaveAs(new string(szFileName));
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool md(CDocxDotCmdFormProc* c, CSpeedStr* pFldText, HDFormProc.IDotCmdFormProc.DestDepthOption destDepthOption)
	{
		bool result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool me(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).DeleteCurChar();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mf(CDocxDotCmdFormProc* c, bool* pbIsChar, int* pnChar)
	{
		char entity = default(char);
		bool isChar = default(bool);
		bool result = nv((k*)((int)c + 40)).GetPrevEntity(out isChar, out entity);
		bool result2;
		if (result)
		{
			*pbIsChar = isChar;
			*pnChar = entity;
		}
		result2 = result;
		return result2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mg(CDocxDotCmdFormProc* c, bool* pbIsChar, int* pChar, [MarshalAs(UnmanagedType.U1)] bool bSkipSpace)
	{
		char entity = default(char);
		bool isChar = default(bool);
		bool result = nv((k*)((int)c + 40)).GetNextEntity(out isChar, out entity, bSkipSpace);
		bool result2;
		if (result)
		{
			*pbIsChar = isChar;
			*pChar = entity;
		}
		result2 = result;
		return result2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mh(CDocxDotCmdFormProc* c, bool* pbIsChar, int* pnChar)
	{
		char entity = default(char);
		bool isChar = default(bool);
		bool result = nv((k*)((int)c + 40)).GetCurEntity(out isChar, out entity);
		bool result2;
		if (result)
		{
			*pbIsChar = isChar;
			*pnChar = entity;
		}
		result2 = result;
		return result2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mi(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).DeleteCurEntity();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mj(CDocxDotCmdFormProc* r, int c)
	{
		bool result = nv((k*)((int)r + 40)).SetEntityChar((char)c);
		return result;
	}

	internal static MeldeRa.CharProp mk(HDFormProc.CharProp prop)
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
	internal unsafe static bool ml(CDocxDotCmdFormProc* c, HDFormProc.CharProp prop)
	{
		bool result = nv((k*)((int)c + 40)).BeginCharProp(mk(prop));
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mm(CDocxDotCmdFormProc* c, HDFormProc.CharProp prop)
	{
		bool result = nv((k*)((int)c + 40)).EndCharProp(mk(prop));
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mn(CDocxDotCmdFormProc* c, char* szFontName)
	{
		string szFontName2 = null;
		szFontName2 = new string(szFontName);
		bool result = nv((k*)((int)c + 40)).BeginFontName(szFontName2);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mo(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).EndFontName();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mp(CDocxDotCmdFormProc* c, int percent)
	{
		bool result = nv((k*)((int)c + 40)).BeginFontZoom(percent);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mq(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).EndFontZoom();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mr(CDocxDotCmdFormProc* c, char* szTarget)
	{
		string szTarget2 = null;
		szTarget2 = new string(szTarget);
		bool result = nv((k*)((int)c + 40)).BeginLink(szTarget2);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ms(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).EndLink();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mu(CDocxDotCmdFormProc* c, char* szError)
	{
		string szError2 = null;
		szError2 = new string(szError);
		((MeldeRa.DocxBaseFormProc)nv((k*)((int)c + 40))).SetError(szError2);
		bool result = true;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mw(CDocxDotCmdFormProc* c)
	{
		bool result = ((MeldeRa.DocxBaseFormProc)nv((k*)((int)c + 40))).HasError();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mx(CDocxDotCmdFormProc* c, char* szText)
	{
		string szText2 = null;
		szText2 = new string(szText);
		bool result = nv((k*)((int)c + 40)).Insert(szText2);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool mx(CDocxDotCmdFormProc* c, HDFormProc.SymbolCode sc)
	{
		MeldeRa.DocxDotCodeFormProc.SymbolCode sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.Unknown;
		switch (sc)
		{
		case HDFormProc.SymbolCode.Unknown:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.Unknown;
			break;
		case HDFormProc.SymbolCode.Bullet:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.Bullet;
			break;
		case HDFormProc.SymbolCode.EnDash:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.EnDash;
			break;
		case HDFormProc.SymbolCode.EmDash:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.EmDash;
			break;
		case HDFormProc.SymbolCode.SgType:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.SgType;
			break;
		case HDFormProc.SymbolCode.PgType:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.PgType;
			break;
		case HDFormProc.SymbolCode.NbSp:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.NbSp;
			break;
		case HDFormProc.SymbolCode.RsQuote:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.RsQuote;
			break;
		case HDFormProc.SymbolCode.LsQuote:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.LsQuote;
			break;
		case HDFormProc.SymbolCode.RdQuote:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.RdQuote;
			break;
		case HDFormProc.SymbolCode.LdQuote:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.LdQuote;
			break;
		case HDFormProc.SymbolCode.Ellipsis:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.Ellipsis;
			break;
		case HDFormProc.SymbolCode.NbHyphen:
			sc2 = MeldeRa.DocxDotCodeFormProc.SymbolCode.NbHyphen;
			break;
		}
		bool result2 = nv((k*)((int)c + 40)).Insert(sc2);
		return result2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool my(CDocxDotCmdFormProc* c, char* szFileName)
	{
		string szFileName2 = null;
		szFileName2 = new string(szFileName);
		bool result = nv((k*)((int)c + 40)).InsertFile(szFileName2);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool nd(CDocxDotCmdFormProc* c, int* pc, HDFormProc.IDotCmdFormProc.DestDepthOption destDepthOption, HDFormProc.IDotCmdFormProc.BoundaryType* pBoundaryType)
	{
		bool result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ng(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).BeginTable();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ni(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).BeginCell();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool nj(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).EndCell();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool nk(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).EndRow();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool nl(CDocxDotCmdFormProc* c)
	{
		bool result = nv((k*)((int)c + 40)).EndTable();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool nm(CDocxDotCmdFormProc* c)
	{
		bool result = ((MeldeRa.DocxBaseFormProc)nv((k*)((int)c + 40))).InTable();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool nn(CDocxDotCmdFormProc* c, char* szText)
	{
		bool result = nv((k*)((int)c + 40)).AppendDefaultBreak(new string(szText));
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool no(CDocxDotCmdFormProc* c, char* szName, char* szValue)
	{
		bool result = ((MeldeRa.DocxBaseFormProc)nv((k*)((int)c + 40))).SetDocVar(new string(szName), new string(szValue));
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFormProc nq(j* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxFormProc result = (MeldeRa.DocxFormProc)gCHandle.Target;
		return result;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static k* nr(k* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void ns(k* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static k* nt(k* c, MeldeRa.DocxDotCodeFormProc t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		k* result = c;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxDotCodeFormProc nu(k* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxDotCodeFormProc result = (MeldeRa.DocxDotCodeFormProc)gCHandle.Target;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxDotCodeFormProc nv(k* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxDotCodeFormProc result = (MeldeRa.DocxDotCodeFormProc)gCHandle.Target;
		return result;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static l* nw(l* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void nx(l* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static l* ny(l* c, MeldeRa.DocxFormProcMkr t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		l* result = c;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFormProcMkr nz(l* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxFormProcMkr result = (MeldeRa.DocxFormProcMkr)gCHandle.Target;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFormProcMkr oa(l* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxFormProcMkr result = (MeldeRa.DocxFormProcMkr)gCHandle.Target;
		return result;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static m* ob(m* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void oc(m* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static m* od(m* c, MeldeRa.DocxDotCodeFormProc.DocxTblRowDef t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		m* result = c;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxDotCodeFormProc.DocxTblRowDef oe(m* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxDotCodeFormProc.DocxTblRowDef result = (MeldeRa.DocxDotCodeFormProc.DocxTblRowDef)gCHandle.Target;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxDotCodeFormProc.DocxTblRowDef of(m* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxDotCodeFormProc.DocxTblRowDef result = (MeldeRa.DocxDotCodeFormProc.DocxTblRowDef)gCHandle.Target;
		return result;
	}

	internal unsafe static std.i* og(std.i* c, std.i* _Right)
	{
		int _0 = 1;
		std.i* result;
		if (c == (void*)_Right)
		{
			result = c;
		}
		else
		{
			int num;
			if (_0 == 0)
			{
				num = 1;
			}
			else
			{
				num = 0;
			}
			if ((byte)num != 0 && 8u <= (uint)(*(int*)((int)_Right + 20)))
			{
				og(c, _Right, 0u, fy);
				result = c;
			}
			else
			{
				oh(c, true, 0u);
				if ((uint)(*(int*)((int)_Right + 20)) < 8u)
				{
					uint num2 = (uint)(*(int*)((int)_Right + 16) + 1);
					memmove(c, (void*)_Right, num2 * 2);
				}
				else
				{
					*(int*)c = *(int*)_Right;
					*(int*)_Right = 0;
				}
				*(int*)((int)c + 16) = *(int*)((int)_Right + 16);
				*(int*)((int)c + 20) = *(int*)((int)_Right + 20);
				oh(_Right, false, 0u);
				result = c;
			}
		}
		return result;
	}

	internal unsafe static void oi(std.q* c)
	{
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static ba* ov(ba* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void ow(ba* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ba* ox(ba* c, MeldeRa.DocxFieldExtractor t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		ba* result = c;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFieldExtractor oy(ba* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxFieldExtractor result = (MeldeRa.DocxFieldExtractor)gCHandle.Target;
		return result;
	}

	internal unsafe static void oz(std._Iterator_base12* c)
	{
	}

	internal unsafe static int pf(CDocXFormProc* c, char* buffer, int bufSize)
	{
		int result = 0;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool pm(CDocXFormProcMkr* c)
	{
		int result;
		if (oa((l*)((int)c + 4)) != null)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		bool result2 = (byte)result != 0;
		return result2;
	}

	internal unsafe static MeldeRa.DocxFormProcMkr pn(CDocXFormProcMkr* c)
	{
		MeldeRa.DocxFormProcMkr result = nz((l*)((int)c + 4));
		return result;
	}

	internal unsafe static void po(CDocXFormProcMkr* c, [MarshalAs(UnmanagedType.U1)] bool bAtTrailer)
	{
		*(byte*)((int)c + 12) = (bAtTrailer ? ((byte)1) : ((byte)0));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool pp(CDocXFormProcMkr* c)
	{
		bool result = *(byte*)((int)c + 12) != 0;
		return result;
	}

	internal unsafe static CDocXFormProc* pt(CDocXFormProc* c, CDocXFormProc* formProc)
	{
		pu(c, formProc);
		CDocXFormProc* result = c;
		return result;
	}

	internal unsafe static void pu(CDocXFormProc* c, CDocXFormProc* formProc)
	{
		ur((j*)((int)c + 184), nq((j*)((int)formProc + 184)));
		*(int*)((int)c + 140) = *(int*)((int)formProc + 140);
		*(int*)((int)c + 144) = *(int*)((int)formProc + 144);
		*(int*)((int)c + 148) = *(int*)((int)formProc + 148);
		*(sbyte*)((int)c + 180) = *(sbyte*)((int)formProc + 180);
		*(sbyte*)((int)c + 188) = *(sbyte*)((int)formProc + 188);
	}

	internal unsafe static void tp(CDocXFormProc* c, MeldeRa.DocxFormProc formProc, char* szFilename, [MarshalAs(UnmanagedType.U1)] bool bUnfold)
	{
		if (formProc.Open(new string(szFilename)) && bUnfold)
		{
			formProc.Unfold();
		}
	}

	internal unsafe static void pw(CDocXFormProc* c, char* szFilename, [MarshalAs(UnmanagedType.U1)] bool bUnfold)
	{
		ur((j*)((int)c + 184), tq(c));
		*(int*)((int)c + 140) = 0;
		*(int*)((int)c + 148) = 0;
		*(sbyte*)((int)c + 180) = 0;
		*(int*)((int)c + 144) = 0;
		*(sbyte*)((int)c + 188) = 0;
		tp(c, nq((j*)((int)c + 184)), szFilename, bUnfold);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool rf(CDocXFormProc* c)
	{
		bool result = us((j*)((int)c + 184)).BeginHidden();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ru(CDocXFormProc* c)
	{
		bool result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool rv(CDocXFormProc* c)
	{
		bool result;
		if (nq((j*)((int)c + 184)) == null)
		{
			result = false;
		}
		else
		{
			result = us((j*)((int)c + 184)).Paste();
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool rz(CDocXFormProc* c)
	{
		bool result = false;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool sb(CDocXFormProc* c)
	{
		bool result = false;
		return result;
	}

	internal unsafe static int sj(CDocXFormProc* c)
	{
		int result = 0;
		return result;
	}

	internal unsafe static FORMPROC_SPECIFIC_TYPE sk(CDocXFormProc* c)
	{
		FORMPROC_SPECIFIC_TYPE result = FORMPROC_SPECIFIC_TYPE.FPST_DOCX_DOC;
		return result;
	}

	internal unsafe static void sl(CDocXFormProc* c, char* szTxt)
	{
	}

	internal unsafe static HDFormProc.ISpanList* sv(CDocXFormProc* c)
	{
		HDFormProc.ISpanList* result = aaj((CTextFormProc*)c);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool td(CDocXFormProc* c)
	{
		bool result = false;
		return result;
	}

	internal unsafe static MeldeRa.DocxFormProc tq(CDocXFormProc* c)
	{
		MeldeRa.DocxFormProc result = new MeldeRa.DocxFormProc();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool tr(CDocXFormProc* c)
	{
		bool result = true;
		return result;
	}

	internal unsafe static void tv(CDocxTextBuilder* c)
	{
		ux((bg*)((int)c + 4)).Clear();
	}

	internal unsafe static MeldeRa.DocxTextBuilder tw(CDocxTextBuilder* c)
	{
		MeldeRa.DocxTextBuilder result = uw((bg*)((int)c + 4));
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool tx(CDocxTextBuilder* c, char* szText)
	{
		bool result = ux((bg*)((int)c + 4)).Insert(new string(szText));
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ty(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).BeginRun();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool tz(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).EndRun();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ua(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).BeginEndOfRowText();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ub(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).EndEndOfRowText();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool uc(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).BeginBold();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ud(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).BeginItalic();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ue(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).BeginSuper();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool uf(CDocxTextBuilder* c, byte byRed, byte byGreen, byte byBlue)
	{
		bool result = ux((bg*)((int)c + 4)).BeginFgndColor(byRed, byGreen, byBlue);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ug(CDocxTextBuilder* c, byte byRed, byte byGreen, byte byBlue)
	{
		bool result = ux((bg*)((int)c + 4)).BeginBgndColor(byRed, byGreen, byBlue);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool uh(CDocxTextBuilder* c, [MarshalAs(UnmanagedType.U1)] bool bIsEndNote, int id)
	{
		bool result = ux((bg*)((int)c + 4)).BeginFootnote(bIsEndNote, id);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ui(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).EndFootnote();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool uj(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).InsertAutoFootnoteChar();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool uk(CDocxTextBuilder* c, [MarshalAs(UnmanagedType.U1)] bool bIsEndnote, int* pnId)
	{
		int id = default(int);
		bool result = ux((bg*)((int)c + 4)).BeginFootnoteRef(bIsEndnote, out id);
		bool result2;
		*pnId = id;
		result2 = result;
		return result2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ul(CDocxTextBuilder* c)
	{
		bool result = ux((bg*)((int)c + 4)).EndFootnoteRef();
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool FoldTemplateAsDocx(char* szInFileName, char* szOutFileName, IFieldParser* pParser, char* szError, int cbError)
	{
		MeldeRa.DocxMarkupViewProc docxMarkupViewProc = null;
		docxMarkupViewProc = new MeldeRa.DocxMarkupViewProc();
		bool result;
		if (docxMarkupViewProc.OpenFile(new string(szInFileName)))
		{
			FoldTemplate(docxMarkupViewProc, pParser);
			docxMarkupViewProc.SaveAs(new string(szOutFileName));
			docxMarkupViewProc.Close();
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	internal unsafe static void FoldTemplate(MeldeRa.DocxMarkupViewProc docxMarkupViewProc, IFieldParser* pParser)
	{
		CDocxTextBuilder cDocxTextBuilder;
		ut((bg*)((int)(&cDocxTextBuilder) + 4));
		uv((bg*)((int)(&cDocxTextBuilder) + 4), docxMarkupViewProc.CreateTextBuilder());
		while (docxMarkupViewProc.GetNextField())
		{
			string fldTxt = null;
			bool inTbl = false;
			docxMarkupViewProc.GetFieldInfo(out fldTxt, out inTbl);
			fixed (char* szFldTxt = fldTxt)
			{
				aam(pParser, szFldTxt, inTbl, &cDocxTextBuilder);
			}
			docxMarkupViewProc.FoldField(tw(&cDocxTextBuilder));
			tv(&cDocxTextBuilder);
		}
		docxMarkupViewProc.CompleteTextBuilderMerges(tw(&cDocxTextBuilder));
		uu((bg*)((int)(&cDocxTextBuilder) + 4));
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static j* up(j* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[SpecialName]
	internal unsafe static j* up(j* c, j* r)
	{
		IntPtr intPtr = new IntPtr(*(int*)r);
		IntPtr intPtr2 = (IntPtr)GCHandle.Alloc(((GCHandle)intPtr).Target);
		*(int*)c = (int)intPtr2.ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void uq(j* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static j* ur(j* c, MeldeRa.DocxFormProc t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		j* result = c;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxFormProc us(j* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxFormProc result = (MeldeRa.DocxFormProc)gCHandle.Target;
		return result;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static bg* ut(bg* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void uu(bg* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static bg* uv(bg* c, MeldeRa.DocxTextBuilder t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		bg* result = c;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxTextBuilder uw(bg* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxTextBuilder result = (MeldeRa.DocxTextBuilder)gCHandle.Target;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxTextBuilder ux(bg* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxTextBuilder result = (MeldeRa.DocxTextBuilder)gCHandle.Target;
		return result;
	}

	internal unsafe static void va(std.p* c)
	{
	}

	internal unsafe static void vg(std.bj* c)
	{
	}

	internal unsafe static void vp(std.bi* _Alval, SDocxInsertLevel* _Pdest)
	{
		vx(_Pdest);
	}

	internal unsafe static void vq(std.bl* _Alval, SDocxInsertLevel** _Pdest)
	{
	}

	internal unsafe static void vr(std.bm* _Alval, std._Container_proxy* _Pdest)
	{
	}

	internal unsafe static int wa(CDocxModelToHdTplFormProcMkr* c)
	{
		int result = 0;
		return result;
	}

	internal unsafe static void wf(CDocxModelToHdTplFormProc* c, char* szError)
	{
		wv((bt*)((int)c + 4)).SetError(new string(szError));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool wi(CDocxModelToHdTplFormProc* c, char* szText)
	{
		bool result = wv((bt*)((int)c + 4)).Insert(new string(szText));
		return result;
	}

	internal unsafe static void wm(CDocxModelToHdTplFormProc* c, IMarkupToHDTplMkr* pMkr)
	{
		delete(pMkr);
	}

	internal unsafe static void wn(CDocxModelToHdTplFormProcMkr* c)
	{
		wp((bs*)((int)c + 4));
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static bs* wo(bs* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void wp(bs* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static bs* wq(bs* c, MeldeRa.DocxModelToHdTplFormProcMkr t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		bs* result = c;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxModelToHdTplFormProcMkr wr(bs* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxModelToHdTplFormProcMkr result = (MeldeRa.DocxModelToHdTplFormProcMkr)gCHandle.Target;
		return result;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static bt* ws(bt* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void wt(bt* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static bt* wu(bt* c, MeldeRa.DocxModelToHdTplFormProc t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		bt* result = c;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static MeldeRa.DocxModelToHdTplFormProc wv(bt* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		MeldeRa.DocxModelToHdTplFormProc result = (MeldeRa.DocxModelToHdTplFormProc)gCHandle.Target;
		return result;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static bu* ww(bu* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void wx(bu* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static bu* wy(bu* c, CMarkupToHdTplParserWrapper t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		bu* result = c;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static CMarkupToHdTplParserWrapper wz(bu* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		CMarkupToHdTplParserWrapper result = (CMarkupToHdTplParserWrapper)gCHandle.Target;
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static CMarkupToHdTplParserWrapper xa(bu* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		CMarkupToHdTplParserWrapper result = (CMarkupToHdTplParserWrapper)gCHandle.Target;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool xb()
	{
		int num;
		if (__native_dllmain_reason != uint.MaxValue)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		if ((byte)num == 0)
		{
			return true;
		}
		int num2;
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			num2 = 1;
		}
		else
		{
			num2 = 0;
		}
		if ((byte)num2 != 0)
		{
			return true;
		}
		int num3;
		if ((byte)((__native_dllmain_reason == 1) ? 1u : 0u) == 0 && (byte)((__native_dllmain_reason == 0) ? 1u : 0u) == 0)
		{
			num3 = 1;
		}
		else
		{
			num3 = 0;
		}
		return (byte)num3 != 0;
	}

	internal static void xc(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void xd(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void xd(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	internal static void xe(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal unsafe static Guid xf(_GUID* guid)
	{
		Guid result = default(Guid);
		result = new Guid((uint)(*(int*)guid), *(ushort*)((int)guid + 4), *(ushort*)((int)guid + 6), *(byte*)((int)guid + 8), *(byte*)((int)guid + 9), *(byte*)((int)guid + 10), *(byte*)((int)guid + 11), *(byte*)((int)guid + 12), *(byte*)((int)guid + 13), *(byte*)((int)guid + 14), *(byte*)((int)guid + 15));
		return result;
	}

	[SecuritySafeCritical]
	internal unsafe static int xi(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool xl()
	{
		int num;
		if ((xj() && !kn) || (xk() && !kp && __native_startup_state == __enative_startup_state.__uninitialized))
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		return (byte)num != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool xm()
	{
		return ko;
	}

	internal static void xo()
	{
		kf = 0;
	}

	internal static void xp()
	{
		jv = 0;
	}

	internal static void xq()
	{
		ka = false;
	}

	internal static void xr()
	{
		ki = Progress.State.NotStarted;
	}

	internal static void xs()
	{
		kd = Progress.State.NotStarted;
	}

	internal static void xt()
	{
		kl = Progress.State.NotStarted;
	}

	internal static void xu()
	{
		jy = Progress.State.NotStarted;
	}

	[SecurityCritical]
	internal unsafe static void xw(LanguageSupport* c)
	{
		ym((bz*)c, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		xn();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void ya(LanguageSupport* c)
	{
		ym((bz*)c, "The C++ module failed to load during registration for the unload events.\n");
		xe(yf);
	}

	[SecurityCritical]
	internal static void yc()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal unsafe static int yd(void* cookie)
	{
		_exit_callback();
		kn = false;
		if (kt)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			kt = false;
		}
		kp = false;
		return 0;
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void yf(object source, EventArgs arguments)
	{
		if (kf == 0)
		{
			return;
		}
		if (Interlocked.Exchange(ref jv, 1) == 0)
		{
			bool num = Interlocked.Decrement(ref kq) == 0;
			yc();
			if (num)
			{
				ye();
			}
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void yg(LanguageSupport* c, Exception innerException)
	{
		try
		{
			bool flag = Interlocked.Decrement(ref kq) == 0;
			yc();
			if (flag)
			{
				ye();
			}
		}
		catch (Exception ex)
		{
			xc(innerException, ex);
		}
		catch
		{
			xc(innerException, null);
		}
	}

	[SecurityCritical]
	internal unsafe static LanguageSupport* yh(LanguageSupport* c)
	{
		yk((bz*)c);
		return c;
	}

	[SecurityCritical]
	internal unsafe static void yi(LanguageSupport* c)
	{
		yl((bz*)c);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void yj(LanguageSupport* c)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			ym((bz*)c, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref kq);
				flag = true;
			}
			yb(c);
		}
		catch (Exception innerException)
		{
			if (flag)
			{
				yg(c, innerException);
			}
			xd(yn((bz*)c), innerException);
		}
		catch
		{
			if (flag)
			{
				yg(c, null);
			}
			xd(yn((bz*)c), null);
		}
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static bz* yk(bz* c)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)c = (int)intPtr.ToPointer();
		return c;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void yl(bz* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)c = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static bz* ym(bz* c, string t)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		return c;
	}

	[SecuritySafeCritical]
	internal unsafe static string yn(bz* c)
	{
		IntPtr intPtr = new IntPtr(*(int*)c);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (string)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType yp()
	{
		if (la != null)
		{
			IntPtr intPtr = new IntPtr(la);
			return (ValueType)GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void yq(object value)
	{
		la = null;
		yr(value);
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool yu()
	{
		int num;
		if (ys() == null)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		return (byte)num != 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void yv()
	{
		if (!yu())
		{
			yq(new object());
			lb = 0;
		}
		lb++;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void yw()
	{
		lb--;
		if (lb == 0)
		{
			yt();
		}
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool yx()
	{
		yv();
		return yu();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void yy()
	{
		yw();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (yx() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			ky = (delegate*<void>*)EncodePointer((void*)intPtr);
			kz = ky;
			kx = 32u;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (yx() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer((void*)intPtr);
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle yz()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> za(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = yz();
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
