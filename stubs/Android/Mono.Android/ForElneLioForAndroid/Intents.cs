// Stand-in for the Intent members ElneLio.ForAndroid's FileChooser and PermissionsHelper use beyond the app's:
// implicit intents with a MIME type and categories, and the system chooser around one (Intent.CreateChooser).
using System.Collections.Generic;

namespace Android.Content
{
    public partial class Intent
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly List<string> _categories = new List<string>();

        /// <summary>MIME type of the data asked for or handed over.</summary>
        public string Type { get; private set; }

        /// <summary>The intent a chooser offers to pick a handler for (null for other intents).</summary>
        internal Intent Target { get; private set; }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!_categories.Contains(category))
            {
                _categories.Add(category);
            }
            return this;
        }

        /// <summary>ACTION_CHOOSER around the target intent, titled for the user.</summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser) { Target = target };
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }
    }
}
