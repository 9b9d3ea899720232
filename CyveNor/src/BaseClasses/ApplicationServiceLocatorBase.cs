using System.Windows;

namespace CyveNor.BaseClasses
{
    /// <summary>
    /// For ApplicationServices, as defined in Silverlight 4. This is used to locate view models
    /// and resources for application service calls. ie: RemoteToLocalFileManagerService.
    /// </summary>
    public class ApplicationServiceLocatorBase : LocatorBase, IApplicationService, IApplicationLifetimeAware
    {
        /// <summary>
        /// Called just after the application stops running.
        /// </summary>
        public virtual void Exited()
        {
        }

        /// <summary>
        /// Called just before the application stops running.
        /// </summary>
        public virtual void Exiting()
        {
        }

        /// <summary>
        /// Called when the application has started running.
        /// </summary>
        public virtual void Started()
        {
        }

        /// <summary>
        /// Called when the application is starting running.
        /// </summary>
        public virtual void Starting()
        {
        }

        /// <summary>
        /// Start the service.
        /// </summary>
        /// <param name="context">Application service context. See <see cref="ApplicationServiceContext">ApplicationServiceContext</see></param>
        public virtual void StartService(ApplicationServiceContext context)
        {
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public virtual void StopService()
        {
        }
    }
}
