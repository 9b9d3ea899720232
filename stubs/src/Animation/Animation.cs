// Stand-in for the Windows Phone 7 host (Silverlight): storyboards without a clock. Begin applies each
// animation's final value to its target and raises Completed through the dispatcher (a Forever one
// never completes); Stop ends it.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace System.Windows
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan) : this() { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; private set; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        public static RepeatBehavior Forever { get { return new RepeatBehavior { IsForever = true }; } }
        public bool IsForever { get; private set; }
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) { return new KeyTime { TimeSpan = timeSpan }; }
    }

    public abstract class Timeline : DependencyObject
    {
        public bool AutoReverse { get; set; }
        public Duration Duration { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            var handler = Completed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>The value the animation ends on (its start value when it reverses).</summary>
        internal virtual object FinalValue { get { return null; } }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }

        internal override object FinalValue
        {
            get { return AutoReverse ? From : To; }
        }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(DoubleKeyFrame), null);

        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public KeyTime KeyTime { get; set; }
    }

    public sealed class SplineDoubleKeyFrame : DoubleKeyFrame
    {
    }

    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        private readonly Collection<DoubleKeyFrame> keyFrames = new Collection<DoubleKeyFrame>();

        public Collection<DoubleKeyFrame> KeyFrames { get { return keyFrames; } }

        internal override object FinalValue
        {
            get
            {
                DoubleKeyFrame last = null;
                foreach (var frame in keyFrames)
                {
                    if (last == null || frame.KeyTime.TimeSpan >= last.KeyTime.TimeSpan) last = frame;
                }
                return last == null ? (object)null : last.Value;
            }
        }
    }

    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        private readonly Collection<Timeline> children = new Collection<Timeline>();
        private int run;

        public Collection<Timeline> Children { get { return children; } }

        /// <summary>The element whose namescope resolves TargetName (the XAML root that holds it).</summary>
        internal FrameworkElement NameScopeOwner { get; set; }

        public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        /// <summary>
        /// Silverlight animates each child over its Duration, but this stub sets each child's final
        /// value at once and raises Completed on a later dispatcher turn.
        /// </summary>
        public void Begin()
        {
            int thisRun = ++run;
            foreach (var child in children)
            {
                var value = child.FinalValue;
                var name = GetTargetName(child);
                var path = GetTargetProperty(child);
                if (value == null || name == null || path == null || NameScopeOwner == null) continue;
                var target = NameScopeOwner.FindName(name);
                if (target != null) PropertyPath.Apply(target, path.Path, value);
            }
            if (!RepeatBehavior.IsForever)
            {
                Dispatcher.BeginInvoke(() => { if (run == thisRun) RaiseCompleted(); });
            }
        }

        public void Stop()
        {
            // Silverlight's Stop returns the animated properties to their earlier values, but this
            // stub leaves the applied values in place and only cancels a pending Completed by
            // advancing run.
            run++;
        }
    }
}

namespace System.Windows
{
    /// <summary>A property path: "Opacity" or "(UIElement.RenderTransform).(TranslateTransform.Y)".</summary>
    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }

        internal static void Apply(object target, string path, object value)
        {
            var steps = new List<string>();
            foreach (Match match in Regex.Matches(path, @"\(([\w.]+)\)|([\w]+)"))
            {
                var step = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
                steps.Add(step.Substring(step.LastIndexOf('.') + 1));
            }
            for (int i = 0; i < steps.Count && target != null; i++)
            {
                var property = target.GetType().GetProperty(steps[i], BindingFlags.Public | BindingFlags.Instance);
                if (property == null) return;
                if (i < steps.Count - 1) target = property.GetValue(target, null);
                else property.SetValue(target, Convert.ChangeType(value, property.PropertyType), null);
            }
        }
    }

    /// <summary>Records the state a control was sent to; nothing is animated.</summary>
    public class VisualStateManager : DependencyObject
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Control, string> states =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Control, string>();

        /// <summary>
        /// Silverlight returns false for a state the control does not define and runs that state's
        /// storyboards, but this stub records any name and always returns true.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            states.AddOrUpdate(control, stateName);
            return true;
        }

        /// <summary>Host side: the state the control was last sent to.</summary>
        public static string GetCurrentState(Control control)
        {
            string state;
            return states.TryGetValue(control, out state) ? state : null;
        }
    }
}
