// Stand-in for the Windows Phone 7 host (Silverlight): mouse and touch input. The host raises them
// (UIElement.RaiseMouseEnter and the like, Touch.ReportFrame) as the phone reports a tap.
namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public enum TouchAction { Down = 1, Move = 2, Up = 3 }

    public sealed class TouchPoint
    {
        internal TouchPoint(TouchAction action)
        {
            Action = action;
        }
        public TouchAction Action { get; private set; }
    }

    public sealed class TouchFrameEventArgs : EventArgs
    {
        private readonly TouchPoint primary;

        internal TouchFrameEventArgs(TouchPoint primary)
        {
            this.primary = primary;
        }

        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo)
        {
            return primary;
        }
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;

        /// <summary>Host side: reports a touch frame whose primary point has the given action.</summary>
        public static void ReportFrame(TouchAction action)
        {
            var handler = FrameReported;
            if (handler != null) handler(null, new TouchFrameEventArgs(new TouchPoint(action)));
        }
    }
}

namespace System.Windows.Documents
{
    public abstract class Inline : DependencyObject
    {
    }

    public sealed class InlineCollection : System.Collections.ObjectModel.Collection<Inline>
    {
    }
}
