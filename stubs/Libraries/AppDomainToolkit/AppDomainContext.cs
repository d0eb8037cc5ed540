// Stand-in for the AppDomainToolkit package: creates an AppDomain and loads an assembly, with the
// referenced assemblies found beside it, into that domain through a remote loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace AppDomainToolkit
{
    public enum LoadMethod
    {
        LoadInto,
        LoadFrom,
        LoadBits,
    }

    public sealed class AppDomainContext : IDisposable
    {
        private readonly RemoteLoader _loader;

        private AppDomainContext(AppDomain domain)
        {
            Domain = domain;
            var type = typeof(RemoteLoader);
            _loader = (RemoteLoader)domain.CreateInstanceFromAndUnwrap(type.Assembly.Location, type.FullName);
        }

        public AppDomain Domain { get; }

        public static AppDomainContext Create(AppDomainSetup setup)
        {
            var name = "AppDomainContext_" + Guid.NewGuid().ToString("N");
            return new AppDomainContext(AppDomain.CreateDomain(name, null, setup));
        }

        /// <summary>
        /// AppDomainToolkit answers the loaded assemblies as assembly targets; this stub answers
        /// only their full names, in load order.
        /// </summary>
        public IList<string> LoadAssemblyWithReferences(LoadMethod loadMethod, string path)
        {
            return _loader.LoadWithReferences(loadMethod, Path.GetFullPath(path));
        }

        public void Dispose()
        {
            AppDomain.Unload(Domain);
        }
    }

    internal sealed class RemoteLoader : MarshalByRefObject
    {
        public IList<string> LoadWithReferences(LoadMethod loadMethod, string path)
        {
            var loaded = new List<string>();
            Load(loadMethod, path, loaded, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
            return loaded;
        }

        private static void Load(LoadMethod loadMethod, string path, List<string> loaded, HashSet<string> seen)
        {
            if (!seen.Add(path))
                return;

            var assembly = loadMethod == LoadMethod.LoadFrom
                ? Assembly.LoadFrom(path)
                : loadMethod == LoadMethod.LoadBits
                    ? Assembly.Load(File.ReadAllBytes(path))
                    : Assembly.Load(AssemblyName.GetAssemblyName(path));
            loaded.Add(assembly.FullName);

            var directory = Path.GetDirectoryName(path);
            foreach (var reference in assembly.GetReferencedAssemblies())
            {
                var candidate = Path.Combine(directory, reference.Name + ".dll");
                if (File.Exists(candidate))
                    Load(loadMethod, candidate, loaded, seen);
            }
        }
    }
}
