// Stand-in for Android.Runtime of Mono.Android: ResourceIdManager (which a real runtime uses to run the app's
// generated Resource.UpdateIdValues) and the attributes generated code carries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    public static partial class ResourceIdManager
    {
        private static readonly HashSet<Type> Updated = new HashSet<Type>();

        /// <summary>Runs, once each, the static UpdateIdValues() of every loaded assembly's Resource designer class.</summary>
        public static void UpdateIdValues()
        {
            var todo = new List<MethodInfo>();
            lock (Updated)
            {
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                {
                    // The stub chooses assemblies by their Mono.Android reference and types by the
                    // name Resource; Mono.Android finds the app's designer class through its
                    // ResourceDesigner attribute instead.
                    if (a == typeof(ResourceIdManager).Assembly || !a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
                    {
                        continue;
                    }
                    Type[] types;
                    try
                    {
                        types = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var t in types.Where(t => t.Name == "Resource" && !t.IsNested))
                    {
                        var m = t.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                        if (m != null && Updated.Add(t))
                        {
                            todo.Add(m);
                        }
                    }
                }
            }
            foreach (var m in todo)
            {
                m.Invoke(null, null);
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed partial class GeneratedEnumAttribute : Attribute
    {
    }
}
