// Stand-in for the Java interop side of Mono.Android: Java.Lang.Object, Throwable and the Java exceptions
// (all System.Exception subclasses, as in Xamarin), Java.Lang.String/ICharSequence, IRunnable/Runnable,
// Java.IO.IOException and Java.Util.UUID. Plain .NET objects; there is no JVM behind them.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
    }

    public partial interface IJavaObject : IDisposable
    {
    }
}

namespace Java.Lang
{
    public partial class Object : Android.Runtime.IJavaObject
    {
        public Object()
        {
        }

        /// <summary>
        /// In this stub the handle and ownership are ignored; in Mono.Android this constructor
        /// wraps the given JNI reference.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty in this stub; in Mono.Android, disposing releases the object's JNI reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public partial interface ICharSequence
    {
    }

    public partial interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    public partial class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? "";
        }

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is String s && s._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    public partial class Runnable : Object, IRunnable
    {
        private readonly Action _handler;

        public Runnable(Action handler)
        {
            _handler = handler;
        }

        public virtual void Run()
        {
            _handler?.Invoke();
        }
    }

    public partial class Throwable : System.Exception, Android.Runtime.IJavaObject
    {
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
        public void Dispose() { }
    }

    public partial class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }

    public partial class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public partial class ClassCastException : RuntimeException
    {
        public ClassCastException(string message) : base(message) { }
    }

    public partial class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public partial class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public partial class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public partial class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
        public IOException(string message, System.Exception inner) : base(message, inner) { }
    }
}

namespace Java.Util
{
    /// <summary>128-bit UUID; ToString is the lower-case canonical form, as in Java.</summary>
    public partial class UUID : Java.Lang.Object
    {
        public UUID(long mostSigBits, long leastSigBits)
        {
            MostSignificantBits = mostSigBits;
            LeastSignificantBits = leastSigBits;
        }

        public long MostSignificantBits { get; }

        public long LeastSignificantBits { get; }

        public static UUID FromString(string name)
        {
            string[] parts = name.Split('-');
            if (parts.Length != 5)
            {
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            }
            // Here a part that is not hex throws System.FormatException; Java's fromString throws
            // IllegalArgumentException (as NumberFormatException) instead.
            long p0 = Convert.ToInt64(parts[0], 16);
            long p1 = Convert.ToInt64(parts[1], 16);
            long p2 = Convert.ToInt64(parts[2], 16);
            long p3 = Convert.ToInt64(parts[3], 16);
            long p4 = Convert.ToInt64(parts[4], 16);
            long most = (p0 << 32) | (p1 << 16) | p2;
            long least = (p3 << 48) | p4;
            return new UUID(most, least);
        }

        public override string ToString()
        {
            ulong m = (ulong)MostSignificantBits;
            ulong l = (ulong)LeastSignificantBits;
            return string.Format("{0:x8}-{1:x4}-{2:x4}-{3:x4}-{4:x12}",
                m >> 32, (m >> 16) & 0xffff, m & 0xffff, l >> 48, l & 0xffffffffffffUL);
        }

        public override bool Equals(object obj) =>
            obj is UUID u && u.MostSignificantBits == MostSignificantBits && u.LeastSignificantBits == LeastSignificantBits;

        /// <summary>
        /// This hash differs from Java's hashCode, which XORs the four 32-bit halves, and
        /// HashCode.Combine also varies from one process to the next.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(MostSignificantBits, LeastSignificantBits);
    }
}
