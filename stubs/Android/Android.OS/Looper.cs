// Stands in for Android.OS.Looper (Mono.Android): the main looper is the host's main loop, reached through
// Xamarin.Essentials.MainThread.
using System;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private readonly Action<Action> post;

        private Looper(Action<Action> post)
        {
            this.post = post;
        }

        public static Looper MainLooper { get; } = new Looper(Xamarin.Essentials.MainThread.BeginInvokeOnMainThread);

        internal void Post(Action action) => post(action);
    }
}
