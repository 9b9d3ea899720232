// Stand-in for the Windows Phone 7 host (Silverlight): the UI thread's dispatcher. The UI thread is
// the thread that created the Application; BeginInvoke queues from any thread, and the host pumps.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
        internal DispatcherOperation(Delegate method, object[] args)
        {
            Method = method;
            Args = args;
        }
        internal Delegate Method { get; private set; }
        internal object[] Args { get; private set; }
    }

    public class Dispatcher
    {
        private static Dispatcher uiDispatcher;
        private readonly Queue<DispatcherOperation> queue = new Queue<DispatcherOperation>();
        private Thread owner;

        private Dispatcher(Thread owner)
        {
            this.owner = owner;
        }

        /// <summary>The dispatcher of the UI thread: made with the Application, else on first use.</summary>
        internal static Dispatcher UIDispatcher
        {
            get
            {
                if (uiDispatcher == null)
                    Interlocked.CompareExchange(ref uiDispatcher, new Dispatcher(Thread.CurrentThread), null);
                return uiDispatcher;
            }
        }

        /// <summary>Makes the calling thread the UI thread (the Application is being created on it).</summary>
        internal static void AdoptCurrentThread()
        {
            UIDispatcher.owner = Thread.CurrentThread;
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == owner;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            return BeginInvoke((Delegate)a);
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            var operation = new DispatcherOperation(d, args);
            lock (queue)
            {
                queue.Enqueue(operation);
                Monitor.PulseAll(queue);
            }
            return operation;
        }

        /// <summary>
        /// Host side: runs the queued work on the calling thread, which becomes the UI thread, until
        /// the condition holds or the timeout passes, waiting for work queued from other threads.
        /// Returns the condition's last answer (true when there is none and the queue ran dry).
        /// </summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            owner = Thread.CurrentThread;
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                if (condition != null && condition()) return true;
                DispatcherOperation operation = null;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        if (condition == null) return true;
                        var left = deadline - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero) return false;
                        Monitor.Wait(queue, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                    }
                    if (queue.Count > 0) operation = queue.Dequeue();
                }
                if (operation != null) operation.Method.DynamicInvoke(operation.Args);
                else if (DateTime.UtcNow >= deadline) return condition == null || condition();
            }
        }

        /// <summary>Host side: runs everything queued now, and what that queues, on the calling thread.</summary>
        public void RunPending()
        {
            RunUntil(null, TimeSpan.Zero);
        }
    }
}
