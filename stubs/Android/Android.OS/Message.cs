// Stands in for Android.OS.Message (Mono.Android): SendToTarget hands the message to its handler's HandleMessage.
namespace Android.OS
{
    public sealed class Message : Java.Lang.Object
    {
        private readonly Handler target;

        internal Message(Handler target)
        {
            this.target = target;
        }

        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public object Obj { get; set; }

        public void SendToTarget()
        {
            target.Dispatch(this);
        }
    }
}
