using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace CyveNor.BaseClasses
{
    /// <summary>
    /// Base class responsible for implementing <see cref="INotifyPropertyChanged"/> for collection 
    /// and non-collection properties.
    /// </summary>
    /// <remarks>
    /// Typically this class would be the second level in a class hierarchy -- just below an 
    /// application's entity classes.  Usually these entity classes will derive directly from 
    /// <see cref="NotifyBase"/>.
    /// </remarks>
    [DataContract]
    public class NotifyBase : INotifyPropertyChanged
    {
        /// <summary>
        /// This backing field is updated only through the lock-free add and remove accessors below.
        /// </summary>
        private PropertyChangedEventHandler _PropertyChanged;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        /// <remarks>
        /// Subscribers to this event will include databinding engines (for Silverlight and 
        /// WPF XAML).
        /// </remarks>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // This is a compare-and-swap retry loop: if another thread changes the delegate
            // between the read and the swap, the combine is recomputed, so no subscriber is lost
            // without taking a lock.
            add
            {
                PropertyChangedEventHandler original, computed;
                do
                {
                    original = _PropertyChanged;
                    computed = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                } while (original != System.Threading.Interlocked.CompareExchange(ref _PropertyChanged, computed, original));
            }
            // Removal uses the same retry pattern, so it is safe to run at the same time as an
            // add.
            remove
            {
                PropertyChangedEventHandler original, computed;
                do
                {
                    original = _PropertyChanged;
                    computed = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                } while (original != System.Threading.Interlocked.CompareExchange(ref _PropertyChanged, computed, original));
            }
        }

        /// <summary>
        /// This method simplifies the notifiation of property changes.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <remarks>
        /// This method can be used as a line of code following any property modification 
        /// in a subclass, and will then populate the PropertyChanged event on this objet.
        /// 
        /// This code better supports refactoring capabilities as compared to the standard
        /// "PropertyChanged(this, changedEventArgs)" call, and eliminates the need to 
        /// hard-code character strings.
        /// </remarks>
        /// <example>
        /// <![CDATA[
        /// set {
        ///     if (_FirstName != value) {
        ///         _FirstName = value;
        ///         RaisePropertyChanged(() => FirstName);
        ///     }
        /// }
        /// ]]>
        /// </example>
        public void RaisePropertyChanged<TValue>(Expression<Func<TValue>> propertySelector)
        {
            // Only a member access like () => FirstName yields a name; any other lambda body
            // raises nothing, without an error.
            MemberExpression memberExpression = propertySelector.Body as MemberExpression;
            if (memberExpression != null) RaisePropertyChanged(memberExpression.Member.Name);
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event directly.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            try
            {
                // The field is read twice here, so a handler removed between the null check and
                // the call can still cause a NullReferenceException, which the empty catch
                // swallows.
                if (_PropertyChanged != null)
                    _PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (System.Exception)
            {
            }
        }
    }
}
