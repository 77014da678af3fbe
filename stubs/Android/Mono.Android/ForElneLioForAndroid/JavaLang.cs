// Stand-in for the bits of Java.Lang / Java.Util that ElneLio.ForAndroid calls beyond the app's: Java reflection
// (Object.Class, Class.GetMethod, Reflect.Method.Invoke) over the stand-in objects' own methods, where a Java method
// name maps to the .NET method of the same name in PascalCase (removeBond -> RemoveBond), and UUID.CompareTo.
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    public partial class Object
    {
        /// <summary>The object's runtime class.</summary>
        public Class Class => new Class(GetType());
    }

    public sealed partial class Class : Object
    {
        internal Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        /// <summary>The public or non-public instance method of that Java name and those parameter classes.</summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            string dotNetName = char.ToUpperInvariant(name[0]) + name.Substring(1);
            Type[] types = (parameterTypes ?? new Class[0]).Select(c => c.Type).ToArray();
            MethodInfo method = Type.GetMethod(dotNetName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
            if (method == null)
            {
                throw new NoSuchMethodException(name + " " + Type.FullName);
            }
            return new Reflect.Method(method);
        }
    }

    public partial class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message) { }
    }
}

namespace Java.Lang.Reflect
{
    public sealed partial class Method : Java.Lang.Object
    {
        private readonly MethodInfo _method;

        internal Method(MethodInfo method)
        {
            _method = method;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
        {
            try
            {
                object result = _method.Invoke(receiver, args == null || args.Length == 0 ? null : args.Cast<object>().ToArray());
                return result as Java.Lang.Object;
            }
            catch (TargetInvocationException e)
            {
                throw new InvocationTargetException(e.InnerException);
            }
        }
    }

    public partial class InvocationTargetException : Java.Lang.Exception
    {
        public InvocationTargetException(System.Exception inner) : base(inner?.Message, inner) { }
    }
}

namespace Java.Util
{
    public partial class UUID
    {
        /// <summary>Java's order: the most significant 64 bits, then the least, each compared as signed numbers.</summary>
        public int CompareTo(UUID val)
        {
            int most = MostSignificantBits.CompareTo(val.MostSignificantBits);
            return most != 0 ? (most < 0 ? -1 : 1) : Math.Sign(LeastSignificantBits.CompareTo(val.LeastSignificantBits));
        }
    }
}
