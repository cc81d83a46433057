// Stand-ins for the members of Microsoft's C++/CLI runtime (msvcm) that part 003's Module1 calls but doesn't
// hold: the module's start-up and shut-down state and the atexit list. Nothing here starts the module; on
// Windows the loader does, through KERNEL32.
using c;

internal partial class Module1
{
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static __enative_startup_state __native_startup_state;
	internal static bool pp;
	internal static bool pr;
	internal static bool pv;
	internal static bool pq;
	internal static int ps;
	internal unsafe static delegate*<void>* qa;
	internal unsafe static delegate*<void>* qb;
	internal static uint pz;
	private static object s_lock;

	internal static bool wq() { return false; }
	internal static bool wr() { return false; }
	internal static void wu() { }
	internal static void xl() { }
	internal unsafe static void xi(LanguageSupport* support) { }
	internal static void xy(object value) { s_lock = value; }
	internal static object xz() { return s_lock; }
	internal static void ya() { s_lock = null; }
	internal static void _app_exit_callback() { }
	internal static void _exit_callback() { }
	internal static void sn() { }

	internal unsafe static int _atexit_m(delegate*<void> func)
	{
		fixed (uint* size = &pz)
		fixed (delegate*<void>** end = &qb)
		fixed (delegate*<void>** begin = &qa)
			return _atexit_helper(func, size, end, begin);
	}
}
