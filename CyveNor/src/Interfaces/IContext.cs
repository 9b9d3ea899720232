/*
 * Lets code queue actions onto a dispatcher thread.
 */
using System;
using System.Windows.Threading;

namespace CyveNor.Interfaces
{
    public interface IContext
    {
        DispatcherOperation BeginInvoke(Action action);
        DispatcherOperation BeginInvoke(Delegate d, params Object[] args);
    }
}
