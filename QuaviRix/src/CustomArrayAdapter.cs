using Android.Content;
using Android.Widget;

namespace QuaviRix
{
    /// <summary>
    /// List adapter of the device scanner: one string per row, each row a TextView inflated from
    /// the given row layout (Custom_text_view).
    /// </summary>
    public class CustomArrayAdapter : ArrayAdapter<string>
    {
        public CustomArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }
    }
}
