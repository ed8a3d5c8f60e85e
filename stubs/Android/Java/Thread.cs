// Stands in for Java.Lang.Thread (Mono.Android): Start() runs Run() on a background .NET thread.
namespace Java.Lang
{
    public class Thread : Object
    {
        private System.Threading.Thread thread;

        public Thread()
        {
        }

        public virtual void Run()
        {
        }

        public void Start()
        {
            thread = new System.Threading.Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public bool IsAlive => thread != null && thread.IsAlive;
    }
}
