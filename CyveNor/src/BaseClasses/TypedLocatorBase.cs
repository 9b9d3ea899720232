using System.ComponentModel;
using CyveNor.Interfaces;

namespace CyveNor.BaseClasses
{
    /// <summary>
    /// For apps that need to TESTING (mocked up) and PRODUCTION repositories.
    /// </summary>
    public class TypedLocatorBase<TDesignTimeRepository, TRunTimeRepository> : ApplicationServiceLocatorBase
        where TDesignTimeRepository : IBaseRepository, new()
        where TRunTimeRepository : IBaseRepository, new()
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TypedLocatorBase{TDesignTimeRepository, TRunTimeRepository}"/> class.
        /// </summary>
        protected TypedLocatorBase()
        {
            // Design tools such as the XAML designer get the mocked repository; a running app gets
            // the live one.
            if (DesignerProperties.IsInDesignTool)
                Repository = new TDesignTimeRepository();
            else
                Repository = new TRunTimeRepository();
        }

        #endregion
    }
}
