// A small working replacement for the outside library's plug-in loader: assemblies in a folder, and
// the public classes in them that implement an interface.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.garvilin.Common.Log;
using com.garvilin.Common.Resource;

namespace com.garvilin.Common.Plugin
{
    public static class PluginLoader
    {
        private static readonly Dictionary<string, Assembly> _modules = new Dictionary<string, Assembly>();

        /// <summary>The files of the last Load that would not load; the program reports them (ErrorPluginLoad).</summary>
        public static List<string> Failures { get; } = new List<string>();

        /// <summary>A plug-in class: its file, names, and what an instance says about itself.</summary>
        public class TypeInfo
        {
            public string Module { get; set; }
            public string TypeName { get; set; }
            public string InterfaceName { get; set; }
            public string Author { get; set; }
            public string Name { get; set; }
            public int Version { get; set; }
            public object Instance { get; set; }
        }

        public class AssemblyInfo
        {
            public string ModuleName { get; set; }
        }

        /// <summary>
        /// Loads every *.&lt;PluginExt&gt; file of the folder; a file that will not load is logged,
        /// listed in Failures and left out.
        /// </summary>
        public static void Load(string folder)
        {
            _modules.Clear();
            Failures.Clear();
            foreach (string path in Directory.GetFiles(folder, "*." + ResourceManager.Instance.GetString("PluginExt")))
            {
                try
                {
                    _modules[path] = Assembly.LoadFrom(path);
                }
                catch (Exception e)
                {
                    LogWriter.Instance.Out("Plug-in " + path + " not loaded: " + e.Message, LogWriter.LogLevel.ERROR);
                    Failures.Add(path);
                }
            }
        }

        /// <summary>
        /// One entry a public, non-abstract class that implements the interface, with an instance.
        /// </summary>
        public static IEnumerable<TypeInfo> GetTypes(string interfaceFullName)
        {
            List<TypeInfo> types = new List<TypeInfo>();
            foreach (KeyValuePair<string, Assembly> module in _modules)
            {
                foreach (Type type in Find(module.Value, interfaceFullName))
                {
                    object instance = Activator.CreateInstance(type);
                    types.Add(new TypeInfo
                    {
                        Module = module.Key,
                        TypeName = type.FullName,
                        InterfaceName = interfaceFullName,
                        Author = type.GetProperty("Author")?.GetValue(instance) as string,
                        Name = type.GetProperty("Name")?.GetValue(instance) as string,
                        Version = type.GetProperty("Version")?.GetValue(instance) as int? ?? 0,
                        Instance = instance,
                    });
                }
            }
            return types;
        }

        /// <summary>
        /// A new instance of the type in that file; an unknown one throws (ErrorUnknownPlugin).
        /// The flag is the outside library's and is not used here.
        /// </summary>
        public static object LoadPlugin(string module, string interfaceName, string typeName, bool flag)
        {
            Assembly assembly;
            Type type = _modules.TryGetValue(module, out assembly) ? Find(assembly, interfaceName).FirstOrDefault(x => x.FullName == typeName) : null;
            if (type == null)
            {
                throw new Exception(ResourceManager.Instance.GetString("ErrorUnknownPlugin"));
            }
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// The loaded file that holds the type; an unknown one throws (ErrorUnknownPlugin).
        /// </summary>
        public static AssemblyInfo GetAssembly(string typeName)
        {
            foreach (KeyValuePair<string, Assembly> module in _modules)
            {
                if (Types(module.Value).Any(x => x.FullName == typeName))
                {
                    return new AssemblyInfo { ModuleName = module.Key };
                }
            }
            throw new Exception(ResourceManager.Instance.GetString("ErrorUnknownPlugin"));
        }

        private static IEnumerable<Type> Find(Assembly assembly, string interfaceFullName)
        {
            return Types(assembly).Where(x => x.IsPublic && x.IsClass && !x.IsAbstract && Implements(x, interfaceFullName));
        }

        private static bool Implements(Type type, string interfaceFullName)
        {
            try
            {
                return type.GetInterfaces().Any(x => x.FullName == interfaceFullName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The assembly's types, less those whose dependencies are missing.
        /// </summary>
        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(x => x != null);
            }
        }
    }
}
