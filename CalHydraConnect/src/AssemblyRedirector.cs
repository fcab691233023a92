using System;
using System.IO;
using System.Reflection;

namespace CalHydraConnect
{
    /// <summary>
    /// The host does not look into the add-in folder for the add-in's assemblies; this loads them
    /// from there when the runtime cannot find them.
    /// </summary>
    public static class AssemblyRedirector
    {
        private static bool _isInitialized;

        public static void Init()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var directory = Path.GetDirectoryName(typeof(AssemblyRedirector).Assembly.Location);
            var file = Path.Combine(directory ?? string.Empty, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
