// Stand-in for Android.App of Mono.Android: Activity (lifecycle driven by the stand-in phone, content view
// inflated from the app's layout XML), Application, the [Activity] attribute, Dialog and AlertDialog shown as text.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public partial class Application : ContextWrapper
    {
        private static Application _context;

        /// <summary>The application context; never null.</summary>
        public static Context Context
        {
            get
            {
                if (_context == null)
                {
                    _context = new Application();
                }
                return _context;
            }
        }
    }

    public partial class Activity : ContextWrapper
    {
        private string _title;
        private View _contentView;
        private LayoutInflater _inflater;

        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool Stopped;
        internal bool Busy;

        public virtual Intent Intent { get; set; }

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        public bool IsFinishing { get; private set; }

        public LayoutInflater LayoutInflater => _inflater ?? (_inflater = new LayoutInflater(this));

        /// <summary>Root of the content view (what SetContentView set).</summary>
        public View ContentView => _contentView;

        public void SetTitle(int titleId) => Title = Resources.GetString(titleId);

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public virtual void SetContentView(View view) => _contentView = view;

        public View FindViewById(int id) => _contentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// Ignores the feature and always returns true, whereas Android returns whether the feature
        /// is supported and throws if content has already been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        /// <summary>
        /// Only records the flag in Busy; on Android this shows or hides the indeterminate progress
        /// spinner in the window's title bar.
        /// </summary>
        public void SetProgressBarIndeterminateVisibility(bool visible) => Busy = visible;

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Phone.FinishActivity(this);
            }
        }

        public void RunOnUiThread(Action action) => Phone.RunOnUiThread(action);

        public void StartActivity(Intent intent) => Phone.StartActivity(intent, this, -1);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(intent, this, requestCode);

        public virtual void OnBackPressed() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public partial class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string Title { get; protected set; }

        public bool Cancelable { get; protected set; } = true;

        public bool IsShowing { get; private set; }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void Show()
        {
            IsShowing = true;
            Phone.ShowDialog(this);
        }

        public virtual void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                Phone.HideDialog(this);
                // DismissEvent fires synchronously inside Dismiss here, while Android delivers the
                // dismiss listener through a message posted to the dialog's handler, so it runs
                // later on the UI thread.
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    public partial class AlertDialog : Dialog
    {
        internal string Message;
        internal string[] Items;
        internal int CheckedItem
        {
            get => ListView.CheckedItemPosition;
            set => ListView.CheckedItemPosition = value;
        }
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal readonly Dictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>> Buttons =
            new Dictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>>();

        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;

        protected AlertDialog(Context context) : base(context)
        {
            ListView = new Android.Widget.ListView(context);
        }

        /// <summary>The dialog's list; CheckedItemPosition is the single-choice mark (-1 when none).</summary>
        public Android.Widget.ListView ListView { get; }

        /// <summary>A tap on list item <paramref name="which"/> (the phone's "choose").</summary>
        internal void ClickItem(int which)
        {
            if (Items == null || which < 0 || which >= Items.Length)
            {
                throw new FingerException("The dialog has no item " + which + ".");
            }
            CheckedItem = which;
            ItemHandler?.Invoke(this, new DialogClickEventArgs(which));
        }

        /// <summary>A tap on a button (ButtonPositive, ButtonNegative): its handler runs, then the dialog closes.</summary>
        internal void ClickButton(int which)
        {
            if (!Buttons.TryGetValue(which, out var button))
            {
                throw new FingerException("The dialog has no such button.");
            }
            button.Item2?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public partial class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                Context = context;
                _dialog = new AlertDialog(context);
            }

            public Context Context { get; }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _dialog.Cancelable = cancelable;
                return this;
            }

            private Builder SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons[which] = Tuple.Create(text, handler);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonPositive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonNegative, text, handler);

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog.CheckedItem = checkedItem;
                _dialog.ItemHandler = handler;
                return this;
            }

            /// <summary>
            /// Create and Show hand back the one dialog made in the constructor, so later builder
            /// calls still change it and repeated calls return the same object, while Android's
            /// builder makes a new AlertDialog on each Create.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }
}
