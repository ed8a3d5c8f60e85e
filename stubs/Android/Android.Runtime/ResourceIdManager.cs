// Stands in for Android.Runtime.ResourceIdManager (Mono.Android). On a phone it copies the app's resource ids
// into the Resource classes of referenced libraries; the host has no such libraries, so the ids in the app's
// Resource class are already the final ones.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
