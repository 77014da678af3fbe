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
        Base = 1,
        Base11 = 2,
        Cupcake = 3,
        Donut = 4,
        Eclair = 5,
        Eclair01 = 6,
        EclairMr1 = 7,
        Froyo = 8,
        Gingerbread = 9,
        GingerbreadMr1 = 10,
        Honeycomb = 11,
        HoneycombMr1 = 12,
        HoneycombMr2 = 13,
        IceCreamSandwich = 14,
        IceCreamSandwichMr1 = 15,
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        KitkatWatch = 20,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
        VanillaIceCream = 35,
        CurDevelopment = 10000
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
