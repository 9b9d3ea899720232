// Stand-in for the Windows Phone 7 host: the phone's frame and pages. Navigate(Uri) finds the page type
// from the path, fills the query string and calls the pages' navigation overrides, then the new page
// loads; GoBack returns to the same page instance with its State; the host presses the back key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        private readonly Dictionary<string, object> state = new Dictionary<string, object>();

        public IApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        /// <summary>
        /// Always reachable here, whereas the phone throws InvalidOperationException if State is
        /// used outside the span between OnNavigatedTo and OnNavigatedFrom.
        /// </summary>
        public IDictionary<string, object> State { get { return state; } }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnFragmentNavigation(FragmentNavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
        internal void FragmentNavigation(FragmentNavigationEventArgs e) { OnFragmentNavigation(e); }
        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<KeyValuePair<Uri, PhoneApplicationPage>> backStack = new Stack<KeyValuePair<Uri, PhoneApplicationPage>>();
        private readonly NavigationService service;

        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
        }

        public bool CanGoBack { get { return backStack.Count > 0; } }
        public Uri CurrentSource { get; private set; }

        /// <summary>Navigates through the dispatcher, as the phone does; the host pumps it.</summary>
        public bool Navigate(Uri source)
        {
            if (source == null) throw new ArgumentNullException("source");
            Dispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back.");
            Dispatcher.BeginInvoke(GoBackNow);
        }

        /// <summary>Host side: the hardware back key; goes back unless the page cancels it.</summary>
        public void PressBackKey()
        {
            var page = Content as PhoneApplicationPage;
            var args = new CancelEventArgs();
            if (page != null) page.BackKeyPress(args);
            if (args.Cancel) return;
            if (CanGoBack) GoBackNow();
        }

        private void NavigateNow(Uri source)
        {
            var original = source.OriginalString;
            string fragment = null;
            int hash = original.IndexOf('#');
            if (hash >= 0)
            {
                fragment = original.Substring(hash + 1);
                original = original.Substring(0, hash);
            }
            string query = string.Empty;
            int question = original.IndexOf('?');
            if (question >= 0)
            {
                query = original.Substring(question + 1);
                original = original.Substring(0, question);
            }

            var old = Content as PhoneApplicationPage;
            if (old != null)
            {
                var navigating = new NavigatingCancelEventArgs();
                old.NavigatingFrom(navigating);
                if (navigating.Cancel) return;
            }

            var page = (PhoneApplicationPage)Activator.CreateInstance(FindPageType(original));
            page.NavigationContext = new NavigationContext(ParseQuery(query));
            if (old != null)
            {
                backStack.Push(new KeyValuePair<Uri, PhoneApplicationPage>(CurrentSource, old));
                old.NavigatedFrom(new NavigationEventArgs());
            }
            Show(page, source);
            if (fragment != null) page.FragmentNavigation(new FragmentNavigationEventArgs(fragment));
        }

        private void GoBackNow()
        {
            if (!CanGoBack) return;
            var old = Content as PhoneApplicationPage;
            var previous = backStack.Peek();
            if (old != null)
            {
                var navigating = new NavigatingCancelEventArgs();
                old.NavigatingFrom(navigating);
                if (navigating.Cancel) return;
            }
            backStack.Pop();
            if (old != null) old.NavigatedFrom(new NavigationEventArgs());
            Show(previous.Value, previous.Key);
        }

        private void Show(PhoneApplicationPage page, Uri source)
        {
            page.NavigationService = service;
            CurrentSource = source;
            Content = page;
            page.NavigatedTo(new NavigationEventArgs());
        }

        private static IDictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                var name = HttpUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                result[name] = equals < 0 ? string.Empty : HttpUtility.UrlDecode(pair.Substring(equals + 1));
            }
            return result;
        }

        /// <summary>"/Views/Main.xaml" or "/Asm;component/Views/Main.xaml": the page type whose full
        /// name ends with the path (Views.Main), in that assembly or any loaded one.</summary>
        private static Type FindPageType(string path)
        {
            string assemblyName = null;
            int component = path.IndexOf(";component", StringComparison.Ordinal);
            if (component >= 0)
            {
                assemblyName = path.Substring(1, component - 1);
                path = path.Substring(component + ";component".Length);
            }
            if (path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)) path = path.Substring(0, path.Length - 5);
            var suffix = "." + path.Trim('/').Replace('/', '.');
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => assemblyName == null || a.GetName().Name == assemblyName)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => typeof(PhoneApplicationPage).IsAssignableFrom(t) && !t.IsAbstract
                    && ("." + t.FullName).EndsWith(suffix, StringComparison.Ordinal));
            if (type == null) throw new InvalidOperationException("No page found for " + path);
            return type;
        }
    }

    public class Panorama : ItemsControl
    {
        public object DefaultItem { get; set; }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : ItemsControl
    {
        public object SelectedItem { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}
