using System;
using System.Windows;

namespace CyveNor.BaseClasses
{
    /// <summary>
    /// View-ViewModel locator framework.
    /// </summary>
    public class LocatorBase
    {
        /// <summary>
        /// Sets up the dispatcher context from the application's root visual.
        /// </summary>
        static LocatorBase()
        {
            // This runs once per AppDomain; if RootVisual is not yet set at that point, the
            // dispatcher is never assigned from here.
            if (Utilities.Dispatcher == null && Application.Current.RootVisual != null)
                Utilities.Dispatcher = DispatcherEx.AsContext(Application.Current.RootVisual.Dispatcher);
        }

        #region Properties

        /// <summary>
        /// Returns an instance of the active repository.
        /// </summary>
        public Interfaces.IBaseRepository Repository { get; protected set; }

        #endregion

        /// <summary>
        /// Gets the current view model, by specific type.
        /// </summary>
        public T CurrentViewModel<T>() where T : ViewModelBase
        {
            // Requires T to have a public constructor taking the repository; otherwise Activator
            // throws.
            return Activator.CreateInstance(typeof(T), Repository) as ViewModelBase as T;
        }
    }
}
