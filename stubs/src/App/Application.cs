// Stand-in for the Windows Phone 7 host (Silverlight): the application, its theme resources (dark
// theme), its root visual, its lifetime objects (started and stopped by host-side calls) and its
// resource and XAML loading.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();

        public void Add(object key, object value) { items.Add(key, value); }
        public bool Contains(object key) { return items.ContainsKey(key); }

        public object this[object key]
        {
            get { object value; return items.TryGetValue(key, out value) ? value : null; }
            set { items[key] = value; }
        }
    }

    public class ApplicationServiceContext
    {
        internal ApplicationServiceContext() { }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public interface IApplicationLifetimeAware
    {
        void Starting();
        void Started();
        void Exiting();
        void Exited();
    }

    public class DataTemplate : DependencyObject
    {
    }

    public class Application
    {
        private UIElement rootVisual;

        public Application()
        {
            if (Environment.GetEnvironmentVariable("ALSOFT_DRIVERS") == null)
            {
                Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
                // OpenAL reads the native environment, which .NET's copy does not reach on Unix.
                if (!OperatingSystem.IsWindows()) setenv("ALSOFT_DRIVERS", "null", 0);
            }
            Dispatcher.AdoptCurrentThread();
            Resources = new ResourceDictionary();
            Resources.Add("PhoneBackgroundBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x00, 0x00)));
            Resources.Add("PhoneForegroundBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF)));
            Resources.Add("PhoneDarkThemeVisibility", Visibility.Visible);
            Resources.Add("PhoneLightThemeVisibility", Visibility.Collapsed);
            Resources.Add("PhoneAccentColor", Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2));
            ApplicationLifetimeObjects = new List<object>();
            Current = this;
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; private set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        /// <summary>Set once; the element is then shown, so it and its children are loaded.</summary>
        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                if (rootVisual != null) throw new InvalidOperationException("RootVisual is already set.");
                rootVisual = value;
                var element = value as FrameworkElement;
                if (element != null) element.Load();
            }
        }

        public event EventHandler Exit;

        /// <summary>Host side: starts the lifetime objects as the phone does when the app launches.</summary>
        public void Start()
        {
            var context = new ApplicationServiceContext();
            foreach (var service in ApplicationLifetimeObjects.OfType<IApplicationService>()) service.StartService(context);
            foreach (var aware in ApplicationLifetimeObjects.OfType<IApplicationLifetimeAware>()) aware.Starting();
            foreach (var aware in ApplicationLifetimeObjects.OfType<IApplicationLifetimeAware>()) aware.Started();
        }

        /// <summary>Host side: stops the lifetime objects, raises Exit and saves the application settings,
        /// as the phone does when the app closes.</summary>
        public void Stop()
        {
            foreach (var aware in ApplicationLifetimeObjects.OfType<IApplicationLifetimeAware>()) aware.Exiting();
            foreach (var service in ApplicationLifetimeObjects.OfType<IApplicationService>()) service.StopService();
            foreach (var aware in ApplicationLifetimeObjects.OfType<IApplicationLifetimeAware>()) aware.Exited();
            var handler = Exit;
            if (handler != null) handler(this, EventArgs.Empty);
            System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>A file beside the app, for a relative URI; null when there is none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            if (uriResource == null) throw new ArgumentNullException("uriResource");
            if (uriResource.IsAbsoluteUri) throw new ArgumentException("The URI must be relative.");
            var path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path)) : null;
        }

        /// <summary>Loads the component's XAML, embedded in its assembly, into it.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.Load(component, resourceLocator);
        }
    }

    public class Deployment : DependencyObject
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current { get { return current; } }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }
        public Stream Stream { get; private set; }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>The code never runs inside a designer here.</summary>
        public static bool IsInDesignTool { get { return false; } }
    }
}
