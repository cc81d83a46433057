// Stand-ins for the MFC, ATL and native host types that part 003's Module1 only names: MFC windows and
// dialogs, the component library, and the dialog's own native classes, whose layout lives in native headers.
// The module addresses these objects by offset, so none of them needs fields here.
#pragma warning disable CS0169

internal struct CObject { }
internal struct CWnd { }
internal struct CDialog { }
internal struct CPropertySheet { }
internal struct CPropertyPage { }
internal struct CAutoFontPropertySheet { }
internal struct CDataExchange { }
internal struct CComboBox { }
internal struct CComboBoxCS { }
internal struct CCmpComboBox { }
internal struct CButton { }
internal struct CHDBitmapButton { }
internal struct CGdiObject { }
internal struct CRuntimeClass { }
internal struct AFX_MSGMAP { }
internal struct CFileDialog { }
internal struct BXFileDialog { }
internal struct CProfessionalFileDlg { }
internal struct CDontWarnAgainMsgBox { }
internal struct CCmpFileWarningDlg { }
internal struct CVarSheet { }
internal struct CCompMan { }
internal struct CCompManFolioPropDlg { }
internal struct CComponentFileProperties { }
internal struct CComponentFilePropertiesPage { }
internal struct tagRECT { }
internal struct tagMSG { }
internal struct tagOFNW { }
internal struct _PROPSHEETPAGEW { }
internal struct _WIN32_FIND_DATAW { }
internal struct _RTL_CRITICAL_SECTION { }

internal struct ComponentLibrary
{
    internal enum SaveAsVersion { Current }
}

internal struct Component { }
internal struct CCompLibAccessor { }
internal struct CDesktopCompLibAccessor { }
internal struct CDesktopReadWriteCompLibAccessor { }
internal struct CDesktopCompLibCache { }
internal struct ICompLibChangeSubscriber { }
internal enum CompType { }
internal enum FormProc { }
internal struct VarHint { }

namespace VariableEditing
{
    internal enum EditMode { }
}

namespace ATL
{
    internal struct CString { } // CStringT
    internal struct CSimpleString { } // CSimpleStringT
    internal struct IAtlStringMgr { }
}
