/*
 * Registers a single DLL import resolver for the SkiaSharp and HarfBuzzSharp assemblies when the
 * module loads. The resolver handles only two library names, both supplied by Messages. For those
 * it picks a runtime identifier for the current OS and architecture and loads a matching file from
 * a subfolder of the application base directory or of this assembly's folder. Any other name, or a
 * name whose file is not found, returns IntPtr.Zero, so the runtime's default probing applies.
 */
using ja;
namespace Adapters {
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    static class NativeResolver {
        [ModuleInitializer]
        internal static void RegisterResolvers() {
            Register(typeof(SkiaSharp.SKObject).Assembly);
            Register(typeof(HarfBuzzSharp.Blob).Assembly);
        }
        static void Register(Assembly assembly) {
            try {
                // SetDllImportResolver throws InvalidOperationException when the assembly already
                // has a resolver, and that exception is swallowed so a repeated registration is
                // harmless. The holder caches one delegate that both assemblies share.
                NativeLibrary.SetDllImportResolver(assembly, ResolverHolder.Resolver ?? (ResolverHolder.Resolver = ResolveLibrary));
            }
            catch (InvalidOperationException) {
            }
        }
        static IntPtr ResolveLibrary(string libraryName, Assembly assembly, DllImportSearchPath? searchPath) {
            if (libraryName != Messages.hU() && libraryName != Messages.hu())
                return IntPtr.Zero;
            string rid = GetRuntimeIdentifier();
            // An unrecognised OS and architecture pair throws here instead of falling back to
            // default probing.
            if (rid == null)
                throw new PlatformNotSupportedException(Messages.hV() + RuntimeInformation.OSDescription + Messages.hv() + RuntimeInformation.ProcessArchitecture.ToString());
            string fileName = libraryName + (OperatingSystem.IsWindows() ? Messages.hX() : OperatingSystem.IsMacOS() ? Messages.hw() : Messages.hW());
            // The application base directory is tried first, then this assembly's own folder.
            // Location can be empty, and that entry is then skipped.
            foreach (var baseDir in new[] { AppContext.BaseDirectory, System.IO.Path.GetDirectoryName(typeof(NativeResolver).Assembly.Location) }) {
                if (string.IsNullOrEmpty(baseDir))
                    continue;
                string candidate = System.IO.Path.Combine(baseDir, Messages.hx(), rid, Messages.hY(), fileName);
                if (System.IO.File.Exists(candidate))
                    return NativeLibrary.Load(candidate);
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Only Windows x64, macOS Arm64 and Linux x64 are recognised; every other combination
        /// returns null.
        /// </summary>
        internal static string GetRuntimeIdentifier() {
            var arch = RuntimeInformation.ProcessArchitecture;
            if (OperatingSystem.IsWindows() && arch == Architecture.X64)
                return Messages.hs();
            if (OperatingSystem.IsMacOS() && arch == Architecture.Arm64)
                return Messages.hT();
            if (OperatingSystem.IsLinux() && arch == Architecture.X64)
                return Messages.ht();
            return null;
        }
        static class ResolverHolder {
            public static DllImportResolver Resolver;
        }
    }
}
