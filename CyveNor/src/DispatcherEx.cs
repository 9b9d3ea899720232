/*
 * Adapts a UI Dispatcher to the IContext interface so helpers can hand work to the UI thread. The
 * wrapper runs the work inline when the caller is already on the dispatcher's thread and queues it
 * otherwise. Callers must therefore accept a null DispatcherOperation in the inline case.
 */
using System;
using System.Windows.Threading;
using CyveNor.Interfaces;

namespace CyveNor
{
    internal static class DispatcherEx
    {
        internal static IContext AsContext(this Dispatcher dispatcher)
        {
            return new DispatcherWrapper(dispatcher);
        }

        private class DispatcherWrapper : IContext
        {
            public DispatcherWrapper(Dispatcher dispatcher)
            {
                Dispatcher = dispatcher;
            }

            private Dispatcher Dispatcher { get; set; }

            public DispatcherOperation BeginInvoke(Action action)
            {
                if (Dispatcher.CheckAccess())
                {
                    action();
                    // Null tells the caller the action has already run synchronously, so there is
                    // no operation to wait on.
                    return null;
                }
                else
                {
                    return Dispatcher.BeginInvoke(action);
                }
            }

            public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
            {
                if (Dispatcher.CheckAccess())
                {
                    // DynamicInvoke wraps any exception thrown by d in a
                    // TargetInvocationException.
                    d.DynamicInvoke(args);
                    return null;
                }
                else
                {
                    return Dispatcher.BeginInvoke(d, args);
                }
            }
        }                
    }  
}
