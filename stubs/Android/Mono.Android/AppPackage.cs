// Stand-in for the installed app package (what an APK gives the phone): the app assembly, its Resource
// designer ids, Resources/values/strings.xml, Resources/layout/*.xml, the manifest's package name and the
// MainLauncher activity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AndroidStandIn
{
    public sealed class AppPackage
    {
        private readonly Dictionary<string, Dictionary<string, int>> _byName = new Dictionary<string, Dictionary<string, int>>();
        private readonly Dictionary<string, Dictionary<int, string>> _byId = new Dictionary<string, Dictionary<int, string>>();
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public Assembly Assembly { get; }
        public string ResourcesDir { get; }
        public string PackageName { get; }
        public Type Launcher { get; }
        public Type ResourceClass { get; }

        private AppPackage(Assembly assembly, string resourcesDir)
        {
            Assembly = assembly;
            ResourcesDir = resourcesDir;
            Launcher = FindActivities(assembly).FirstOrDefault(t => t.GetCustomAttribute<Android.App.ActivityAttribute>().MainLauncher);
            ResourceClass = assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested && t.GetNestedType("Id") != null)
                ?? assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            if (ResourceClass != null)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(ResourceClass.TypeHandle);
                foreach (var nested in ResourceClass.GetNestedTypes())
                {
                    var names = new Dictionary<string, int>(StringComparer.Ordinal);
                    var ids = new Dictionary<int, string>();
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        int value = (int)f.GetValue(null);
                        names[f.Name] = value;
                        if (value != 0 && !ids.ContainsKey(value))
                        {
                            ids[value] = f.Name;
                        }
                    }
                    _byName[nested.Name] = names;
                    _byId[nested.Name] = ids;
                }
            }

            string stringsFile = resourcesDir == null ? null : Path.Combine(resourcesDir, "values", "strings.xml");
            if (stringsFile != null && File.Exists(stringsFile))
            {
                foreach (var s in XDocument.Load(stringsFile).Root.Elements("string"))
                {
                    _strings[(string)s.Attribute("name")] = UnescapeString(s.Value);
                }
            }

            string manifest = resourcesDir == null ? null : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(resourcesDir)), "Properties", "AndroidManifest.xml");
            string package = null;
            if (manifest != null && File.Exists(manifest))
            {
                package = (string)XDocument.Load(manifest).Root.Attribute("package");
            }
            PackageName = string.IsNullOrEmpty(package) ? assembly.GetName().Name.ToLowerInvariant() : package;
        }

        private static string UnescapeString(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
            {
                s = s.Substring(1, s.Length - 2);
            }
            return s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
        }

        private static IEnumerable<Type> FindActivities(Assembly a)
        {
            Type[] types;
            try
            {
                types = a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => typeof(Android.App.Activity).IsAssignableFrom(t) && t.GetCustomAttribute<Android.App.ActivityAttribute>() != null);
        }

        /// <summary>Finds the app among the loaded assemblies (the one with a MainLauncher activity) and its resources.</summary>
        public static AppPackage Load(Assembly app = null, string resourcesDir = null)
        {
            if (app == null)
            {
                app = FindAppAssembly();
            }
            if (app == null)
            {
                throw new InvalidOperationException("No loaded assembly holds an [Activity(MainLauncher = true)] class.");
            }
            resourcesDir = resourcesDir ?? System.Environment.GetEnvironmentVariable("ANDROID_APP_RESOURCES") ?? FindResourcesDir(app);
            return new AppPackage(app, resourcesDir);
        }

        internal static Assembly FindAppAssembly()
        {
            var candidates = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"));
            foreach (var a in candidates)
            {
                if (FindActivities(a).Any(t => t.GetCustomAttribute<Android.App.ActivityAttribute>().MainLauncher))
                {
                    return a;
                }
            }
            // An app assembly referenced but not loaded yet (a host or test that names it) is loaded by name.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList())
            {
                foreach (var r in a.GetReferencedAssemblies())
                {
                    try
                    {
                        var loaded = Assembly.Load(r);
                        if (loaded.GetReferencedAssemblies().Any(x => x.Name == "Mono.Android") &&
                            FindActivities(loaded).Any(t => t.GetCustomAttribute<Android.App.ActivityAttribute>().MainLauncher))
                        {
                            return loaded;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }

        private static string FindResourcesDir(Assembly app)
        {
            string dir = Path.GetDirectoryName(app.Location);
            if (string.IsNullOrEmpty(dir))
            {
                return null;
            }
            if (Directory.Exists(Path.Combine(dir, "Resources", "layout")))
            {
                return Path.Combine(dir, "Resources");
            }
            string project = app.GetName().Name + ".csproj";
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                if (File.Exists(Path.Combine(d.FullName, project)) && Directory.Exists(Path.Combine(d.FullName, "Resources")))
                {
                    return Path.Combine(d.FullName, "Resources");
                }
                try
                {
                    foreach (var sub in d.GetDirectories())
                    {
                        if (File.Exists(Path.Combine(sub.FullName, project)) && Directory.Exists(Path.Combine(sub.FullName, "Resources")))
                        {
                            return Path.Combine(sub.FullName, "Resources");
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return null;
        }

        /// <summary>Value of Resource.&lt;kind&gt;.&lt;name&gt;, 0 when there is none.</summary>
        public int Id(string kind, string name)
        {
            return _byName.TryGetValue(kind, out var names) && names.TryGetValue(name, out int v) ? v : 0;
        }

        /// <summary>Field name of a Resource.&lt;kind&gt; value, null when there is none.</summary>
        public string Name(string kind, int id)
        {
            return _byId.TryGetValue(kind, out var ids) && ids.TryGetValue(id, out string n) ? n : null;
        }

        public string GetString(int id)
        {
            string name = Name("String", id);
            if (name == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            }
            return GetString(name);
        }

        public string GetString(string name)
        {
            if (!_strings.TryGetValue(name, out string s))
            {
                throw new Android.Content.Res.Resources.NotFoundException("String resource " + name + " is not in strings.xml");
            }
            return s;
        }

        /// <summary>"@string/x" gives the string, anything else is literal.</summary>
        public string ResolveText(string raw)
        {
            if (raw != null && raw.StartsWith("@string/", StringComparison.Ordinal))
            {
                return GetString(raw.Substring("@string/".Length));
            }
            if (raw != null && raw.StartsWith("@android:string/", StringComparison.Ordinal))
            {
                // A framework reference gives back the bare resource name ("@android:string/ok"
                // becomes "ok"), where Android would return the platform's localized string.
                return raw.Substring("@android:string/".Length);
            }
            return raw;
        }

        public XElement LayoutXml(int layoutId)
        {
            string name = Name("Layout", layoutId);
            if (name == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Layout resource ID #0x" + layoutId.ToString("x"));
            }
            string dir = ResourcesDir == null ? null : Path.Combine(ResourcesDir, "layout");
            string file = dir != null && Directory.Exists(dir)
                ? Directory.GetFiles(dir).FirstOrDefault(f =>
                    string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) &&
                    (f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".axml", StringComparison.OrdinalIgnoreCase)))
                : null;
            if (file == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Layout " + name + " has no file in " + (dir ?? "(no resources folder)"));
            }
            // The layout is read as raw XML from the project folder on each call, with the file
            // matched by name in any case and ending in .xml or .axml, where Android inflates
            // compiled layouts from the APK.
            return XDocument.Load(file).Root;
        }
    }
}
