// Stand-ins for the native host program's types that the C++/CLI modules only name (their layout lives in the
// host's headers): plain declarations, one each, shared by parts 001 and 003. The modules address these objects
// by offset, so none of them needs fields here.
#pragma warning disable CS0169
using System.Runtime.InteropServices;

internal struct CSpeedStr { }
internal struct CSpanList { }
internal struct CSpanItem { }
internal struct CBaseDotCmdFormProc { }
internal struct CRtfFormProc { }
internal struct CWordDoc { }
internal struct IDispatch { }
internal struct CTxtFormProc { }
internal struct CTextFormProc { }
internal struct RWCollectable { }
internal struct RWOrdered { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct RWWString // a RogueWave string: one pointer
{
    internal enum caseCompare { exact, ignoreCase }
}
internal struct HDFileName { }
internal struct HWND__ { }
internal struct SDocxInsertLevel { }
internal struct IFieldParser { }
internal struct _GUID { }
internal struct _EXCEPTION_POINTERS { }
internal struct _s__ThrowInfo { }

// The host's wrapper objects around MeldeRa (their gcroot slots sit at the offsets that Module1 uses).
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CDocxTextBuilder { } // vtable, gcroot<DocxTextBuilder> at +4
internal struct CDocxDotCmdFormProc { }
internal struct CDocXFormProc { }
internal struct CDocXFormProcMkr { }
internal struct CDocxDotCmdMkr { }
internal struct CDocxTblRowDef { }
internal struct CDocxModelToHdTplFormProc { }
internal struct CDocxModelToHdTplFormProcMkr { }

// gcroot<T> slots: each holds a GCHandle as an int.
internal struct GcRootDocxFormProc { }
internal struct GcRootDocxDotCodeFormProc { }
internal struct GcRootDocxFormProcMkr { }
internal struct GcRootDocxTblRowDef { }
internal struct GcRootDocxFieldExtractor { }
internal struct GcRootDocxTextBuilder { }
internal struct GcRootDocxModelToHdTplFormProcMkr { }
internal struct GcRootDocxModelToHdTplFormProc { }
internal struct GcRootParserWrapper { }
internal struct GcRootString { } // the module's LanguageSupport: its load error message

internal enum FileType { Unknown }
internal enum FORMPROC_SPECIFIC_TYPE { FPST_DOCX_DOC }

namespace std
{
    internal struct exception { }
    internal struct wstring { }
    internal struct p { }
    internal struct q { }
    internal struct InsertLevelAllocator { }
    internal struct bj { }
    internal struct InsertLevelPtrAllocator { }
    internal struct ContainerProxyAllocator { }
    internal struct _Container_base12 { }
    internal struct _Container_proxy { }
    internal struct _Iterator_base12 { }
}

namespace HDFormProc
{
    internal enum CharProp
    {
        CP_CAPS = 0x0001, CP_BOLD = 0x0002, CP_HIDDEN = 0x0004, CP_ITALICS = 0x0008, CP_SMALL_CAPS = 0x0010,
        CP_UNDERLINE = 0x0020, CP_STRIKE = 0x0040, CP_LCAPS = 0x0080, CP_TCAPS = 0x0100
    }
    internal enum FormProcMode { Read, Write }
    internal enum STMT_TYPE { }
    internal enum SymbolCode { Unknown, Bullet, EnDash, EmDash, SgType, PgType, NbSp, RsQuote, LsQuote, RdQuote, LdQuote, Ellipsis, NbHyphen }
    internal struct SDotCmdCharProps { }
    internal struct ITextFormProc { }
    internal struct ISpanList { }
    internal struct ISpanItem { }

    internal struct IDotCmdFormProc
    {
        internal enum DestDepthOption { CurDestOnly, AllDest }
        internal enum BoundaryType { NoBoundary, FieldBoundary, DestStart, DestEnd }
    }
}
