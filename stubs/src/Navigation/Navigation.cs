// Stand-in for the Windows Phone 7 host (Silverlight): navigation arguments, context and service.
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Carries no Uri or Content here, unlike Silverlight's NavigationEventArgs, which reports
    /// both.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs() { }
    }

    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        internal NavigatingCancelEventArgs() { }
    }

    public class FragmentNavigationEventArgs : EventArgs
    {
        internal FragmentNavigationEventArgs(string fragment) { Fragment = fragment; }
        public string Fragment { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString) { QueryString = queryString; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool Navigate(Uri source) { return frame.Navigate(source); }
    }
}
