// Stand-in for the phone itself: it installs the app (AppPackage), starts the MainLauncher activity, keeps the
// activity stack and its lifecycle calls, delivers broadcasts, shows dialogs, popup menus and toasts, holds the
// clipboard, and takes the finger's commands (tap, long tap, touch, list item, dialog choice and buttons, back).
// Everything app-side runs on the one UI thread; the host console and tests drive the phone through this class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidStandIn
{
    public static partial class Phone
    {
        private static readonly object Sync = new object();
        private static UiThread _ui;
        private static AppPackage _package;
        private static Android.Content.Res.Resources _resources;
        private static BluetoothAdapter _bluetooth;
        private static ClipboardManager _clipboard;

        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<Dialog> Dialogs = new List<Dialog>();
        private static PopupMenu _menu;
        private static readonly Dictionary<BroadcastReceiver, Tuple<Context, List<IntentFilter>>> Receivers =
            new Dictionary<BroadcastReceiver, Tuple<Context, List<IntentFilter>>>();
        private static readonly List<string> ToastTexts = new List<string>();
        private static readonly List<Tuple<string, long, bool>> ToastsOnScreen = new List<Tuple<string, long, bool>>();
        private static readonly List<Exception> CrashList = new List<Exception>();
        private static bool _launched;

        /// <summary>Press time before a held finger makes a long click (Android's long-press timeout).</summary>
        public const int LongPressMs = 500;

        internal static UiThread Ui
        {
            get
            {
                lock (Sync)
                {
                    return _ui ?? (_ui = new UiThread());
                }
            }
        }

        public static AppPackage Package
        {
            get
            {
                lock (Sync)
                {
                    return _package ?? (_package = AppPackage.Load());
                }
            }
        }

        internal static Android.Content.Res.Resources Resources
        {
            get
            {
                lock (Sync)
                {
                    return _resources ?? (_resources = new Android.Content.Res.Resources(Package));
                }
            }
        }

        internal static BluetoothAdapter Bluetooth
        {
            get
            {
                lock (Sync)
                {
                    if (_bluetooth == null)
                    {
                        if (Neighbourhood.File == null)
                        {
                            Neighbourhood.File = Neighbourhood.FindDefault();
                        }
                        _bluetooth = new BluetoothAdapter();
                    }
                    return _bluetooth;
                }
            }
        }

        internal static ClipboardManager Clipboard
        {
            get
            {
                lock (Sync)
                {
                    return _clipboard ?? (_clipboard = new ClipboardManager());
                }
            }
        }

        /// <summary>
        /// Installs and starts the app: the loaded assembly with an [Activity(MainLauncher = true)] (or <paramref name="app"/>),
        /// its resources (see AppPackage) and the devices file (see Neighbourhood). A running app is stopped first.
        /// </summary>
        public static void Start(string resourcesDir = null, string devicesFile = null, Assembly app = null)
        {
            Stop();
            lock (Sync)
            {
                _package = AppPackage.Load(app, resourcesDir);
                _resources = new Android.Content.Res.Resources(_package);
                Neighbourhood.File = devicesFile ?? Neighbourhood.FindDefault();
                _ui = new UiThread();
            }
            if (Package.Launcher == null)
            {
                throw new InvalidOperationException(Package.Assembly.GetName().Name + " has no [Activity(MainLauncher = true)].");
            }
            _launched = true;
            StartActivity(new Intent(Intent.ActionMain) { ComponentType = Package.Launcher }, null, -1);
            Settle();
        }

        /// <summary>Ends the app: the UI thread stops, activities, dialogs, receivers, clipboard and toasts are dropped.</summary>
        public static void Stop()
        {
            lock (Sync)
            {
                _ui?.Stop();
                _ui = null;
                _bluetooth = null;
                _clipboard = null;
                Stack.Clear();
                Dialogs.Clear();
                _menu = null;
                Receivers.Clear();
                ToastTexts.Clear();
                ToastsOnScreen.Clear();
                CrashList.Clear();
                _launched = false;
            }
            ClearPreferences();
            Neighbourhood.ForgetUnbonds();
            ResetMore();
        }

        /// <summary>The activity on top (what the screen shows), null before the start and after the last one finished.</summary>
        public static Activity Current => OnUi(() => Stack.LastOrDefault());

        /// <summary>True once the app was started and its last activity has finished.</summary>
        public static bool Closed => _launched && OnUi(() => Stack.Count == 0);

        /// <summary>The dialog on top of the screen (all dialogs the app builds are AlertDialogs), null when none is open.</summary>
        public static AlertDialog OpenDialog => OnUi(() => Dialogs.LastOrDefault() as AlertDialog);

        public static PopupMenu OpenMenu => OnUi(() => _menu);

        /// <summary>The texts of all toasts shown since the start, oldest first.</summary>
        public static IReadOnlyList<string> Toasts
        {
            get { lock (ToastTexts) { return ToastTexts.ToList(); } }
        }

        /// <summary>Exceptions that escaped the app's code on the UI thread (on a phone the app would have crashed).</summary>
        public static IReadOnlyList<Exception> Crashes
        {
            get { lock (CrashList) { return CrashList.ToList(); } }
        }

        internal static void ReportCrash(Exception ex)
        {
            lock (CrashList)
            {
                CrashList.Add(ex);
            }
            Console.Error.WriteLine("FATAL EXCEPTION: main");
            Console.Error.WriteLine(ex);
        }

        public static T OnUi<T>(Func<T> f) => Ui.Invoke(f);

        public static void OnUi(Action a) => Ui.Invoke(() => { a(); return 0; });

        internal static void RunOnUiThread(Action action)
        {
            if (Ui.IsCurrent)
            {
                action();
            }
            else
            {
                Ui.Post(action);
            }
        }

        /// <summary>Waits (at most 10 s) until the UI thread has run what is due and pending system work (activity starts, discovery).</summary>
        public static void Settle()
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            int quiet = 0;
            while (quiet < 3 && DateTime.UtcNow < until)
            {
                quiet = Ui.Busy ? 0 : quiet + 1;
                Thread.Sleep(15);
            }
        }

        /// <summary>Polls the condition on the UI thread until it holds or the time is up; returns whether it held.</summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (true)
            {
                if (OnUi(condition))
                {
                    return true;
                }
                if (DateTime.UtcNow >= until)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
        }

        // ---- system services, broadcasts, activities ----

        static partial void ClearPreferences();

        /// <summary>More state other stand-in files keep for one phone run, dropped with the rest.</summary>
        static partial void ResetMore();

        static partial void MoreSystemService(string name, ref Java.Lang.Object service);

        /// <summary>Lets other stand-in files name the activity of an implicit intent (system screens).</summary>
        static partial void ResolveActivity(Intent intent, ref Type type);

        internal static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.ClipboardService:
                    return Clipboard;
                case Context.BluetoothService:
                    return new BluetoothManager();
            }
            Java.Lang.Object service = null;
            MoreSystemService(name, ref service);
            return service;
        }

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, Context context)
        {
            lock (Receivers)
            {
                if (!Receivers.TryGetValue(receiver, out var entry))
                {
                    entry = Tuple.Create(context, new List<IntentFilter>());
                    Receivers[receiver] = entry;
                }
                entry.Item2.Add(filter);
            }
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                if (!Receivers.Remove(receiver))
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>Calls OnReceive (on the UI thread) of each receiver registered for the intent's action.</summary>
        internal static void DeliverBroadcast(Intent intent)
        {
            List<KeyValuePair<BroadcastReceiver, Tuple<Context, List<IntentFilter>>>> targets;
            lock (Receivers)
            {
                targets = Receivers.Where(r => r.Value.Item2.Any(f => f.HasAction(intent.Action))).ToList();
            }
            foreach (var t in targets)
            {
                lock (Receivers)
                {
                    if (!Receivers.ContainsKey(t.Key))
                    {
                        continue;
                    }
                }
                t.Key.OnReceive(t.Value.Item1 ?? Application.Context, intent);
            }
        }

        /// <summary>Starts the intent's activity after the current UI work, as Android does; it gets OnCreate, OnStart, OnResume.</summary>
        internal static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            Type type = intent.ComponentType;
            if (type == null)
            {
                ResolveActivity(intent, ref type);
            }
            if (type == null)
            {
                throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " }");
            }
            if (!typeof(Activity).IsAssignableFrom(type))
            {
                throw new ActivityNotFoundException("Unable to find explicit activity class " + type.FullName);
            }
            Ui.Post(() => Launch(type, intent, caller, requestCode), 0, null, true);
        }

        private static void Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            activity.Title = Package.ResolveText(attribute?.Label) ?? type.Name;
            Activity previous = Stack.LastOrDefault();
            previous?.PerformPause();
            Stack.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            // An activity with a dialog theme leaves the one below visible: that one is paused, not stopped.
            bool dialogTheme = attribute?.Theme != null && attribute.Theme.Contains("Dialog");
            if (previous != null && !dialogTheme)
            {
                previous.PerformStop();
                previous.Stopped = true;
            }
        }

        /// <summary>After the current UI work: the activity goes, its caller gets OnActivityResult and resumes.</summary>
        internal static void FinishActivity(Activity activity) => Ui.Post(() => Close(activity), 0, null, true);

        private static void Close(Activity activity)
        {
            if (!Stack.Contains(activity))
            {
                return;
            }
            bool wasTop = Stack.Last() == activity;
            Stack.Remove(activity);
            if (wasTop)
            {
                activity.PerformPause();
            }
            foreach (var d in Dialogs.Where(d => d.Context == activity).ToList())
            {
                Dialogs.Remove(d);
            }
            if (_menu != null && _menu.Context == activity)
            {
                _menu = null;
            }
            Activity below = Stack.LastOrDefault();
            if (activity.RequestCode >= 0 && activity.Caller != null && Stack.Contains(activity.Caller))
            {
                activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            }
            if (wasTop && below != null)
            {
                if (below.Stopped)
                {
                    below.Stopped = false;
                    below.PerformRestart();
                    below.PerformStart();
                }
                below.PerformResume();
            }
            activity.PerformStop();
            activity.PerformDestroy();
        }

        // ---- what is on the screen besides the activity ----

        internal static void ShowDialog(Dialog dialog) => RunOnUiThread(() =>
        {
            if (!Dialogs.Contains(dialog))
            {
                Dialogs.Add(dialog);
            }
        });

        internal static void HideDialog(Dialog dialog) => RunOnUiThread(() => Dialogs.Remove(dialog));

        internal static void ShowMenu(PopupMenu menu) => RunOnUiThread(() => _menu = menu);

        internal static bool HideMenu(PopupMenu menu)
        {
            if (_menu != menu)
            {
                return false;
            }
            _menu = null;
            return true;
        }

        internal static void ShowToast(string text, ToastLength duration)
        {
            lock (ToastTexts)
            {
                ToastTexts.Add(text);
                long until = Environment.TickCount64 + (duration == ToastLength.Long ? 3500 : 2000);
                ToastsOnScreen.Add(Tuple.Create(text, until, false));
            }
        }
    }
}
