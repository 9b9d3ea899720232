// Stand-in for the Windows Phone 7 host (Silverlight): data binding. One way from the DataContext,
// refreshed when the DataContext changes and when the source raises PropertyChanged or its dependency
// property changes; TwoWay UpdateSource writes the target's value back.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// This stub has only Path and Mode, and the source is always the target's DataContext, unlike
    /// Silverlight's Binding, which also has Source, ElementName, Converter and more.
    /// </summary>
    public class Binding
    {
        public Binding() { Path = new PropertyPath(string.Empty); Mode = BindingMode.OneWay; }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
    }

    public class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly DependencyProperty property;
        private readonly Binding binding;
        private object source;

        internal BindingExpression(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        private string PathText { get { return binding.Path == null ? string.Empty : binding.Path.Path ?? string.Empty; } }

        internal void Refresh()
        {
            var newSource = target.DataContext;
            if (!ReferenceEquals(newSource, source))
            {
                Detach();
                source = newSource;
                var notifying = source as INotifyPropertyChanged;
                // The source is watched whatever the Mode, so OneTime updates just like OneWay
                // here, unlike Silverlight, where a OneTime binding never updates.
                if (notifying != null) notifying.PropertyChanged += SourcePropertyChanged;
                var dependencyObject = source as DependencyObject;
                if (dependencyObject != null) dependencyObject.ValueChanged += SourceValueChanged;
            }
            if (source == null) return;
            object value = source;
            foreach (var step in PathText.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null) return;
                var info = value.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Instance);
                if (info == null) return;
                value = info.GetValue(value, null);
            }
            target.SetValue(property, value);
        }

        internal void Detach()
        {
            var notifying = source as INotifyPropertyChanged;
            if (notifying != null) notifying.PropertyChanged -= SourcePropertyChanged;
            var dependencyObject = source as DependencyObject;
            if (dependencyObject != null) dependencyObject.ValueChanged -= SourceValueChanged;
            source = null;
        }

        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || PathText.Split('.')[0] == e.PropertyName) Apply();
        }

        private void SourceValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (PathText.Split('.')[0] == e.Property.Name) Apply();
        }

        /// <summary>Changes from other threads reach the target on the UI thread.</summary>
        private void Apply()
        {
            if (target.Dispatcher.CheckAccess()) Refresh();
            else target.Dispatcher.BeginInvoke(Refresh);
        }

        /// <summary>Writes the target's value back to the source property (TwoWay).</summary>
        public void UpdateSource()
        {
            if (binding.Mode != BindingMode.TwoWay || source == null) return;
            var steps = PathText.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            object owner = source;
            for (int i = 0; i < steps.Length - 1 && owner != null; i++)
                owner = owner.GetType().GetProperty(steps[i]).GetValue(owner, null);
            if (owner == null || steps.Length == 0) return;
            var info = owner.GetType().GetProperty(steps[steps.Length - 1]);
            var value = target.GetValue(property);
            info.SetValue(owner, value, null);
        }
    }
}
