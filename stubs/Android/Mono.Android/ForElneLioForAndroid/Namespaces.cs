// Stand-in for namespaces ElneLio.ForAndroid imports without using a type of them (Java.Net, AndroidX.Core.Content):
// one real type each, with no members, so the imports resolve.
namespace Java.Net
{
    public partial class Socket : Java.Lang.Object
    {
    }
}

namespace AndroidX.Core.Content
{
    public partial class ContextCompat : Java.Lang.Object
    {
    }
}
