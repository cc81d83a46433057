// Stand-ins for the members of Microsoft's C++/CLI runtime (msvcm) that part 001's Module1 calls but doesn't
// hold: the module's start-up and shut-down state and the atexit list. Nothing here starts the module; on
// Windows the loader does, through KERNEL32.
using c;

internal partial class Module1
{
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static __enative_startup_state __native_startup_state;
	internal static bool kn;
	internal static bool kp;
	internal static bool kt;
	internal static bool ko;
	internal static int kq;
	internal unsafe static delegate*<void>* ky;
	internal unsafe static delegate*<void>* kz;
	internal static uint kx;
	private static object s_lock;

	internal static bool xj() { return false; }
	internal static bool xk() { return false; }
	internal static void xn() { }
	internal static void ye() { }
	internal unsafe static void yb(LanguageSupport* c) { }
	internal static void yr(object value) { s_lock = value; }
	internal static object ys() { return s_lock; }
	internal static void yt() { s_lock = null; }
	internal static void _app_exit_callback() { }
	internal static void _exit_callback() { }
}
