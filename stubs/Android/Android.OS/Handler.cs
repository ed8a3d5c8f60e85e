// Stands in for Android.OS.Handler (Mono.Android). A handler made with a Looper runs its work on that
// looper's thread; one made without (a reader thread has no looper here) handles each message on the
// sending thread, in the order sent.
using System;
using System.Threading.Tasks;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler()
        {
        }

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        public virtual void HandleMessage(Message msg)
        {
        }

        public Message ObtainMessage(int what, int arg1, int arg2, object obj)
        {
            return new Message(this) { Arg1 = arg1, Arg2 = arg2, Obj = obj };
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(t => Run(action));
            return true;
        }

        internal void Dispatch(Message msg)
        {
            Run(() => HandleMessage(msg));
        }

        private void Run(Action action)
        {
            if (looper != null)
                looper.Post(action);
            else
                action();
        }
    }
}
