/*
 * Loads an assembly from a path and, until disposed, answers failed dependency loads in that
 * assembly's load context. It matches the requested name against the assembly's dependency
 * manifest, then resolves the file from the assembly's folder, reference-assembly paths or the
 * package cache. The constructor subscribes the handler and Dispose removes it.
 */
using Microsoft.Extensions.DependencyModel;
using Microsoft.Extensions.DependencyModel.Resolution;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace DynamicCSharp
{
    /// <summary>
    /// Resolve dependencies of assembly
    /// In OnResolving() add assembly to list
    /// </summary>
    internal sealed class AssemblyResolver : IDisposable
    {
        private readonly ICompilationAssemblyResolver assemblyResolver;
        private readonly DependencyContext dependencyContext;
        private readonly AssemblyLoadContext loadContext;

        public AssemblyResolver(string path)
        {
            Assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
            dependencyContext = DependencyContext.Load(Assembly);

            assemblyResolver = new CompositeCompilationAssemblyResolver(new ICompilationAssemblyResolver[]
            {
                new AppBaseCompilationAssemblyResolver(Path.GetDirectoryName(path)),
                new ReferenceAssemblyPathResolver(),
                new PackageCompilationAssemblyResolver()
            });

            // The assembly was loaded through the default context, so this handler hears every
            // unresolved load in that context, not only this assembly's.
            loadContext = AssemblyLoadContext.GetLoadContext(Assembly);
            loadContext.Resolving += OnResolving;
        }

        public Assembly Assembly { get; }

        public void Dispose()
        {
            loadContext.Resolving -= OnResolving;
        }

        private Assembly OnResolving(AssemblyLoadContext context, AssemblyName name)
        {
            // Only the simple name is compared, case-insensitively; the requested version is
            // ignored.
            RuntimeLibrary runtimeLibrary = dependencyContext.RuntimeLibraries.FirstOrDefault(rtl => string.Equals(rtl.Name, name.Name, StringComparison.OrdinalIgnoreCase));
            if (runtimeLibrary != null)
            {
                // The resolvers accept only a CompilationLibrary, so the runtime entry is rebuilt
                // as one, flattening the asset paths of every runtime group.
                CompilationLibrary compilationLibrary = new CompilationLibrary(runtimeLibrary.Type, runtimeLibrary.Name, runtimeLibrary.Version, runtimeLibrary.Hash, runtimeLibrary.RuntimeAssemblyGroups.SelectMany(g => g.AssetPaths), runtimeLibrary.Dependencies, runtimeLibrary.Serviceable);

                List<string> assemblies = new List<string>();
                assemblyResolver.TryResolveAssemblyPaths(compilationLibrary, assemblies);

                if (assemblies.Count > 0)
                {
                    // Only the first resolved path is loaded.
                    return loadContext.LoadFromAssemblyPath(assemblies[0]);
                }
            }
            // Returning null lets other handlers try, or the load fails.
            return null;
        }
    }
}
