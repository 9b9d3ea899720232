// Stand-in for the Windows Phone 7 host (Silverlight): dependency objects and properties with
// stored values, defaults, changed callbacks and inherited values.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        private static readonly Dictionary<Tuple<Type, string>, DependencyProperty> registered = new Dictionary<Tuple<Type, string>, DependencyProperty>();

        private DependencyProperty(string name, Type propertyType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            Metadata = metadata ?? new PropertyMetadata(null);
        }

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool Inherits { get; set; }

        internal object DefaultValue
        {
            get
            {
                if (Metadata.DefaultValue == null && PropertyType.IsValueType)
                    return Activator.CreateInstance(PropertyType);
                return Metadata.DefaultValue;
            }
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var property = new DependencyProperty(name, propertyType, typeMetadata);
            lock (registered) registered[Tuple.Create(ownerType, name)] = property;
            return property;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            var property = new DependencyProperty(name, propertyType, defaultMetadata);
            lock (registered) registered[Tuple.Create(ownerType, name)] = property;
            return property;
        }

        /// <summary>Finds a registered property by owner type (or its bases) and name.</summary>
        internal static DependencyProperty Find(Type ownerType, string name)
        {
            for (var type = ownerType; type != null; type = type.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                DependencyProperty property;
                lock (registered)
                {
                    if (registered.TryGetValue(Tuple.Create(type, name), out property)) return property;
                }
            }
            return null;
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UIDispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (values.TryGetValue(dp, out value)) return value;
            if (dp.Inherits)
            {
                var parent = InheritanceParent;
                if (parent != null) return parent.GetValue(dp);
            }
            return dp.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return values.ContainsKey(dp);
        }

        /// <summary>
        /// Stores any value from any thread, unlike Silverlight, which throws
        /// UnauthorizedAccessException off the UI thread and ArgumentException when the value does
        /// not fit the property's type.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var oldValue = GetValue(dp);
            values[dp] = value;
            if (!Equals(oldValue, value)) RaiseChanged(dp, oldValue, value);
        }

        internal void RaiseChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            var args = new DependencyPropertyChangedEventArgs(dp, oldValue, newValue);
            if (dp.Metadata.PropertyChangedCallback != null) dp.Metadata.PropertyChangedCallback(this, args);
            OnPropertyChanged(args);
            var handler = ValueChanged;
            if (handler != null) handler(this, args);
        }

        /// <summary>The object whose values inherited properties fall back to.</summary>
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>Raised after any property changes; bindings listen to their source through it.</summary>
        internal event EventHandler<DependencyPropertyChangedEventArgs> ValueChanged;
    }
}
