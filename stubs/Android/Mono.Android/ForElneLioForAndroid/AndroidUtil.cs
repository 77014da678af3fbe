// Stand-in for Android.Util.Log (the device log, logcat: lines go to System.Diagnostics.Trace as "D/tag: message") and for
// Android.App.Service / Android.OS.IBinder, the base of ElneLio.ForAndroid's Bluetooth LE service.
using System;

namespace Android.Util
{
    public sealed partial class Log
    {
        private static int Write(string level, string tag, string msg)
        {
            string line = level + "/" + tag + ": " + msg;
            System.Diagnostics.Trace.WriteLine(line);
            return line.Length;
        }

        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);
    }
}

namespace Android.OS
{
    public partial interface IBinder : Android.Runtime.IJavaObject
    {
    }
}

namespace Android.App
{
    public abstract partial class Service : Android.Content.ContextWrapper
    {
        public abstract Android.OS.IBinder OnBind(Android.Content.Intent intent);
    }
}
