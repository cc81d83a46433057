internal partial class Module1 {
    /// <summary>
    /// FixedAddressValueType keeps a static at one address for its whole lifetime, so native code
    /// can hold a pointer to it. The same holds for each field marked this way below. unloadHandled
    /// is set to 1 by the first OnDomainUnload call that does work, through Interlocked.Exchange,
    /// and only ResetUnloadFlag sets it back to 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int unloadHandled;
    /// <summary>
    /// Progress state for vtable setup. ResetVtableInitState returns it to Uninitialized.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State vtableInitState;
    /// <summary>
    /// Cleared only by ResetNativeFlag in the code shown.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool isNativeInitialized;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State nativeInitState;
    /// <summary>
    /// While this is 0, OnDomainUnload returns without running any exit callbacks.
    /// ResetInitializedFlag sets it back to 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int moduleInitialized;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State processInitState;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State appDomainInitState;
    /// <summary>
    /// Capacity of the app-domain exit list, counted in 4-byte slots rather than bytes.
    /// _initatexit_app_domain starts it at 32 slots, which matches its 128-byte block.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// The begin and end of the app-domain exit list are kept in EncodePointer form.
    /// _initatexit_app_domain gives both the same encoded block address, so an empty list has begin
    /// equal to end, and each added entry moves end forward by 4 bytes.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Address of the GCHandle of the object used as the module lock; null means no handle is
    /// stored. GetLockHandle turns a non-null value back into a GCHandle, and SetLockObject clears
    /// it before storing a new object.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* lockHandle;
    /// <summary>
    /// Number of outstanding references taken through AddLockRef. ReleaseLockRef clears the lock
    /// object when the count falls back to 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int lockRefCount;
    /// <summary>
    /// DecodePointer and EncodePointer are inverses. The exit-list begin and end pointers are
    /// stored encoded, so they must be decoded before any arithmetic on them and encoded again
    /// before being stored, as _atexit_helper does.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern unsafe void* DecodePointer(void* Ptr);
    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern unsafe void* _encoded_null();
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern unsafe void* EncodePointer(void* Ptr);
    /// <summary>
    /// Declarations marked MethodImplOptions.Unmanaged have native bodies. Calls pass raw pointers
    /// straight through; the only conversion is on the bool parameters and returns marked U1, which
    /// travel as one byte.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* StringData(RWWString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* StringBuffer(RWWString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StringLength(RWWString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FileNameLength(HDFileName* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int LibraryComponentCount(ComponentLibrary* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ComponentLibrary.SaveAsVersion LibraryGetSaveAsVersion(ComponentLibrary* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HDFileName* AccessorGetFileName(CCompLibAccessor* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HDFileName* AccessorGetPath(CCompLibAccessor* p0, HDFileName* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HDFileName* AccessorGetFolder(CCompLibAccessor* p0, HDFileName* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void CacheSubscribe(CDesktopCompLibCache* p0, ICompLibChangeSubscriber* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void CacheUnsubscribe(CDesktopCompLibCache* p0, ICompLibChangeSubscriber* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CDesktopCompLibCache* AccessorGetCache(CDesktopCompLibAccessor* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ComponentLibrary* AccessorGetLibrary(CDesktopReadWriteCompLibAccessor* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ComponentLibrary* AccessorGetReadLibrary(CDesktopReadWriteCompLibAccessor* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ComponentLibrary* AccessorGetWriteLibrary(CDesktopReadWriteCompLibAccessor* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe Component* AccessorFindComponent(CDesktopReadWriteCompLibAccessor* p0, char* p1, CompType p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WarningDlgDestruct(CCmpFileWarningDlg* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* SimpleStringGetBuffer(ATL.CSimpleString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SimpleStringGetLength(ATL.CSimpleString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool SimpleStringIsEmpty(ATL.CSimpleString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* CStringConstruct(ATL.CString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* CStringConstruct(ATL.CString* p0, ATL.CString* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* CStringConstruct(ATL.CString* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void CStringDestruct(ATL.CString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* CStringAssign(ATL.CString* p0, ATL.CString* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* CStringAssign(ATL.CString* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* CStringAppend(ATL.CString* p0, ATL.CSimpleString* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* CStringAppend(ATL.CString* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CStringCompare(ATL.CString* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* CStringTrim(ATL.CString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StringLen(char* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SimpleStringConcatenate(ATL.CSimpleString* p0, char* p1, int p2, char* p3, int p4);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* CStringConstruct(ATL.CString* p0, ATL.IAtlStringMgr* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.IAtlStringMgr* CStringGetManager(ATL.CString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CStringFind(ATL.CString* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* WndConstruct(CWnd* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* WndFromHandle(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* WndGetDlgItem(CWnd* p0, int p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WndSetWindowText(CWnd* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WndMoveWindow(CWnd* p0, int p1, int p2, int p3, int p4, int p5);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndSetWindowPos(CWnd* p0, CWnd* p1, int p2, int p3, int p4, int p5, uint p6);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WndGetWindowRect(CWnd* p0, tagRECT* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndShowWindow(CWnd* p0, int p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndEnableWindow(CWnd* p0, int p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* WndGetParent(CWnd* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndMessageBox(CWnd* p0, char* p1, char* p2, uint p3);
    /// <summary>
    /// In MFC, UpdateData with 0 copies member values into the dialog's controls, and with a
    /// nonzero value reads the controls back into the members. Every caller below picks the
    /// direction with this flag.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WndUpdateData(CWnd* p0, int p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WndDestruct(CWnd* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WndOnDestroy(CWnd* p0);
    /// <summary>
    /// Takes a window and a help id. The callers in this class pass ids 55 to 58, each chosen from
    /// the active page.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ShowContextHelp(CWnd* p0, int p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetWindowRect(HWND__* p0, tagRECT* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* _ltow(int p0, char* p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MapDialogRect(HWND__* p0, tagRECT* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AutoFontSheetOnInitDialog(CAutoFontPropertySheet* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DDX_Text(CDataExchange* p0, int p1, ATL.CString* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DDX_Text(CDataExchange* p0, int p1, int* p2);
    /// <summary>
    /// FindFirstFileW returns a search handle, FindNextFileW moves it forward, and the handle is
    /// released with FindClose.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FindNextFileW(void* p0, _WIN32_FIND_DATAW* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CPropertyPage* PageConstruct(CPropertyPage* p0, uint p1, uint p2, uint p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _PROPSHEETPAGEW* PageGetPsp(CPropertyPage* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PageOnInitDialog(CPropertyPage* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PageOnKillActive(CPropertyPage* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void PageDestruct(CPropertyPage* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PagePreTranslateMessage(CPropertyPage* p0, tagMSG* p1);
    /// <summary>
    /// UuidToStringW allocates the string it returns through its second argument, and that string
    /// is released with RpcStringFreeW.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int UuidToStringW(_GUID* p0, ushort** p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GdiObjectDelete(CGdiObject* p0);
    /// <summary>
    /// Exchanges the selected index of a combo box with an int, where −1 means no selection.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DDX_CBIndex(CDataExchange* p0, int p1, int* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void WriteHDRegBool(char* p0, char* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void CompManRefresh(CCompMan* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe FileType GetFileType(HDFileName* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HWND__* GetParent(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe RWWString* StringConcat(RWWString* p0, RWWString* p1, char* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FindClose(void* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CProfessionalFileDlg* ProfessionalFileDlgConstruct(CProfessionalFileDlg* p0, int p1, char* p2, char* p3, uint p4, char* p5, CWnd* p6);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ProfessionalFileDlgDoModal(CProfessionalFileDlg* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int IsWindowEnabled(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _com_issue_error(int p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void BXFileDialogDestruct(BXFileDialog* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoCreateGuid(_GUID* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetClientRect(HWND__* p0, tagRECT* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CDialog* DialogConstruct(CDialog* p0, uint p1, CWnd* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DialogCreate(CDialog* p0, char* p1, CWnd* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DialogOnInitDialog(CDialog* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DialogDoModal(CDialog* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DialogOnOK(CDialog* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DialogOnCancel(CDialog* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HDFileName* LibraryGetFileName(ComponentLibrary* p0, HDFileName* p1);
    /// <summary>
    /// Fills the caller's RWWString, passed as the second argument, with the property text.
    /// FilePageLoad destructs that string once it has copied the value.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe RWWString* LibraryGetProperty(ComponentLibrary* p0, RWWString* p1, char* p2, char* p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool LibrarySave(ComponentLibrary* p0, char* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int LibraryFindComponent(ComponentLibrary* p0, char* p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool LibraryRenameComponent(ComponentLibrary* p0, char* p1, char* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LibrarySetTitle(ComponentLibrary* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LibrarySetSaveAsVersion(ComponentLibrary* p0, ComponentLibrary.SaveAsVersion p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LibraryDestruct(ComponentLibrary* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool ShowVarDlg(CWnd* p0, HDFileName* p1, CompType p2, char* p3, VariableEditing.EditMode p4, FormProc p5, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p6, bool* p7, CVarSheet** p8, ushort p9, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p10, HWND__* p11, VarHint* p12);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RpcStringFreeW(ushort** p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteArray(void* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CRuntimeClass* GetBaseRuntimeClass();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CPropertySheet* SheetConstruct(CPropertySheet* p0, char* p1, CWnd* p2, uint p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CPropertyPage* SheetGetActivePage(CPropertySheet* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SheetGetPageIndex(CPropertySheet* p0, CPropertyPage* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SheetAddPage(CPropertySheet* p0, CPropertyPage* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SheetEndDialog(CPropertySheet* p0, int p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SheetDestruct(CPropertySheet* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SheetPreTranslateMessage(CPropertySheet* p0, tagMSG* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SheetOnCommand(CPropertySheet* p0, uint p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SheetOnSysCommand(CPropertySheet* p0, uint p1, int p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool CanEditItemCompLibs(CWnd* p0, HDFileName* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2, ushort p3, int* p4, int* p5);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HDFileName* FileNameConstruct(HDFileName* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HDFileName* FileNameConstruct(HDFileName* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FileNameDestruct(HDFileName* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe RWWString* FileNameGetPath(HDFileName* p0, RWWString* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe RWWString* FileNameGetDirectory(HDFileName* p0, RWWString* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe RWWString* FileNameGetName(HDFileName* p0, RWWString* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe RWWString* FileNameGetExtension(HDFileName* p0, RWWString* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FileNameSetPath(HDFileName* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FileNameSetDirectory(HDFileName* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void FileNameSetName(HDFileName* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FileNameExists(HDFileName* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ComboGetLBText(CComboBox* p0, int p1, ATL.CString* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ComboResetContent(CComboBox* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CHDBitmapButton* BitmapButtonConstruct(CHDBitmapButton* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void BitmapButtonDestruct(CHDBitmapButton* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int BitmapButtonLoadBitmap(CHDBitmapButton* p0, uint p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int AfxMessageBox(char* p0, uint p1, uint p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetWindowPos(HWND__* p0, HWND__* p1, int p2, int p3, int p4, int p5, uint p6);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DDX_Control(CDataExchange* p0, int p1, CWnd* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StringEquals(RWWString* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* GetFileExt(FileType p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void GetComponentFileConversionErrorsAndWarnings(ComponentLibrary* p0, ComponentLibrary.SaveAsVersion p1, RWWString* p2, RWWString* p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool CreateNewVar(CWnd* p0, CDesktopCompLibAccessor* p1, CompType p2, CompType* p3, FormProc p4, HWND__* p5, ushort p6);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int IsWindow(HWND__* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ButtonDestruct(CButton* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ResourceMessageBox(CWnd* p0, char* p1, uint p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ResourceMessageBox(CWnd* p0, uint p1, uint p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SendMessageW(HWND__* p0, uint p1, uint p2, int p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool GetHDRegBool(char* p0, char* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CCmpFileWarningDlg* WarningDlgConstruct(CCmpFileWarningDlg* p0, char* p1, CWnd* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tagOFNW* FileDialogGetOFN(CFileDialog* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.CString* FileDialogGetPathName(CFileDialog* p0, ATL.CString* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CDontWarnAgainMsgBox* DontWarnAgainMsgBoxConstruct(CDontWarnAgainMsgBox* p0, CWnd* p1, uint p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* FindFirstFileW(char* p0, _WIN32_FIND_DATAW* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.exception* ExceptionCopy(std.exception* p0, std.exception* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ExceptionDestruct(std.exception* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DDX_Check(CDataExchange* p0, int p1, int* p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ComboBoxCSDestruct(CComboBoxCS* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe RWWString* StringConstruct(RWWString* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe RWWString* StringConstruct(RWWString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StringDestruct(RWWString* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe RWWString* StringAssign(RWWString* p0, char* p1);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StringCompareTo(RWWString* p0, RWWString* p1, RWWString.caseCompare p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int StringCompareTo(RWWString* p0, char* p1, RWWString.caseCompare p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CCmpComboBox* CmpComboBoxConstruct(CCmpComboBox* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CmpComboBoxFill(CCmpComboBox* p0, ComponentLibrary* p1, CompType p2, ATL.CString* p3);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();
    /// <summary>
    /// Takes an object and does nothing with it.
    /// </summary>
    internal static unsafe void ObjectNoop(CObject* obj) {
    }
    /// <summary>
    /// Registers ExitHandler through _atexit_m, passing its address as a managed function pointer.
    /// </summary>
    internal static unsafe void RegisterExitHandler() {
        _atexit_m((delegate*<void>)(&ExitHandler));
    }
    /// <summary>
    /// Destroying this combo box consists only of running the CComboBoxCS destructor on the same
    /// pointer.
    /// </summary>
    internal static unsafe void CmpComboBoxDestruct(CCmpComboBox* comboBox) {
        ComboBoxCSDestruct((CComboBoxCS*)comboBox);
    }
    /// <summary>
    /// Reports the base runtime class, so this type adds no runtime class information of its own.
    /// </summary>
    internal static unsafe CRuntimeClass* GetRuntimeClassInfo() {
        return GetBaseRuntimeClass();
    }
    /// <summary>
    /// The sheet embeds its four pages at byte offsets 796, 2764, 4732 and 6700, each 1968 bytes
    /// apart (2764 − 796 = 1968). Each page is added to the sheet, then given a back-pointer to the
    /// sheet in the int at its own +1964. Pointers are written into 32-bit ints throughout this
    /// class, so these layouts hold only in a 32-bit process.
    /// </summary>
    internal static unsafe void PropertiesInitialize(CComponentFileProperties* sheet) {
        SheetAddPage((CPropertySheet*)sheet, (CPropertyPage*)((nint)sheet + 796));
        *(int*)((nint)sheet + 796 + 1964) = (int)sheet;
        SheetAddPage((CPropertySheet*)sheet, (CPropertyPage*)((nint)sheet + 2764));
        *(int*)((nint)sheet + 2764 + 1964) = (int)sheet;
        SheetAddPage((CPropertySheet*)sheet, (CPropertyPage*)((nint)sheet + 4732));
        *(int*)((nint)sheet + 4732 + 1964) = (int)sheet;
        SheetAddPage((CPropertySheet*)sheet, (CPropertyPage*)((nint)sheet + 6700));
        *(int*)((nint)sheet + 6700 + 1964) = (int)sheet;
        *(int*)((nint)sheet + 120) |= 128;
        *(int*)((nint)sheet + 120) &= -513;
        // PageGetPsp returns the page's PROPSHEETPAGE, whose dwFlags field sits at +4 after the
        // 4-byte dwSize. Masking with −33 clears bit 0x20, PSP_HASHELP, on each of the four pages.
        int* firstPageFlags = (int*)((nint)PageGetPsp((CPropertyPage*)((nint)sheet + 796)) + 4);
        *firstPageFlags &= -33;
        int* secondPageFlags = (int*)((nint)PageGetPsp((CPropertyPage*)((nint)sheet + 2764)) + 4);
        *secondPageFlags &= -33;
        int* thirdPageFlags = (int*)((nint)PageGetPsp((CPropertyPage*)((nint)sheet + 4732)) + 4);
        *thirdPageFlags &= -33;
        int* fourthPageFlags = (int*)((nint)PageGetPsp((CPropertyPage*)((nint)sheet + 6700)) + 4);
        *fourthPageFlags &= -33;
        // Attaching must come first. It fills each page's data pointer at +1940, and the loads in
        // PropertiesRefreshPages reach the library through that pointer; refreshing first would
        // read an unset pointer.
        PropertiesAttachPages(sheet);
        PropertiesRefreshPages(sheet);
    }
    /// <summary>
    /// Reloads each page from the library. It pushes the values into the controls only when the
    /// page's window handle at +32 is nonzero. Pages that have not been shown yet have no window,
    /// so the loaded values wait in the shared block until that page's OnInitDialog pushes them.
    /// </summary>
    internal static unsafe void PropertiesRefreshPages(CComponentFileProperties* sheet) {
        FilePageLoad((CComponentFilePropertiesPage*)((nint)sheet + 796));
        if (*(int*)((nint)sheet + 796 + 32) != 0) {
            WndUpdateData((CWnd*)((nint)sheet + 796), 0);
        }
        FilePageLoad((CComponentFilePropertiesPage*)((nint)sheet + 2764));
        if (*(int*)((nint)sheet + 2764 + 32) != 0) {
            WndUpdateData((CWnd*)((nint)sheet + 2764), 0);
        }
        FilePageLoad((CComponentFilePropertiesPage*)((nint)sheet + 4732));
        if (*(int*)((nint)sheet + 4732 + 32) != 0) {
            WndUpdateData((CWnd*)((nint)sheet + 4732), 0);
        }
        FilePageLoad((CComponentFilePropertiesPage*)((nint)sheet + 6700));
        if (*(int*)((nint)sheet + 6700 + 32) != 0) {
            WndUpdateData((CWnd*)((nint)sheet + 6700), 0);
        }
    }
    /// <summary>
    /// The two option buttons are embedded in the sheet at +8680 and +8796, 116 bytes apart. Show
    /// command 5 is SW_SHOW and 0 is SW_HIDE. The enable flag follows bShow, so a hidden button is
    /// also disabled and a shown one enabled.
    /// </summary>
    internal static unsafe void PropertiesShowOptionButtons(CComponentFileProperties* sheet, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bShow) {
        int secondShowCommand;
        if (*(int*)((nint)sheet + 8680 + 32) != 0) {
            int showCommand;
            if (bShow) {
                showCommand = 5;
            } else {
                showCommand = 0;
            }
            WndShowWindow((CWnd*)((nint)sheet + 8680), showCommand);
            WndEnableWindow((CWnd*)((nint)sheet + 8680), (byte)(bShow ? 1 : 0));
        }
        if (*(int*)((nint)sheet + 8680 + 32) != 0) {
            if (bShow) {
                secondShowCommand = 5;
            } else {
                secondShowCommand = 0;
            }
            WndShowWindow((CWnd*)((nint)sheet + 8796), secondShowCommand);
            WndEnableWindow((CWnd*)((nint)sheet + 8796), (byte)(bShow ? 1 : 0));
        }
    }
    /// <summary>
    /// The pointer passed in is the subscriber sub-object that PropertiesAttachPages registered at
    /// sheet+212, not the sheet itself. Subtracting 212 gets back to the sheet, so the first page
    /// is at pointer − 212 + 796 = sheet + 796. Each of the four pages then reloads.
    /// </summary>
    internal static unsafe void PropertiesOnFileChanged(CComponentFileProperties* sheet, char* compFile) {
        FilePageOnFileChanged((CComponentFilePropertiesPage*)((nint)sheet - 212 + 796));
        FilePageOnFileChanged((CComponentFilePropertiesPage*)((nint)sheet - 212 + 2764));
        FilePageOnFileChanged((CComponentFilePropertiesPage*)((nint)sheet - 212 + 4732));
        FilePageOnFileChanged((CComponentFilePropertiesPage*)((nint)sheet - 212 + 6700));
    }
    /// <summary>
    /// The int at +192 holds a window pointer, and that window is enabled again before the base
    /// sheet ends the dialog with nRet.
    /// </summary>
    internal static unsafe void PropertiesEndDialog(CComponentFileProperties* sheet, int nRet) {
        WndEnableWindow((CWnd*)(*(int*)((nint)sheet + 192)), 1);
        SheetEndDialog((CPropertySheet*)sheet, nRet);
    }
    /// <summary>
    /// MSG keeps the message code at +4 and wParam at +8. 257 is WM_KEYUP and 112 is VK_F1, so
    /// releasing F1 shows help for the active page and returns 1, marking the message as handled.
    /// Every other message goes to the base sheet's handler and returns its result.
    /// </summary>
    internal static unsafe int PropertiesPreTranslateMessage(CComponentFileProperties* sheet, tagMSG* pMsg) {
        int handled;
        if (*(int*)((nint)pMsg + 4) == 257 && *(int*)((nint)pMsg + 8) == 112) {
            PropertiesShowHelp(sheet);
            handled = 1;
        } else {
            handled = SheetPreTranslateMessage((CPropertySheet*)sheet, pMsg);
        }
        return handled;
    }
    /// <summary>
    /// Ignores the sheet and returns the one shared map, built on first use.
    /// </summary>
    internal static unsafe AFX_MSGMAP* PropertiesGetMessageMap(CComponentFileProperties* sheet) {
        return GetPropertiesMessageMap();
    }
    /// <summary>
    /// WM_SYSCOMMAND reserves the low four bits of nID, so the value is masked with 0xFFF0 (65520)
    /// before it is compared. 61824 is 0xF180, SC_CONTEXTHELP. For example, 0xF182 masks to 0xF180
    /// and shows help instead of reaching the base handler.
    /// </summary>
    internal static unsafe void PropertiesOnSysCommand(CComponentFileProperties* sheet, uint nID, int lParam) {
        if ((nID & 65520) == 61824) {
            PropertiesShowHelp(sheet);
        } else {
            SheetOnSysCommand((CPropertySheet*)sheet, nID, lParam);
        }
    }
    /// <summary>
    /// Applies all four pages and ends the sheet, in that order.
    /// </summary>
    internal static unsafe void PropertiesOnCommandButton(CComponentFileProperties* sheet) {
        PropertiesApplyAndClose(sheet);
    }
    /// <summary>
    /// Passes every command straight to the base sheet, without handling any itself.
    /// </summary>
    internal static unsafe int PropertiesOnCommand(CComponentFileProperties* sheet, uint wParam, int lParam) {
        return SheetOnCommand((CPropertySheet*)sheet, wParam, lParam);
    }
    /// <summary>
    /// Only the page embedded at +6700 is changed, and its window is updated only if it exists; the
    /// other pages keep their values.
    /// </summary>
    internal static unsafe void PropertiesCheckAll(CComponentFileProperties* sheet) {
        FilePageCheckAllOptions((CComponentFilePropertiesPage*)((nint)sheet + 6700), true);
    }
    internal static unsafe void PropertiesUncheckAll(CComponentFileProperties* sheet) {
        FilePageCheckAllOptions((CComponentFilePropertiesPage*)((nint)sheet + 6700), false);
    }
    /// <summary>
    /// The help id depends on which embedded page is active. If none matches, −1 comes back and is
    /// passed on to ShowContextHelp as is.
    /// </summary>
    internal static unsafe void PropertiesShowHelp(CComponentFileProperties* sheet) {
        int helpId = PropertiesGetHelpId(sheet, SheetGetActivePage((CPropertySheet*)sheet));
        ShowContextHelp((CWnd*)sheet, helpId);
    }
    /// <summary>
    /// Compares page addresses, not template ids. The page at +796 maps to 55, +2764 to 56, +4732
    /// to 57 and +6700 to 58. Any other pointer, including a null active page, maps to −1.
    /// </summary>
    internal static unsafe int PropertiesGetHelpId(CComponentFileProperties* sheet, CPropertyPage* activePage) {
        int helpId;
        if ((nint)activePage == (nint)sheet + 796) {
            helpId = 55;
        } else if ((nint)activePage == (nint)sheet + 2764) {
            helpId = 56;
        } else if ((nint)activePage == (nint)sheet + 4732) {
            helpId = 57;
        } else if ((nint)activePage == (nint)sheet + 6700) {
            helpId = 58;
        } else {
            helpId = -1;
        }
        return helpId;
    }
    /// <summary>
    /// Uses the same F1 key-up test as the sheet. Here the help id comes from this page's own
    /// template id, and every other message goes to the base page handler.
    /// </summary>
    internal static unsafe int FilePagePreTranslateMessage(CComponentFilePropertiesPage* page, tagMSG* pMsg) {
        int handled;
        if (*(int*)((nint)pMsg + 4) == 257 && *(int*)((nint)pMsg + 8) == 112) {
            FilePageShowHelp(page);
            handled = 1;
        } else {
            handled = PagePreTranslateMessage((CPropertyPage*)page, pMsg);
        }
        return handled;
    }
    /// <summary>
    /// The int at +1944 holds the page's dialog template id. Each of the four known ids maps to one
    /// help id. An unknown id leaves helpId at −1, so no help is shown at all rather than −1 being
    /// passed on.
    /// </summary>
    internal static unsafe void FilePageShowHelp(CComponentFilePropertiesPage* page) {
        int helpId = -1;
        switch (*(int*)((nint)page + 1944)) {
        case 107: {
            helpId = 55;
            break;
        }
        case 10967: {
            helpId = 56;
            break;
        }
        case 10961: {
            helpId = 57;
            break;
        }
        case 10968: {
            helpId = 58;
            break;
        }
        default: {
            break;
        }
        }
        if (helpId != -1) {
            ShowContextHelp((CWnd*)page, helpId);
        }
    }
    /// <summary>
    /// The int at +1940 points to the data block that all four pages share (sheet+216), so each
    /// field below is reached as block + offset. The template id at +1944 chooses which group of
    /// controls is exchanged, and the CDataExchange decides the direction. An unknown id exchanges
    /// nothing.
    /// </summary>
    internal static unsafe void FilePageDoDataExchange(CComponentFilePropertiesPage* page, CDataExchange* pDX) {
        switch (*(int*)((nint)page + 1944)) {
        case 107: {
            DDX_Text(pDX, 10745, (ATL.CString*)(*(int*)((nint)page + 1940) + 4));
            DDX_Text(pDX, 10848, (ATL.CString*)(*(int*)((nint)page + 1940) + 8));
            // DDX_Control and then DDX_Text on the same id first attach the control to a CWnd
            // object that lives in the shared block at +12, then exchange its text with the
            // CString at +128. The pair at +132 and +248 repeats this pattern 116 bytes further
            // on.
            DDX_Control(pDX, 11138, (CWnd*)(*(int*)((nint)page + 1940) + 12));
            DDX_Text(pDX, 11138, (ATL.CString*)(*(int*)((nint)page + 1940) + 128));
            DDX_Control(pDX, 10847, (CWnd*)(*(int*)((nint)page + 1940) + 132));
            DDX_Text(pDX, 10847, (ATL.CString*)(*(int*)((nint)page + 1940) + 248));
            DDX_Text(pDX, 11118, (ATL.CString*)(*(int*)((nint)page + 1940) + 252));
            break;
        }
        case 10967: {
            // The check stored at +264 also decides, through FilePageEnableControls, whether the
            // variable combo box at page+1684 is enabled.
            DDX_Check(pDX, 11095, (int*)(*(int*)((nint)page + 1940) + 264));
            DDX_Text(pDX, 11140, (ATL.CString*)(*(int*)((nint)page + 1940) + 268));
            // This combo box is embedded in the page itself at +1684, not in the shared block. Its
            // text is the variable name held at shared +268.
            DDX_Control(pDX, 11140, (CWnd*)((nint)page + 1684));
            DDX_Control(pDX, 11097, (CWnd*)((nint)page + 172));
            DDX_Check(pDX, 11019, (int*)(*(int*)((nint)page + 1940) + 260));
            DDX_Check(pDX, 10755, (int*)(*(int*)((nint)page + 1940) + 272));
            DDX_Check(pDX, 11196, (int*)(*(int*)((nint)page + 1940) + 276));
            // The selected index is stored at shared +280, and FilePageFillVariableCombo casts
            // that int to CompType when it fills the variable combo.
            DDX_CBIndex(pDX, 10955, (int*)(*(int*)((nint)page + 1940) + 280));
            DDX_Check(pDX, 10973, (int*)(*(int*)((nint)page + 1940) + 284));
            DDX_Check(pDX, 10723, (int*)(*(int*)((nint)page + 1940) + 288));
            DDX_Check(pDX, 11276, (int*)(*(int*)((nint)page + 1940) + 292));
            DDX_Text(pDX, 10841, (ATL.CString*)(*(int*)((nint)page + 1940) + 296));
            DDX_Check(pDX, 11042, (int*)(*(int*)((nint)page + 1940) + 300));
            break;
        }
        case 10961: {
            DDX_Text(pDX, 10794, (ATL.CString*)(*(int*)((nint)page + 1940) + 304));
            DDX_Check(pDX, 10802, (int*)(*(int*)((nint)page + 1940) + 308));
            DDX_Check(pDX, 10798, (int*)(*(int*)((nint)page + 1940) + 312));
            DDX_Check(pDX, 10806, (int*)(*(int*)((nint)page + 1940) + 316));
            DDX_Check(pDX, 11020, (int*)(*(int*)((nint)page + 1940) + 324));
            DDX_Check(pDX, 10996, (int*)(*(int*)((nint)page + 1940) + 328));
            DDX_Check(pDX, 10997, (int*)(*(int*)((nint)page + 1940) + 332));
            DDX_Check(pDX, 10982, (int*)(*(int*)((nint)page + 1940) + 336));
            DDX_Control(pDX, 10823, (CWnd*)(*(int*)((nint)page + 1940) + 340));
            DDX_Text(pDX, 10823, (ATL.CString*)(*(int*)((nint)page + 1940) + 456));
            DDX_Text(pDX, 11115, (ATL.CString*)(*(int*)((nint)page + 1940) + 460));
            // Unlike most controls on this page, the control for 11098 is embedded in the page at
            // +928 rather than in the shared block.
            DDX_Control(pDX, 11098, (CWnd*)((nint)page + 928));
            DDX_Text(pDX, 11002, (ATL.CString*)(*(int*)((nint)page + 1940) + 464));
            DDX_Text(pDX, 11120, (ATL.CString*)(*(int*)((nint)page + 1940) + 468));
            DDX_Text(pDX, 11126, (ATL.CString*)(*(int*)((nint)page + 1940) + 472));
            DDX_Check(pDX, 11042, (int*)(*(int*)((nint)page + 1940) + 476));
            break;
        }
        case 10968: {
            // Exchanges 24 checks with 4-byte slots from +480 to +576. The slot at +488 has no
            // check bound to it; that is the slot FilePageCheckAllOptions skips as option index 2.
            DDX_Check(pDX, 11021, (int*)(*(int*)((nint)page + 1940) + 480));
            DDX_Check(pDX, 11022, (int*)(*(int*)((nint)page + 1940) + 484));
            DDX_Check(pDX, 11024, (int*)(*(int*)((nint)page + 1940) + 492));
            DDX_Check(pDX, 11025, (int*)(*(int*)((nint)page + 1940) + 496));
            DDX_Check(pDX, 11026, (int*)(*(int*)((nint)page + 1940) + 500));
            DDX_Check(pDX, 11027, (int*)(*(int*)((nint)page + 1940) + 504));
            DDX_Check(pDX, 11028, (int*)(*(int*)((nint)page + 1940) + 508));
            DDX_Check(pDX, 11029, (int*)(*(int*)((nint)page + 1940) + 512));
            DDX_Check(pDX, 11030, (int*)(*(int*)((nint)page + 1940) + 516));
            DDX_Check(pDX, 11031, (int*)(*(int*)((nint)page + 1940) + 520));
            DDX_Check(pDX, 11032, (int*)(*(int*)((nint)page + 1940) + 524));
            DDX_Check(pDX, 11033, (int*)(*(int*)((nint)page + 1940) + 528));
            DDX_Check(pDX, 11034, (int*)(*(int*)((nint)page + 1940) + 532));
            DDX_Check(pDX, 11035, (int*)(*(int*)((nint)page + 1940) + 536));
            DDX_Check(pDX, 11036, (int*)(*(int*)((nint)page + 1940) + 540));
            DDX_Check(pDX, 11037, (int*)(*(int*)((nint)page + 1940) + 544));
            DDX_Check(pDX, 11038, (int*)(*(int*)((nint)page + 1940) + 548));
            DDX_Check(pDX, 11039, (int*)(*(int*)((nint)page + 1940) + 552));
            DDX_Check(pDX, 11099, (int*)(*(int*)((nint)page + 1940) + 556));
            DDX_Check(pDX, 11275, (int*)(*(int*)((nint)page + 1940) + 560));
            DDX_Check(pDX, 3273, (int*)(*(int*)((nint)page + 1940) + 564));
            DDX_Check(pDX, 11272, (int*)(*(int*)((nint)page + 1940) + 568));
            DDX_Check(pDX, 11273, (int*)(*(int*)((nint)page + 1940) + 572));
            DDX_Check(pDX, 11042, (int*)(*(int*)((nint)page + 1940) + 576));
            break;
        }
        default: {
            break;
        }
        }
    }
    /// <summary>
    /// Ignores the page and returns the one shared page map.
    /// </summary>
    internal static unsafe AFX_MSGMAP* FilePageGetMessageMap(CComponentFilePropertiesPage* page) {
        return GetPageMessageMap();
    }
    /// <summary>
    /// Order matters here. The base initialization runs first, then the loaded data is pushed into
    /// the controls, then enabled state is set from that data, and only then is the combo filled
    /// for the 10967 page. The sheet is reached through the parent of the page's window handle at
    /// +32. The option buttons are shown only while the 10968 page initializes. Returning 1 lets
    /// Windows set the default focus.
    /// </summary>
    internal static unsafe int FilePageOnInitDialog(CComponentFilePropertiesPage* page) {
        PageOnInitDialog((CPropertyPage*)page);
        WndUpdateData((CWnd*)page, 0);
        FilePageEnableControls(page);
        if (*(int*)((nint)page + 1944) == 10967) {
            FilePageFillVariableCombo(page);
        }
        byte showOptions;
        if (*(int*)((nint)page + 1944) == 10968) {
            showOptions = 1;
        } else {
            showOptions = 0;
        }
        PropertiesShowOptionButtons((CComponentFileProperties*)WndFromHandle(GetParent((HWND__*)(*(int*)((nint)page + 32)))), showOptions != 0);
        return 1;
    }
    /// <summary>
    /// FilePageLoad refreshes only the title, and only on the 107 page. The push that follows still
    /// rewrites every bound control from the shared block.
    /// </summary>
    internal static unsafe void FilePageReload(CComponentFilePropertiesPage* page) {
        FilePageLoad(page);
        WndUpdateData((CWnd*)page, 0);
    }
    /// <summary>
    /// Whenever the page is left, its control values are copied into the shared block so the other
    /// pages and a later save see them. It returns 1, allowing the switch, whatever the base
    /// handler returned.
    /// </summary>
    internal static unsafe int FilePageOnKillActive(CComponentFilePropertiesPage* page) {
        PageOnKillActive((CPropertyPage*)page);
        WndUpdateData((CWnd*)page, 1);
        return 1;
    }
    /// <summary>
    /// Reads the controls into the block first, so edits survive the reload, which can overwrite
    /// only the title. It then pushes the values back and re-enables controls. The combo is
    /// refilled only if its handle at +1684+32 is nonzero and IsWindow still reports a live window.
    /// </summary>
    internal static unsafe void FilePageRefresh(CComponentFilePropertiesPage* page) {
        WndUpdateData((CWnd*)page, 1);
        FilePageReload(page);
        FilePageEnableControls(page);
        if (*(int*)((nint)page + 1944) == 10967 && *(int*)((nint)page + 1684 + 32) != 0 && IsWindow((HWND__*)(*(int*)((nint)page + 1684 + 32))) != 0) {
            FilePageFillVariableCombo(page);
        }
    }
    /// <summary>
    /// Controls are read into the shared block before FilePageSave writes the title to the library.
    /// Reversing the order would save the value from before the user's edit.
    /// </summary>
    internal static unsafe void FilePageApply(CComponentFilePropertiesPage* page) {
        WndUpdateData((CWnd*)page, 1);
        FilePageSave(page);
    }
    /// <summary>
    /// Each of the five change handlers only recomputes enabled state. None of them reads the
    /// controls into the block.
    /// </summary>
    internal static unsafe void FilePageOnEditChange(CComponentFilePropertiesPage* page) {
        FilePageEnableControls(page);
    }
    internal static unsafe void FilePageOnCheckChange(CComponentFilePropertiesPage* page) {
        FilePageEnableControls(page);
    }
    internal static unsafe void FilePageOnSelectionChange(CComponentFilePropertiesPage* page) {
        FilePageEnableControls(page);
    }
    internal static unsafe void FilePageOnOptionChange(CComponentFilePropertiesPage* page) {
        FilePageEnableControls(page);
    }
    internal static unsafe void FilePageOnTextChange(CComponentFilePropertiesPage* page) {
        FilePageEnableControls(page);
    }
    /// <summary>
    /// Only the 10967 page carries a variable name. Its controls are read first, so other unsaved
    /// edits reach the block before the name at +268 is replaced. The push and the refill happen
    /// only when the combo window exists and is enabled; while the option is unchecked, the new
    /// name waits in the block.
    /// </summary>
    internal static unsafe void FilePageSetVariableName(CComponentFilePropertiesPage* page, ATL.CString* varName) {
        if (*(int*)((nint)page + 1944) == 10967) {
            WndUpdateData((CWnd*)page, 1);
            CStringAssign((ATL.CString*)(*(int*)((nint)page + 1940) + 268), varName);
            if (*(int*)((nint)page + 1684 + 32) != 0 && IsWindow((HWND__*)(*(int*)((nint)page + 1684 + 32))) != 0 && IsWindowEnabled((HWND__*)(*(int*)((nint)page + 1684 + 32))) != 0) {
                WndUpdateData((CWnd*)page, 0);
                FilePageFillVariableCombo(page);
            }
        }
    }
    /// <summary>
    /// Destroying this dialog consists only of running the BXFileDialog destructor on the same
    /// pointer.
    /// </summary>
    internal static unsafe void ProfessionalFileDlgDestruct(CProfessionalFileDlg* dialog) {
        BXFileDialogDestruct((BXFileDialog*)dialog);
    }
    /// <summary>
    /// Exchanges two CStrings embedded in the dialog itself at +148 and +152, not in any shared
    /// block.
    /// </summary>
    internal static unsafe void FolioPropDlgDoDataExchange(CCompManFolioPropDlg* dialog, CDataExchange* pDX) {
        DDX_Text(pDX, 11005, (ATL.CString*)((nint)dialog + 148));
        DDX_Text(pDX, 11122, (ATL.CString*)((nint)dialog + 152));
    }
    /// <summary>
    /// Ignores the dialog and returns the one shared folio map.
    /// </summary>
    internal static unsafe AFX_MSGMAP* FolioPropDlgGetMessageMap(CCompManFolioPropDlg* dialog) {
        return GetFolioMessageMap();
    }
    // The pages share the sheet's component file data at +216: the file's accessor, then the fields that DDX binds.
    internal static unsafe void PropertiesAttachPages(CComponentFileProperties* sheet) {
        *(int*)((nint)sheet + 796 + 1940) = (int)sheet + 216;
        *(int*)((nint)sheet + 2764 + 1940) = (int)sheet + 216;
        *(int*)((nint)sheet + 4732 + 1940) = (int)sheet + 216;
        *(int*)((nint)sheet + 6700 + 1940) = (int)sheet + 216;
        // Subscribes the sheet's sub-object at +212 to the cache of the accessor held in the first
        // int of the shared block. PropertiesOnFileChanged subtracts 212 from its argument, which
        // matches this address.
        CacheSubscribe(AccessorGetCache((CDesktopCompLibAccessor*)(*(int*)((nint)sheet + 216))), (ICompLibChangeSubscriber*)((nint)sheet + 212));
    }
    /// <summary>
    /// Takes two hops: page+1940 gives the shared block, and the block's first int is the accessor
    /// the library is taken from.
    /// </summary>
    internal static unsafe ComponentLibrary* PageLibrary(CComponentFilePropertiesPage* page) {
        return AccessorGetLibrary((CDesktopReadWriteCompLibAccessor*)(*(int*)(*(int*)((nint)page + 1940))));
    }
    /// <summary>
    /// Only the 107 page loads anything. The fixed statement pins the two managed strings, so their
    /// char pointers stay valid during the native call. The RWWString result is copied into the
    /// CString at shared +4, the field exchanged with control 10745, and is then destructed.
    /// </summary>
    internal static unsafe void FilePageLoad(CComponentFilePropertiesPage* page) {
        if (*(int*)((nint)page + 1944) == 107) {
            RWWString title;
            fixed (char* name = "Title", none = "") {
                LibraryGetProperty(PageLibrary(page), &title, name, none);
            }
            CStringAssign((ATL.CString*)(*(int*)((nint)page + 1940) + 4), StringData(&title));
            StringDestruct(&title);
        }
    }
    /// <summary>
    /// Writes the CString at shared +4 back as the library title, and only for the 107 page. Values
    /// on the other pages stay in the shared block.
    /// </summary>
    internal static unsafe void FilePageSave(CComponentFilePropertiesPage* page) {
        if (*(int*)((nint)page + 1944) == 107) {
            LibrarySetTitle(PageLibrary(page), SimpleStringGetBuffer((ATL.CSimpleString*)(*(int*)((nint)page + 1940) + 4)));
        }
    }
    /// <summary>
    /// Each page reads its controls before saving, in page order. The sheet then ends with 1, which
    /// is IDOK.
    /// </summary>
    internal static unsafe void PropertiesApplyAndClose(CComponentFileProperties* sheet) {
        FilePageApply((CComponentFilePropertiesPage*)((nint)sheet + 796));
        FilePageApply((CComponentFilePropertiesPage*)((nint)sheet + 2764));
        FilePageApply((CComponentFilePropertiesPage*)((nint)sheet + 4732));
        FilePageApply((CComponentFilePropertiesPage*)((nint)sheet + 6700));
        PropertiesEndDialog(sheet, 1);
    }
    /// <summary>
    /// Writes 23 of 24 ints starting at shared +480, covering +480 to +572. Index 2, at +488, is
    /// left alone, and +576 lies outside the loop. For example, option 5 is at 480 + 5 × 4 = +500,
    /// the slot for check 11026. Controls are refreshed only when the page's window exists.
    /// </summary>
    internal static unsafe void FilePageCheckAllOptions(CComponentFilePropertiesPage* page, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bCheck) {
        int* options = (int*)(*(int*)((nint)page + 1940) + 480);
        for (int option = 0; option < 24; option++) {
            if (option != 2) {
                options[option] = bCheck ? 1 : 0;
            }
        }
        if (*(int*)((nint)page + 32) != 0) {
            WndUpdateData((CWnd*)page, 0);
        }
    }
    /// <summary>
    /// After the file changes, the page reloads. Its controls are refreshed and re-enabled only if
    /// the page has a window; otherwise the new values wait in the shared block.
    /// </summary>
    internal static unsafe void FilePageOnFileChanged(CComponentFilePropertiesPage* page) {
        FilePageLoad(page);
        if (*(int*)((nint)page + 32) != 0) {
            WndUpdateData((CWnd*)page, 0);
            FilePageEnableControls(page);
        }
    }
    /// <summary>
    /// The combo at +1684 takes its enabled state from the int at shared +264: 0 disables it and
    /// any nonzero value enables it. Other pages, and a combo that has no window yet, are left
    /// untouched.
    /// </summary>
    internal static unsafe void FilePageEnableControls(CComponentFilePropertiesPage* page) {
        if (*(int*)((nint)page + 1944) == 10967 && *(int*)((nint)page + 1684 + 32) != 0) {
            WndEnableWindow((CWnd*)((nint)page + 1684), *(int*)(*(int*)((nint)page + 1940) + 264));
        }
    }
    /// <summary>
    /// The combo is emptied before filling so entries are not repeated. The fill receives the
    /// library, the type index from shared +280 cast to CompType, and the current name at +268.
    /// </summary>
    internal static unsafe void FilePageFillVariableCombo(CComponentFilePropertiesPage* page) {
        int data = *(int*)((nint)page + 1940);
        ComboResetContent((CComboBox*)((nint)page + 1684));
        CmpComboBoxFill((CCmpComboBox*)((nint)page + 1684), PageLibrary(page), (CompType)(*(int*)(data + 280)), (ATL.CString*)(data + 268));
    }
    /// <summary>
    /// Each map is built on the first call to its getter below and kept for the rest of the
    /// process.
    /// </summary>
    internal static unsafe AFX_MSGMAP* propertiesMessageMap;
    internal static unsafe AFX_MSGMAP* pageMessageMap;
    internal static unsafe AFX_MSGMAP* folioMessageMap;
    // An empty map: no base map, no entries.
    internal static unsafe AFX_MSGMAP* NewMessageMap() {
        // The 8 bytes hold two 32-bit pointer fields, both zeroed. AllocHGlobal throws
        // OutOfMemoryException when it cannot allocate, rather than returning null.
        System.IntPtr map = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
        *(long*)map.ToPointer() = 0;
        return (AFX_MSGMAP*)map.ToPointer();
    }
    /// <summary>
    /// The first call creates the map; every later call returns the same pointer.
    /// </summary>
    internal static unsafe AFX_MSGMAP* GetPropertiesMessageMap() {
        return propertiesMessageMap != null ? propertiesMessageMap : (propertiesMessageMap = NewMessageMap());
    }
    internal static unsafe AFX_MSGMAP* GetPageMessageMap() {
        return pageMessageMap != null ? pageMessageMap : (pageMessageMap = NewMessageMap());
    }
    internal static unsafe AFX_MSGMAP* GetFolioMessageMap() {
        return folioMessageMap != null ? folioMessageMap : (folioMessageMap = NewMessageMap());
    }
    /// <summary>
    /// Both reason fields use uint.MaxValue to mean "not set". Loading is allowed when the DllMain
    /// reason is unset, when the vcclrit reason is set, or when the DllMain reason is neither 0 nor
    /// 1 (DLL_PROCESS_DETACH and DLL_PROCESS_ATTACH). For example, reason 1 with the vcclrit reason
    /// unset returns false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsNativeLoadAllowed() {
        int dllMainReasonSet;
        if (__native_dllmain_reason == uint.MaxValue) {
            dllMainReasonSet = 0;
        } else {
            dllMainReasonSet = 1;
        }
        if (dllMainReasonSet == 0) {
            return true;
        }
        int vcclritReasonSet;
        if (__native_vcclrit_reason == uint.MaxValue) {
            vcclritReasonSet = 0;
        } else {
            vcclritReasonSet = 1;
        }
        if (vcclritReasonSet != 0) {
            return true;
        }
        int allowed;
        if (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u) {
            allowed = 1;
        } else {
            allowed = 0;
        }
        return allowed != 0;
    }
    /// <summary>
    /// The resulting ModuleLoadExceptionHandlerException carries both the exception that stopped
    /// loading and the one raised while cleaning up after it.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException) {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }
    internal static void ThrowModuleLoadException(string errorMessage) {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }
    internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException) {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }
    /// <summary>
    /// InitializeUninitializer passes OnDomainUnload here, so that handler runs when the module is
    /// uninitialized.
    /// </summary>
    internal static void RegisterModuleUninitializer(System.EventHandler handler) {
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }
    /// <summary>
    /// Reads the native GUID layout in host byte order: a 4-byte Data1, two 2-byte fields at +4 and
    /// +6, then eight single bytes from +8 to +15.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.Guid ToManagedGuid(_GUID* guid) {
        return new System.Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
    }
    /// <summary>
    /// Returns 0 in every case and ignores the cookie.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie) {
        System.GC.KeepAlive(int.MaxValue);
        return 0;
    }
    /// <summary>
    /// &amp;&amp; binds tighter than ||. Initialization is pending when per-process setup exists
    /// and has not finished, or when native setup exists, has not run, and the native startup state
    /// is still uninitialized.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsInitializationPending() {
        int pending;
        if (HasPerProcess() && !perProcessInitialized || HasNative() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized) {
            pending = 1;
        } else {
            pending = 0;
        }
        return pending != 0;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool GetProcessStartupFlag() {
        return processStartupFlag;
    }
    /// <summary>
    /// Each reset helper here puts one flag or Progress state back to its starting value and does
    /// nothing else. After ResetInitializedFlag, a later OnDomainUnload call runs no callbacks.
    /// </summary>
    internal static void ResetInitializedFlag() {
        moduleInitialized = 0;
    }
    internal static void ResetUnloadFlag() {
        unloadHandled = 0;
    }
    internal static void ResetNativeFlag() {
        isNativeInitialized = false;
    }
    internal static void ResetProcessInitState() {
        processInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }
    internal static void ResetNativeInitState() {
        nativeInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }
    internal static void ResetAppDomainInitState() {
        appDomainInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }
    internal static void ResetVtableInitState() {
        vtableInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }
    /// <summary>
    /// Stores a message for this stage in the root before the work starts. If
    /// DefaultDomainInitialize throws, a failure reported through GcRootGetString carries this
    /// text.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* support) {
        GcRootAssign((GcRootString*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        DefaultDomainInitialize();
    }
    /// <summary>
    /// Sets the message for this stage, then registers OnDomainUnload with the module
    /// uninitializer.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* support) {
        GcRootAssign((GcRootString*)support, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new System.EventHandler(OnDomainUnload));
    }
    [System.Security.SecurityCritical]
    internal static void RunAppExitCallbacks() {
        _app_exit_callback();
    }
    /// <summary>
    /// Order matters here. Exit callbacks run first, and the per-process flag is cleared. Native
    /// shutdown through _cexit happens only if this module started the native runtime, and the
    /// startup state is reset to uninitialized only after _cexit returns. nativeInitialized is
    /// cleared in every case.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe int DomainExitCallback(void* cookie) {
        _exit_callback();
        perProcessInitialized = false;
        if (nativeStartedByModule) {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            nativeStartedByModule = false;
        }
        nativeInitialized = false;
        return 0;
    }
    /// <summary>
    /// Does work at most once until ResetUnloadFlag runs, and only while moduleInitialized is
    /// nonzero, because Interlocked.Exchange lets just the first caller through. That caller
    /// decrements domainCount and runs the app exit callbacks. Whichever caller brings the count to
    /// 0 also tears down the default domain.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Runtime.ConstrainedExecution.PrePrepareMethod]
    [System.Security.SecurityCritical]
    internal static void OnDomainUnload(object source, System.EventArgs arguments) {
        if (moduleInitialized != 0 && System.Threading.Interlocked.Exchange(ref unloadHandled, 1) == 0) {
            bool lastDomain = System.Threading.Interlocked.Decrement(ref domainCount) == 0;
            RunAppExitCallbacks();
            if (lastDomain) {
                DefaultDomainUninitialize();
            }
        }
    }
    /// <summary>
    /// Undoes the domainCount increment made in LanguageSupportInitialize. Any failure here becomes
    /// a ModuleLoadExceptionHandlerException. The second catch covers throws that are not
    /// System.Exception, passing null as the nested exception.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void CleanupAfterFailure(CrtImplementationDetails.LanguageSupport* support, System.Exception innerException) {
        try {
            bool lastDomain = System.Threading.Interlocked.Decrement(ref domainCount) == 0;
            RunAppExitCallbacks();
            if (lastDomain) {
                DefaultDomainUninitialize();
            }
        } catch (System.Exception nestedException) {
            ThrowNestedModuleLoadException(innerException, nestedException);
        } catch {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }
    /// <summary>
    /// The root's first 4 bytes receive a fresh GCHandle with no target; a message is assigned to
    /// it later.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe CrtImplementationDetails.LanguageSupport* LanguageSupportConstruct(CrtImplementationDetails.LanguageSupport* support) {
        GcRootConstruct((GcRootString*)support);
        return support;
    }
    [System.Security.SecurityCritical]
    internal static unsafe void LanguageSupportDestruct(CrtImplementationDetails.LanguageSupport* support) {
        GcRootDestruct((GcRootString*)support);
    }
    /// <summary>
    /// The first message is stored before anything else, so even an early failure has text to
    /// report. The domain count is then raised, and the module is initialized. Any failure is
    /// turned into a ModuleLoadException carrying the root's current message.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void LanguageSupportInitialize(CrtImplementationDetails.LanguageSupport* support) {
        bool initStarted = false;
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try {
            GcRootAssign((GcRootString*)support, "The C++ module failed to load.\n");
            // The empty try places the work in a finally block. The increment and initStarted =
            // true therefore run as one unit that a thread abort cannot split, so cleanup
            // decrements domainCount exactly when it was incremented.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try {
            } finally {
                System.Threading.Interlocked.Increment(ref domainCount);
                initStarted = true;
            }
            // Functions such as InitializeDefaultDomain and InitializeUninitializer replace the
            // root's message, so the text thrown below belongs to the last stage that set one.
            InitializeModule(support);
        } catch (System.Exception exception) {
            if (initStarted) {
                CleanupAfterFailure(support, exception);
            }
            ThrowModuleLoadException(GcRootGetString((GcRootString*)support), exception);
        } catch {
            if (initStarted) {
                CleanupAfterFailure(support, null);
            }
            ThrowModuleLoadException(GcRootGetString((GcRootString*)support), null);
        }
    }
    /// <summary>
    /// GCHandle.Alloc(null) gives a normal handle with no target. Its value is stored in the first
    /// 4 bytes of the root, so the struct holds a handle, not the string itself.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe GcRootString* GcRootConstruct(GcRootString* root) {
        System.IntPtr handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)root = (int)handle.ToPointer();
        return root;
    }
    /// <summary>
    /// Frees the handle and zeroes the slot, so the struct keeps no stale handle value.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void GcRootDestruct(GcRootString* root) {
        nint handlePointer = new System.IntPtr(*(int*)root);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
        handle.Free();
        *(int*)root = 0;
    }
    /// <summary>
    /// Only the handle's target changes, so the handle value already stored in the struct stays
    /// valid.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe GcRootString* GcRootAssign(GcRootString* root, string message) {
        nint handlePointer = new System.IntPtr(*(int*)root);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
        handle.Target = message;
        return root;
    }
    /// <summary>
    /// Returns the current target cast to string, which is null if no message was ever assigned.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe string GcRootGetString(GcRootString* root) {
        nint handlePointer = new System.IntPtr(*(int*)root);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
        return (string)handle.Target;
    }
    /// <summary>
    /// Returns the lock's GCHandle boxed as a ValueType, or null when no handle address is stored.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe System.ValueType GetLockHandle() {
        if (lockHandle != null) {
            nint handlePointer = new System.IntPtr(lockHandle);
            return (System.ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(handlePointer);
        }
        return null;
    }
    /// <summary>
    /// Clears the stored address first, then hands the object to StoreLockObject.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void SetLockObject(object value) {
        lockHandle = null;
        StoreLockObject(value);
    }
    /// <summary>
    /// The lock counts as created whenever GetLockObject returns a non-null object.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsLockCreated() {
        int created;
        if (GetLockObject() == null) {
            created = 0;
        } else {
            created = 1;
        }
        return created != 0;
    }
    /// <summary>
    /// The first reference creates a new lock object and resets the count, so afterwards
    /// lockRefCount is 1. Later calls only add 1.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void AddLockRef() {
        if (!IsLockCreated()) {
            SetLockObject(new object());
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }
    /// <summary>
    /// Counterpart of AddLockRef. When the count returns to 0, the lock object is cleared, and
    /// IsLockCreated returns false after that.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void ReleaseLockRef() {
        lockRefCount = lockRefCount - 1;
        if (lockRefCount == 0) {
            ClearLockObject();
        }
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void EnterLock() {
        System.Threading.Monitor.Enter(GetLockObject());
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void ExitLock() {
        System.Threading.Monitor.Exit(GetLockObject());
    }
    /// <summary>
    /// Enters the monitor only if the lock exists and reports whether it did. _atexit_helper acts
    /// only on true and releases with TryExitLock in a finally block.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryEnterLock() {
        bool entered = false;
        if (IsLockCreated()) {
            EnterLock();
            entered = true;
        }
        return entered;
    }
    /// <summary>
    /// Exits the monitor only if the lock still exists, and reports whether it did.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryExitLock() {
        bool exited = false;
        if (IsLockCreated()) {
            ExitLock();
            exited = true;
        }
        return exited;
    }
    /// <summary>
    /// Reports whether the lock exists after the reference is added. _initatexit_m allocates its
    /// list only when this is true.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool AcquireLockRef() {
        AddLockRef();
        return IsLockCreated();
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void ReleaseLock() {
        ReleaseLockRef();
    }
    /// <summary>
    /// Appends func to a growable list of 4-byte function-pointer slots. The list's begin and end
    /// are stored encoded, and its capacity in slots is at *__pexit_list_size. Returns 0 once func
    /// is stored, and −1 for a null func, when no lock exists, or when memory runs out.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e) {
        bool expected = true;
        delegate*<void>* end, begin;
        uint oldSize, byteSize;
        nint fallbackBlock;
        uint increment;
        nint newBlock;
        uint growth;
        int usedBytes;
        delegate*<void> added = null;
        if (func == null) {
            return -1;
        }
        // The lock is held for every read and write of the list, and the finally block releases it
        // even when an allocation throws.
        if (TryEnterLock() == expected) {
            try {
                try {
                    begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    // Byte distance between end and begin. Shifting right by 2 turns it into the
                    // number of used 4-byte slots.
                    usedBytes = (int)((nint)end - (nint)begin);
                    // The list grows only when it is full. With capacity 32 and 31 used, 31 < 31
                    // is false, so func goes into slot 31. With 32 used, 31 < 32 is true, so the
                    // block grows first.
                    if (*__pexit_list_size - 1 < (uint)(usedBytes >>> 2)) {
                        nint fallbackSize, fallbackOld, oldBlock, newSize;
                        try {
                            // Growth doubles a small list and adds a fixed 2048 bytes to a large
                            // one. For example, 32 slots (128 bytes) grow to 256 bytes and 64
                            // slots, while 1024 slots (4096 bytes) grow to 6144 bytes and 1536
                            // slots.
                            byteSize = *__pexit_list_size * 4;
                            if (byteSize < 2048) {
                                growth = byteSize;
                            } else {
                                growth = 2048;
                            }
                            newSize = new System.IntPtr((int)(byteSize + growth));
                            oldBlock = new System.IntPtr(begin);
                            newBlock = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(oldBlock, newSize);
                            // The reallocated block may have moved, so end is rebuilt from the new
                            // block at the same byte distance, usedBytes.
                            end = (delegate*<void>*)(newBlock + usedBytes);
                            begin = (delegate*<void>*)newBlock;
                            oldSize = *__pexit_list_size;
                            // The slot count grows in step with the bytes: min(oldSize, 512) slots
                            // always equals min(byteSize, 2048) / 4.
                            if (512 < oldSize) {
                                increment = 512;
                            } else {
                                increment = oldSize;
                            }
                            *__pexit_list_size = oldSize + increment;
                        } catch (System.OutOfMemoryException) {
                            // If the larger reallocation fails, it retries with room for just 2
                            // more slots, 8 bytes. If that also fails, the outer catch absorbs the
                            // exception, added stays null, the stored pointers are unchanged, and
                            // −1 is returned.
                            fallbackSize = new System.IntPtr(*(int*)__pexit_list_size * 4 + 8);
                            fallbackOld = new System.IntPtr(begin);
                            fallbackBlock = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(fallbackOld, fallbackSize);
                            // fallbackBlock + (end − begin) keeps end at the same byte offset
                            // inside the moved block.
                            end = (delegate*<void>*)(fallbackBlock - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)fallbackBlock;
                            *(int*)__pexit_list_size = *(int*)__pexit_list_size + 2;
                        }
                    }
                    *end = func;
                    // Moves end forward by one 4-byte slot, past the entry just written.
                    end = (delegate*<void>*)((nint)end + 4);
                    // added records success, so the result can be checked after the lock has been
                    // released in the finally block.
                    added = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
                } catch (System.OutOfMemoryException) {
                }
            } finally {
                TryExitLock();
            }
            if (added != null) {
                return 0;
            }
        }
        return -1;
    }
    /// <summary>
    /// Starts the list with a 128-byte block of 32 slots, with begin equal to end meaning empty,
    /// both stored encoded. Returns 1 only when the lock exists; otherwise nothing is allocated and
    /// 0 is returned.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_m() {
        bool expected = true;
        int initialized = 0;
        if (AcquireLockRef() == expected) {
            System.IntPtr block = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32;
            initialized = 1;
        }
        return initialized;
    }
    /// <summary>
    /// Sets up the app-domain list the same way, but returns 1 even when no lock exists and nothing
    /// was allocated.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain() {
        bool expected = true;
        if (AcquireLockRef() == expected) {
            System.IntPtr block = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }
        return 1;
    }
    /// <summary>
    /// This module is identified as the module that contains the ThisModule type.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle() {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }
    /// <summary>
    /// The pointer value is a metadata token. It is cast to int, resolved to a method in this
    /// module, and that method's native entry point is returned as a function pointer.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken) {
        System.IntPtr functionPointer;
        System.RuntimeMethodHandle methodHandle;
        System.ModuleHandle module = GetThisModuleHandle();
        methodHandle = module.ResolveMethodHandle((int)methodToken);
        functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
