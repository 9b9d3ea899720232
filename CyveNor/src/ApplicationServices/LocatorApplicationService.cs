using System.Windows;
using CyveNor.BaseClasses;

namespace CyveNor.ApplicationServices
{
    /// <summary>
    /// A service used to retrieve references to the <see cref="ApplicationServiceLocatorBase" />
    /// </summary>
    public class LocatorApplicationService : IApplicationLifetimeAware, IApplicationService
    {
        /// <summary>
        /// Stores a reference to the view model locator.
        /// </summary>
        private ApplicationServiceLocatorBase viewModelLocator;

        /// <summary>
        /// Called just after the application stops running.
        /// </summary>
        public void Exited()
        {
            // Every lifetime call forwards only if a locator is found; when none is found, the
            // call does nothing.
            if (ViewModelLocator != null)
                ViewModelLocator.Exited();
        }

        /// <summary>
        /// Called just before the application stops running.
        /// </summary>
        public void Exiting()
        {
            if (ViewModelLocator != null)
                ViewModelLocator.Exiting();
        }

        /// <summary>
        /// Called when the application has started running.
        /// </summary>
        public void Started()
        {
            if (ViewModelLocator != null)
                ViewModelLocator.Started();
        }

        /// <summary>
        /// Called when the application is starting running.
        /// </summary>
        public void Starting()
        {
            if (ViewModelLocator != null)
                ViewModelLocator.Starting();
        }

        /// <summary>
        /// Start the service.
        /// </summary>
        /// <param name="context">Application service context. See <see cref="ApplicationServiceContext">ApplicationServiceContext</see></param>
        public void StartService(ApplicationServiceContext context)
        {
            if (ViewModelLocator != null)
                ViewModelLocator.StartService(context);
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void StopService()
        {
            if (ViewModelLocator != null)
                ViewModelLocator.StopService();
        }

        /// <summary>
        /// Looks up the resource keyed "Locator" on first use. A null result is not cached, so the
        /// lookup is repeated on every call until the resource appears.
        /// </summary>
        private ApplicationServiceLocatorBase ViewModelLocator
        {
            get
            {
                if (viewModelLocator == null)
                    viewModelLocator = Application.Current.Resources["Locator"] as ApplicationServiceLocatorBase;

                return viewModelLocator;
            }
        }
    }
}
