// Stand-in for Android.OS of Mono.Android: Looper.MainLooper and Handler over the stand-in phone's one UI thread
// (Post runs later on it, PostDelayed really waits), Bundle, IParcelable and Build (the phone's API level).
using AndroidStandIn;

namespace Android.OS
{
    public partial interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public partial class Bundle : Java.Lang.Object
    {
    }

    public sealed partial class Looper : Java.Lang.Object
    {
        internal readonly UiThread Thread;

        internal Looper(UiThread thread)
        {
            Thread = thread;
        }

        public static Looper MainLooper => Phone.Ui.Looper;
    }

    public partial class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Java.Lang.IRunnable r)
        {
            _looper.Thread.Post(r.Run, 0, r);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis)
        {
            _looper.Thread.Post(r.Run, delayMillis, r);
            return true;
        }

        public void RemoveCallbacks(Java.Lang.IRunnable r) => _looper.Thread.Remove(r);
    }

    public enum BuildVersionCodes
    {
        N = 24,
        P = 28,
        R = 30,
        Tiramisu = 33
    }

    public static partial class Build
    {
        public static string Manufacturer => "StandIn";

        public static partial class VERSION
        {
            /// <summary>The stand-in phone runs Android 13 (API 33).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}
