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
        /// Sets up the dispatcher context from the UI dispatcher.
        /// </summary>
        static LocatorBase()
        {
            // This runs once per AppDomain, usually while App.xaml's resources are made and before
            // RootVisual is set, so the UI dispatcher is taken from the deployment, which has it.
            if (Utilities.Dispatcher == null)
                Utilities.Dispatcher = DispatcherEx.AsContext(Deployment.Current.Dispatcher);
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
            return Activator.CreateInstance(typeof(T), Repository) as T;
        }
    }
}
