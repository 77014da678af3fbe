// Stand-in for the AndroidX libraries the app uses: AppCompatActivity (over FragmentActivity), Fragment and
// DialogFragment with a FragmentManager that attaches them to the activity, and ActivityCompat.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidX.Fragment.App
{
    public partial class FragmentActivity : Activity
    {
        private FragmentManager _fragments;

        public FragmentManager SupportFragmentManager => _fragments ?? (_fragments = new FragmentManager(this));
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> _added = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal FragmentActivity Activity { get; }

        internal void Add(Fragment fragment, string tag)
        {
            fragment.Tag = tag;
            fragment.Manager = this;
            _added.Add(fragment);
            fragment.PerformAttach(Activity);
            fragment.PerformCreate(null);
        }

        internal void Remove(Fragment fragment)
        {
            if (_added.Remove(fragment))
            {
                fragment.PerformDetach();
            }
        }
    }

    public partial class Fragment : Java.Lang.Object
    {
        private Context _context;

        internal FragmentManager Manager;

        public string Tag { get; internal set; }

        public Context Context => _context;

        public Android.Content.Res.Resources Resources =>
            _context?.Resources ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to a context.");

        public virtual void OnAttach(Context context) { }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual void OnDetach() { }

        internal void PerformAttach(Context context)
        {
            _context = context;
            OnAttach(context);
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);

        internal void PerformDetach()
        {
            OnDetach();
            _context = null;
        }
    }

    public partial class DialogFragment : Fragment
    {
        private Dialog _dialog;

        public bool Cancelable { get; set; } = true;

        /// <summary>Attaches the fragment to the manager's activity, builds its dialog (OnCreateDialog) and shows it.</summary>
        public virtual void Show(FragmentManager manager, string tag)
        {
            // Unlike AndroidX, where Show commits a fragment transaction that runs later and the
            // dialog is built and shown from the fragment's lifecycle, this stub attaches, creates
            // and shows everything before Show returns.
            manager.Add(this, tag);
            _dialog = OnCreateDialog(null);
            if (!Cancelable)
            {
                _dialog.SetCancelable(false);
            }
            _dialog.DismissEvent += (s, e) => Manager?.Remove(this);
            _dialog.Show();
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Context);
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }
}

namespace AndroidX.Core.App
{
    public partial class ActivityCompat : Java.Lang.Object
    {
    }
}
