// Stand-in for the Windows Phone 7 host (Silverlight): the element tree. No layout engine or renderer:
// sizes are what is set (TextBlock measures its text); DataContext is inherited from the parent;
// Loaded is raised once an element joins the shown tree (Application.RootVisual); SizeChanged when
// its size changes; FindName searches the XAML namescope.
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty RenderTransformProperty =
            DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;

        /// <summary>The offset of this element in the given ancestor, from Canvas positions and
        /// the widths of the horizontal StackPanel siblings before it.</summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            double x = 0, y = 0;
            var element = this as FrameworkElement;
            while (element != null && element != visual)
            {
                // Canvas.Left and Canvas.Top are added for every element on the path, whatever its
                // parent is, while in Silverlight they move only a Canvas's own children; margins,
                // alignment and RenderTransform are not counted here.
                x += Controls.Canvas.GetLeft(element);
                y += Controls.Canvas.GetTop(element);
                var panel = element.Parent as Controls.StackPanel;
                if (panel != null)
                {
                    foreach (var sibling in panel.Children)
                    {
                        if (sibling == element) break;
                        var before = sibling as FrameworkElement;
                        if (before == null) continue;
                        if (panel.Orientation == Controls.Orientation.Horizontal) x += before.ActualWidth;
                        else y += before.ActualHeight;
                    }
                }
                element = element.Parent as FrameworkElement;
            }
            return new TranslateTransform { X = x, Y = y };
        }

        // Host side: raise the input events as the phone reports a touch.
        public void RaiseMouseEnter() { var h = MouseEnter; if (h != null) h(this, new MouseEventArgs()); }
        public void RaiseMouseLeave() { var h = MouseLeave; if (h != null) h(this, new MouseEventArgs()); }
        public void RaiseMouseLeftButtonUp() { var h = MouseLeftButtonUp; if (h != null) h(this, new MouseButtonEventArgs()); }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxWidthProperty =
            DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MinHeightProperty =
            DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));

        static FrameworkElement()
        {
            DataContextProperty.Inherits = true;
        }

        private readonly Dictionary<DependencyProperty, BindingExpression> bindings = new Dictionary<DependencyProperty, BindingExpression>();
        private ResourceDictionary resources;
        private Size lastSize;
        internal Dictionary<string, object> NameScope;

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public double MaxWidth
        {
            get { return (double)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        public double MinHeight
        {
            get { return (double)GetValue(MinHeightProperty); }
            set { SetValue(MinHeightProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        /// <summary>The set size (no layout pass), or what the element measures.</summary>
        public virtual double ActualWidth
        {
            // Ignores Visibility, MaxWidth and Margin, as ActualHeight does: a Collapsed element
            // still reports its set Width, and a Width above MaxWidth is returned as set, where
            // Silverlight's layout would give 0 or clamp it.
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public virtual double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public string Name { get; set; }
        public DependencyObject Parent { get; internal set; }
        internal bool IsLoaded { get; private set; }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
        }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        internal override DependencyObject InheritanceParent
        {
            get { return Parent; }
        }

        /// <summary>The elements this one holds (panel children, content, child).</summary>
        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { yield break; }
        }

        public object FindName(string name)
        {
            for (DependencyObject scope = this; scope != null; scope = (scope as FrameworkElement)?.Parent)
            {
                var element = scope as FrameworkElement;
                if (element == null) break;
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found)) return found;
            }
            return FindInTree(name);
        }

        /// <summary>Names set in code (an element's Name; a resource's key, which x:Name also sets)
        /// join the namescope of the tree they are in: this element and the elements it holds.</summary>
        private object FindInTree(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (Name == name) return this;
            if (resources != null && resources.Contains(name)) return resources[name];
            foreach (var child in LogicalChildren)
            {
                var found = child.FindInTree(name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Finds a resource here, in the ancestors, then in the application.</summary>
        internal object FindResource(object key)
        {
            for (var element = this; element != null; element = element.Parent as FrameworkElement)
            {
                if (element.resources != null && element.resources.Contains(key)) return element.resources[key];
            }
            var application = Application.Current;
            return application != null && application.Resources.Contains(key) ? application.Resources[key] : null;
        }

        /// <summary>
        /// Returns nothing, unlike Silverlight's SetBinding, which returns the new
        /// BindingExpression; GetBindingExpression gives it here.
        /// </summary>
        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            BindingExpression old;
            if (bindings.TryGetValue(dp, out old)) old.Detach();
            var expression = new BindingExpression(this, dp, binding);
            bindings[dp] = expression;
            expression.Refresh();
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpression expression;
            return bindings.TryGetValue(dp, out expression) ? expression : null;
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DataContextProperty) OnDataContextChanged();
            else if (e.Property == WidthProperty || e.Property == HeightProperty) CheckSize();
        }

        private void OnDataContextChanged()
        {
            foreach (var binding in new List<BindingExpression>(bindings.Values)) binding.Refresh();
            foreach (var child in LogicalChildren)
            {
                if (!child.HasLocalValue(DataContextProperty)) child.OnDataContextChanged();
            }
        }

        /// <summary>Raises SizeChanged where the actual size moved since the last check.</summary>
        internal void CheckSize()
        {
            var size = new Size(ActualWidth, ActualHeight);
            if (size.Width == lastSize.Width && size.Height == lastSize.Height) return;
            lastSize = size;
            var handler = SizeChanged;
            if (handler != null && IsLoaded) handler(this, new SizeChangedEventArgs());
        }

        /// <summary>Hooks a child into the tree: parent, inherited DataContext, Loaded.</summary>
        internal void AddLogicalChild(FrameworkElement child)
        {
            if (child == null) return;
            if (child.Parent != null && child.Parent != this)
                throw new InvalidOperationException("Element is already the child of another element.");
            child.Parent = this;
            if (!child.HasLocalValue(DataContextProperty) && DataContext != null) child.OnDataContextChanged();
            if (IsLoaded) child.Load();
        }

        /// <summary>The changed callback of a property holding a single child (content, child).</summary>
        internal static void ReplaceLogicalChild(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)d;
            element.RemoveLogicalChild(e.OldValue as FrameworkElement);
            element.AddLogicalChild(e.NewValue as FrameworkElement);
        }

        internal void RemoveLogicalChild(FrameworkElement child)
        {
            if (child != null && child.Parent == this)
            {
                child.Parent = null;
                child.Unload();
            }
        }

        /// <summary>Leaves the shown tree, so joining it again raises Loaded again.</summary>
        internal void Unload()
        {
            // Only clears IsLoaded down the subtree; no Unloaded event is raised, unlike
            // Silverlight, which raises Unloaded when an element leaves the shown tree.
            if (!IsLoaded) return;
            IsLoaded = false;
            foreach (var child in LogicalChildren) child.Unload();
        }

        /// <summary>Joins the shown tree: Loaded is raised through the dispatcher, as after a layout pass.</summary>
        internal void Load()
        {
            if (IsLoaded) return;
            IsLoaded = true;
            foreach (var child in new List<FrameworkElement>(LogicalChildren)) child.Load();
            Dispatcher.BeginInvoke(() =>
            {
                var handler = Loaded;
                if (handler != null) handler(this, new RoutedEventArgs());
                lastSize = new Size();
                CheckSize();
            });
        }
    }
}
