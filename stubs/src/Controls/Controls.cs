// Stand-in for the Windows Phone 7 host (Silverlight): the controls and panels the libraries use.
// No renderer: they hold their properties and children; TextBlock measures its text.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>Children or items of an element: adding, replacing or removing an element hooks it
    /// into or out of the tree.</summary>
    public class PresentationFrameworkCollection<T> : ObservableCollection<T>
    {
        private readonly FrameworkElement owner;

        internal PresentationFrameworkCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            owner.AddLogicalChild(item as FrameworkElement);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            if (Equals(this[index], item)) return;
            owner.AddLogicalChild(item as FrameworkElement);
            owner.RemoveLogicalChild(this[index] as FrameworkElement);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            owner.RemoveLogicalChild(this[index] as FrameworkElement);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this) owner.RemoveLogicalChild(item as FrameworkElement);
            base.ClearItems();
        }
    }

    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        internal UIElementCollection(FrameworkElement owner) : base(owner) { }
    }

    public sealed class ItemCollection : PresentationFrameworkCollection<object>
    {
        internal ItemCollection(FrameworkElement owner) : base(owner) { }
    }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }

        public virtual void OnApplyTemplate()
        {
        }
    }

    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl),
                new PropertyMetadata((d, e) =>
                {
                    ReplaceLogicalChild(d, e);
                    ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue);
                }));
        /// <summary>
        /// ContentTemplate is only stored in this stub and nothing is ever built from it, unlike
        /// Silverlight, where it supplies the visuals shown for the content.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), null);

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { var child = Content as FrameworkElement; if (child != null) yield return child; }
        }
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl),
                new PropertyMetadata(ReplaceLogicalChild));

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { var child = Content as FrameworkElement; if (child != null) yield return child; }
        }
    }

    public class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);
        private UIElementCollection children;

        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public UIElementCollection Children { get { return children ?? (children = new UIElementCollection(this)); } }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                if (children == null) yield break;
                foreach (var child in children)
                {
                    var element = child as FrameworkElement;
                    if (element != null) yield return element;
                }
            }
        }
    }

    /// <summary>
    /// This stub has no RowDefinitions, ColumnDefinitions or Grid.Row and Grid.Column attached
    /// properties, unlike Silverlight's Grid, which has all of them.
    /// </summary>
    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical));

        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        /// <summary>Without a set size, the children's sizes stacked.</summary>
        public override double ActualWidth
        {
            get { return double.IsNaN(Width) ? Stack(true) : Width; }
        }

        public override double ActualHeight
        {
            get { return double.IsNaN(Height) ? Stack(false) : Height; }
        }

        /// <summary>
        /// This stub computes the size on each read from the children's own sizes, with no layout
        /// pass and no margins, unlike Silverlight, where ActualWidth and ActualHeight come from
        /// the last layout. For a horizontal panel whose visible children are 30 and 50 wide and 20
        /// and 40 tall, the width is 30 + 50 = 80 and the height is the larger one, 40.
        /// </summary>
        private double Stack(bool width)
        {
            double along = 0, across = 0;
            foreach (var child in LogicalChildren)
            {
                if (child.Visibility == Visibility.Collapsed) continue;
                double size = width ? child.ActualWidth : child.ActualHeight;
                if ((Orientation == Orientation.Horizontal) == width) along += size;
                else across = Math.Max(across, size);
            }
            return (Orientation == Orientation.Horizontal) == width ? along : across;
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }

    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(Border),
                new PropertyMetadata(ReplaceLogicalChild));

        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { var child = Child as FrameworkElement; if (child != null) yield return child; }
        }
    }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), null);

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }
    }

    public class Button : ContentControl
    {
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock),
                new PropertyMetadata(string.Empty, (d, e) => ((TextBlock)d).CheckSize()));
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock),
                new PropertyMetadata(20.0, (d, e) => ((TextBlock)d).CheckSize()));
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));

        /// <summary>The plain per-character advance, as a share of the font size (there is no renderer).</summary>
        public const double CharacterAdvance = 0.5;
        private InlineCollection inlines;

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        /// <summary>
        /// Inlines are kept apart from Text in this stub, so adding runs changes neither Text nor
        /// the measured width, unlike Silverlight, where setting Text replaces the inlines with one
        /// Run.
        /// </summary>
        public InlineCollection Inlines { get { return inlines ?? (inlines = new InlineCollection()); } }

        /// <summary>The text measured by a plain per-character advance, whatever the set width: the
        /// phone's TextBlock reports its text's width as soon as Text is set.</summary>
        public override double ActualWidth
        {
            get
            {
                var text = Text ?? string.Empty;
                // This stub ignores Width and Inlines, unlike Silverlight, which reports the
                // laid-out width of the rendered glyphs. For Text "Hello" at FontSize 20 the width
                // is 5 × 20 × 0.5 = 50.
                return text.Length * FontSize * CharacterAdvance;
            }
        }

        public override double ActualHeight
        {
            // Without a set Height, this stub always gives one line of 1.33 times the font size
            // and never wraps, unlike Silverlight's layout.
            get { return double.IsNaN(Height) ? FontSize * 1.33 : Height; }
        }
    }

    public class TextBox : Control
    {
        /// <summary>
        /// Only the dependency property is registered, with no Text property to read or set it,
        /// unlike Silverlight's TextBox.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty));
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }
    }

    public class MediaElement : FrameworkElement
    {
        /// <summary>
        /// In this stub AutoPlay is a plain property that defaults to false, unlike Silverlight's
        /// MediaElement, where it is a dependency property that defaults to true.
        /// </summary>
        public bool AutoPlay { get; set; }
    }

    public class ItemsControl : Control
    {
        private readonly ItemCollection items;

        public ItemsControl()
        {
            items = new ItemCollection(this);
        }

        public ItemCollection Items { get { return items; } }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                foreach (var item in items)
                {
                    var element = item as FrameworkElement;
                    if (element != null) yield return element;
                }
            }
        }
    }
}
