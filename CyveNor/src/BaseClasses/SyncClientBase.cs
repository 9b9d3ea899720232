using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using System.Threading;

namespace CyveNor.BaseClasses
{
    /*
   * Purpose of this base class is to help convert asynchronous calls to synchronous calls so that they can be leverage within the EntityRepositoryBase's methods.
   */
    public class SyncClientBase<TClientBase, TServiceInterface> : IDisposable
        where TClientBase : ClientBase<TServiceInterface>, TServiceInterface, new()
        where TServiceInterface : class
    {
        /// <summary>
        /// Both fields are static, so all instances sharing one closed generic type also share this
        /// lock and wait handle.
        /// </summary>
        private static readonly object DownloadLock;
        private static readonly AutoResetEvent DownloadWait;

        static SyncClientBase()
        {
            DownloadLock = new object();
            DownloadWait = new AutoResetEvent(false);
        }

        public SyncClientBase()
        {
            Proxy = new TClientBase();
        }

        public TClientBase Proxy { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Proxy != null)
                {
                    // Releases any thread blocked in Invoke, which would otherwise wait forever
                    // once the proxy is gone.
                    DownloadWait.Set(); // Just in case we need to unblock our dataDownloadWait calls.

                    Proxy = null;
                }
            }
        }

        /// <summary>
        /// Will synchronously call the requested asynchronous method.
        /// Make sure the result is completely downloaded while in the custom service client binder.
        /// </summary>
        public TResult Invoke<TResult>(Expression<Action> asyncMethod) where TResult : AsyncCompletedEventArgs
        {
            // Invoke finds the completion event by naming convention, so a method named
            // GetDataAsync pairs with the event GetDataCompleted.
            const string AsyncMethodSuffix = "Async";
            const string EventHandlerSuffix = "Completed";

            // check that the expression is a method call
            // otherwise return default TResult
            MethodCallExpression methodCallEx = asyncMethod.Body as MethodCallExpression;
            // Only a direct method call can be mapped to an event; any other lambda body returns
            // null without calling anything.
            if (methodCallEx == null) return null;

            // get the method
            MethodInfo method = methodCallEx.Method;

            // derive the name of the completed event, by replacing the Async suffix with Completed 
            string completedEventName = method.Name.Replace(AsyncMethodSuffix, EventHandlerSuffix);
            // Get the EventInfo for the named event on the type
            EventInfo asyncEvent = Proxy.GetType().GetEvent(completedEventName);

            // The handler below sets this variable before it signals, so it holds the event args
            // once the wait returns.
            TResult asyncResponse = null;

            // Calls are made one at a time, so the single shared wait handle cannot be signalled
            // by another call's completion.
            lock (DownloadLock)
            {
                EventHandler<TResult> eventHandler = (s, e) =>
                {
                    asyncResponse = e;
                    DownloadWait.Set();
                };

                // A signal that Dispose left when no call was waiting is cleared first.
                DownloadWait.Reset();
                // Add the generated event handler
                asyncEvent.AddEventHandler(Proxy, eventHandler);
                try
                {
                    // Invoke the method with the arguments written in the expression
                    method.Invoke(Proxy, methodCallEx.Arguments.Select(a => Expression.Lambda(a).Compile().DynamicInvoke()).ToArray());
                    // This blocks the calling thread until the Completed event fires or Dispose sets
                    // the handle. If the completion is marshalled to the thread that is blocked here,
                    // it never arrives.
                    DownloadWait.WaitOne();
                }
                finally
                {
                    // remove the generated event handler
                    asyncEvent.RemoveEventHandler(Proxy, eventHandler);
                }

                // If Dispose released the wait before any completion arrived, asyncResponse is
                // still null at this point.
                if (asyncResponse.Error != null)
                    throw asyncResponse.Error;

                // response object is the event args provided by the generated event handler

                return asyncResponse;
            }
        }
    }
}
