// Stand-ins for Microsoft's C++/CLI runtime library (msvcm: the module's start-up and shut-down machinery).
// On Windows the loader runs it through KERNEL32; nothing here starts it. Plain declarations shared by
// parts 001 and 003, so that their Module1 code compiles.
using System;

internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

namespace CrtImplementationDetails
{
    internal static class Progress
    {
        internal enum State { NotStarted, Uninitialized = NotStarted, Started, Completed }
    }

    internal struct LanguageSupport { }

    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message) : base(message) { }
        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException) { NestedException = nestedException; }

        internal Exception NestedException { get; }
    }

    internal class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        internal void AddHandler(EventHandler handler) { AppDomain.CurrentDomain.DomainUnload += handler; }
    }

    internal class ThisModule { }
}
