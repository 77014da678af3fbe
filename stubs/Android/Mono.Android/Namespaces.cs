// Stand-in for Mono.Android namespaces the app imports without using a type of them (Android.Animation,
// Android.Service): one real Android type each, with no members, so the imports resolve.
namespace Android.Animation
{
    public partial class ValueAnimator : Java.Lang.Object
    {
    }
}

namespace Android.Service.Notification
{
    public partial class StatusBarNotification : Java.Lang.Object
    {
    }
}
