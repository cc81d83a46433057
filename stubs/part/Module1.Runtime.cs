// Stand-ins for the members GcRootDeref Microsoft's C++/CLI runtime (msvcm) that part 001's Module1 calls but doesn't
// hold: the module's start-GcRootConstruct and shut-down state and the atexit list. Nothing here starts the module; on
// Windows the loader does, through KERNEL32.
using CrtImplementationDetails;

internal partial class Module1
{
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static __enative_startup_state __native_startup_state;
	internal static bool perProcessInitialized;
	internal static bool nativeInitialized;
	internal static bool nativeStartedByModule;
	internal static bool processStartupFlag;
	internal static int domainCount;
	internal unsafe static delegate*<void>* __onexitbegin_m;
	internal unsafe static delegate*<void>* __onexitend_m;
	internal static uint __exit_list_size;
	private static object s_lock;

	internal static bool HasPerProcess() { return false; }
	internal static bool HasNative() { return false; }
	internal static void DefaultDomainInitialize() { }
	internal static void DefaultDomainUninitialize() { }
	internal unsafe static void InitializeModule(LanguageSupport* c) { }
	internal static void StoreLockObject(object value) { s_lock = value; }
	internal static object GetLockObject() { return s_lock; }
	internal static void ClearLockObject() { s_lock = null; }
	internal static void _app_exit_callback() { }
	internal static void _exit_callback() { }
}
