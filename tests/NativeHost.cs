using System;
using System.Runtime.InteropServices;
using System.Threading;

// Plays the native host: maps its objects below 2 GB, where Module1's 32-bit pointer arithmetic reaches them.
static unsafe class NativeHost
{
    /// <summary>
    /// These are the Linux mmap values; with the no-replace flag, an address already in use fails
    /// instead of being overwritten.
    /// </summary>
    const int PROT_READ_WRITE = 3, MAP_PRIVATE = 0x02, MAP_ANONYMOUS = 0x20, MAP_FIXED_NOREPLACE = 0x100000;
    static long s_next = 0x10000000;

    [DllImport("libc", SetLastError = true)]
    static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    // A zeroed native object of the given size.
    public static void* Alloc(int size)
    {
        for (int tries = 0; tries < 256; tries++)
        {
            // Addresses step by 64 KB upward from 256 MB, and Interlocked keeps parallel tests
            // from asking for the same one.
            IntPtr want = new IntPtr(Interlocked.Add(ref s_next, 0x10000));
            IntPtr got = mmap(want, (UIntPtr)(uint)size, PROT_READ_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, IntPtr.Zero);
            // A failure, or a mapping placed elsewhere, moves on to the next step.
            if (got == want)
                return (void*)got;
        }
        throw new InvalidOperationException("no free page below 2 GB");
    }
}
