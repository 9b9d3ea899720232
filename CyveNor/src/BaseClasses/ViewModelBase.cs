/*
 * Base view model that adds a design-mode flag to NotifyBase. The flag is read from
 * DesignerProperties once and cached in a static field, so every view model shares the same
 * answer.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Linq.Expressions;
using Microsoft.Phone.Controls;
using CyveNor.Interfaces;

namespace CyveNor.BaseClasses
{
    public abstract class ViewModelBase : NotifyBase
    {
        /// <summary>
        /// Null until the first read of IsInDesignModeStatic; after that it holds the cached
        /// designer answer for all instances.
        /// </summary>
        private static bool? isInDesignMode;

        protected ViewModelBase()
          : base()
        {
        }

        public bool IsInDesignMode
        {
            get { return IsInDesignModeStatic; }
        }

        public static bool IsInDesignModeStatic
        {
            get
            {
                if (!isInDesignMode.HasValue)
                {
                    isInDesignMode = DesignerProperties.IsInDesignTool;
                }

                return isInDesignMode ?? false;
            }
        }       
        
    }
}
