/*
 * Gathers extension and static helpers used across the app: StringBuilder and collection helpers,
 * reflection-based property copying, enum parsing, stream copying, page navigation, visual-state
 * restore, phone task launchers and cached lookups of manifest, device, user and licence data.
 * Most UI work is routed through the static Dispatcher context, which must be assigned before any
 * helper that posts to it runs. Manifest values are parsed once from WMAppManifest.xml by
 * LoadApplicationData and served by the Application* properties. The device id, anonymous user id
 * and trial flag are likewise cached in static fields after their first successful read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Phone.Marketplace;
using CyveNor.Interfaces;
using CyveNor.BaseClasses;

namespace CyveNor
{
    /// <summary>
    /// Popular extensions and static functions. Extension
    /// functions are grouped by the class or interface that
    /// the extension function adds to.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Scratch buffer for StreamCopy; each read fills at most its 1000 bytes.
        /// </summary>
        public static byte[] buffer = new byte[1000];
        /// <summary>
        /// Seeded from the current tick count truncated to int.
        /// </summary>
        public static Random Random = new Random((int)DateTime.Now.Ticks);
        /// <summary>
        /// Filled by AppRedirectionUrl with the application's product GUID.
        /// </summary>
        private const string AppRedirectUrlTemplate = "http://www.appredirect.com/L/{0}";
        /// <summary>
        /// Key that RestoreControlStates maps to the page itself rather than to a named child
        /// control.
        /// </summary>
        public const string PageStateKey = "Page";

        /// <summary>
        /// GetWindowsLiveAnonymousID keeps ANIDLength characters starting at ANIDOffset, so the raw
        /// value must be at least 34 characters long to be used.
        /// </summary>
        private static readonly int ANIDLength = 32;   //User ANID is 32 characters
        private static readonly int ANIDOffset = 2; //Skip first 2 charavters
        
        private static string applicationAuthor;
        private static string applicationDescription;
        private static Guid applicationId;
        /// <summary>
        /// Set only after a manifest parse succeeds, so a failed parse is retried on the next
        /// property read.
        /// </summary>
        private static bool applicationInfoLoaded;
        private static string applicationPublisher;
        private static string applicationTitle;
        private static string applicationVersion;
        private static byte[] deviceId;
        /// <summary>
        /// Null until IsInTrialMode first queries the licence; afterwards it holds the cached
        /// answer.
        /// </summary>
        private static bool? inTrialMode;
        /// <summary>
        /// The string form of Guid.Empty serves as the "not yet read" marker for
        /// GetWindowsLiveAnonymousID.
        /// </summary>
        private static string userId = Guid.Empty.ToString();

        /// <summary>
        /// Context that every BeginInvoke-style helper posts to; it must be assigned before any of
        /// them is called.
        /// </summary>
        internal static IContext Dispatcher { get; set; }

        public static StringBuilder AppendCommaIfNeeded(this StringBuilder sb)
        {
            // Adds a separator only after existing content, so calling it before each item gives
            // "a,b,c" with no leading comma.
            if (sb.Length > 0)
            {
                sb.Append(",");
            }

            return sb;
        }

        public static StringBuilder AppendIfNotNullOrEmpty(this StringBuilder sb, string toAppend)
        {
            if (!String.IsNullOrEmpty(toAppend))
            {
                sb.Append(toAppend);
            }

            return sb;
        }

        public static StringBuilder AppendOnCondition(this StringBuilder sb, Func<bool> condition, string toAppend)
        {
            if (condition())
            {
                sb.Append(toAppend);
            }

            return sb;
        }      

        public static T ApplicationService<T>(this Application application)
        {
            // Returns the first lifetime object of type T in registration order, or default(T)
            // when none is registered.
            return (from member in application.ApplicationLifetimeObjects.OfType<T>()
                    select member).FirstOrDefault();
        }

        public static string AppRedirectionUrl()
        {
            return String.Format(AppRedirectUrlTemplate, ApplicationId.ToString());
        }

        public static string ApplicationAuthor
        {
            get
            {
                // Each Application* getter triggers the lazy manifest load. A null result means
                // the load failed, while a missing manifest attribute gives an empty string from
                // SafeAttributeValue.
                if (!LoadApplicationData())
                {
                    return null;
                }

                return applicationAuthor;
            }
        }

        public static string ApplicationDescription
        {
            get
            {
                if (!LoadApplicationData())
                {
                    return null;
                }

                return applicationDescription;
            }
        }

        public static Guid ApplicationId
        {
            get
            {
                // If the manifest loads but has no ProductID, applicationId keeps its default of
                // Guid.Empty.
                if (!LoadApplicationData())
                {
                    return Guid.Empty;
                }

                return applicationId;
            }
        }

        public static string ApplicationPublisher
        {
            get
            {
                if (!LoadApplicationData())
                {
                    return null;
                }

                return applicationPublisher;
            }
        }

        public static string ApplicationTitle
        {
            get
            {
                if (!LoadApplicationData())
                {
                    return null;
                }

                return applicationTitle;
            }
        }

        public static string ApplicationVersion
        {
            get
            {
                if (!LoadApplicationData())
                {
                    return null;
                }

                return applicationVersion;
            }
        }        

        public static PhoneApplicationPage CurrentPage
        {
            get
            {
                // Precondition: RootVisual must already be the PhoneApplicationFrame; otherwise
                // frame is null and reading Content throws.
                var frame = Application.Current.RootVisual as PhoneApplicationFrame;
                return frame.Content as PhoneApplicationPage;
            }
        }

        public static PhoneApplicationFrame RootFrame
        {
            get
            {
                // Null while RootVisual is unset or is not a PhoneApplicationFrame.
                return Application.Current.RootVisual as PhoneApplicationFrame;
            }
        }

        public static void Back(this ViewModelBase view)
        {
            // The frame is touched inside the dispatched action because it belongs to the UI
            // thread. CanGoBack guards GoBack, which throws on an empty back stack.
            view.BeginInvoke(() =>
            {
                var frame = Application.Current.RootVisual as PhoneApplicationFrame;
                if (frame.CanGoBack)
                {
                    frame.GoBack();
                }
            });
        }

        public static DispatcherOperation BeginInvoke(this ViewModelBase view, Action a)
        {
            // The view argument only enables extension syntax; the work goes to the shared static
            // Dispatcher context.
            return Dispatcher.BeginInvoke(a);
        }

        public static DispatcherOperation BeginInvoke(this ViewModelBase view, Delegate d, params object[] args)
        {
            return Dispatcher.BeginInvoke(d, args);
        }  
       
        public static void CommitViewModelProperties(this ViewModelBase view, object source)
        {
            // Arguments are reversed relative to InitViewModelProperties, so this copies the view
            // model's matching properties into source, writing edits back.
            source.CopyMatchingProperties(view);
        }

        public static void ConditionalAddControlState(this IDictionary<string, string> dictionary, string controlName, string trueState, string falseState, Func<bool> predicate)
        {
            var state = "";

            // Appends one state per call to the control's entry, joined with "|" for
            // RestoreControlStates to split. Example: two calls for "List" with trueState "Shown",
            // falseState "Hidden" and predicates true then false leave "Shown|Hidden".
            if (!dictionary.TryGetValue(controlName, out state))
            {
                state = "";
            }
            else
            {
                state += "|";
            }

            if (predicate())
            {
                dictionary[controlName] = state + trueState;
            }
            else
            {
                dictionary[controlName] = state + falseState;
            }
        }       

        public static void CopyMatchingProperties(this object destination, object source)
        {
            var sourceProperties = source.GetType().GetProperties();
            var destinationProperties = destination.GetType().GetProperties();

            foreach (var sourceProperty in sourceProperties)
            {
                // Matches by name only; only the source property's readability and writability are
                // checked. SetValue therefore throws if the destination property is read-only or
                // of an incompatible type.
                if (sourceProperty.CanRead && sourceProperty.CanWrite)
                {
                    // Linear scan of the destination's properties for each source property.
                    var destinationProperty = (from p in destinationProperties
                                               where p.Name == sourceProperty.Name
                                               select p).FirstOrDefault();
                    if (destinationProperty != null)
                    {
                        destinationProperty.SetValue(destination, sourceProperty.GetValue(source, null), null);

                    }
                }
            }
        }

        public static void CopyToStream(this Stream sourceStream, Stream destinationStream)
        {
            // Uses a local buffer rather than the shared one. Copies from the source's current
            // position to its end; neither stream is rewound or flushed.
            byte[] buffer = new byte[1000];
            int len;
            // Read returns 0 only at end of stream, so a short read simply loops again.
            while ((len = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                destinationStream.Write(buffer, 0, len);
            }
        }

        public static T CurrentViewModel<T>(this PhoneApplicationPage page) where T: ViewModelBase
        {
            // Null when DataContext is not a T.
            return page.DataContext as T;
        }

        public static DispatcherOperation DataLoadingBeginInvoke(this IDataLoadingViewModel view, Action a)
        {
            return Dispatcher.BeginInvoke(a);
        }
        
        public static void DelayInvoke(this ViewModelBase view, int delayInMilliseconds, Action action)
        {
            // Sleeps on a thread-pool thread, not the UI thread, then posts the action through the
            // shared Dispatcher. The delay is a minimum, because the action runs whenever the UI
            // thread reaches it.
            ThreadPool.QueueUserWorkItem(async =>
            {
                Thread.Sleep(delayInMilliseconds);
                view.BeginInvoke(action);
            });
        }

        public static void DisplayInMediaPlayer(string url)
        {
            // Exceptions from a malformed URL or from Show are swallowed, so a failed launch is
            // silent.
            try
            {
                var mediaPlayer = new MediaPlayerLauncher();
                mediaPlayer.Media = new Uri(url);
                mediaPlayer.Show();
            }
            catch
            { }
        }

        public static void DisplayInWebBrowser(string url)
        {
            // As with the media player, any launch failure is swallowed.
            try
            {
                var webBrowserTask = new WebBrowserTask();
                webBrowserTask.URL = url;
                webBrowserTask.Show();
            }
            catch
            { }
        }

        public static TCollection Fill<TCollection, T>(this TCollection collection, IEnumerable<T> items) where TCollection : ICollection<T>
        {
            // Items are added in enumeration order, and the same collection is returned so calls
            // can be chained.
            foreach (var item in items)
            {
                collection.Add(item);
            }

            return collection;
        }

        public static void DoForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static void DoThreadSafeAction(this PhoneApplicationPage page, Action action)
        {
            // Off the UI thread the action is queued and may run after this method returns; on it,
            // the action runs before returning.
            if (!page.Dispatcher.CheckAccess())
            {
                page.Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        public static T EnumParse<T>(this string enumValue, bool ignoreCase = true) where T : struct
        {
            T eValue;
            try
            {
                // Any parse failure, including a name not in T or a T that is not an enum, yields
                // default(T) (the zero value) instead of throwing. Enum.Parse also accepts numeric
                // text, so "5" parses to value 5 even when no member has it.
                if (String.IsNullOrEmpty(enumValue))
                {
                    return default(T);
                }
                else
                {
                    eValue = (T)Enum.Parse(typeof(T), enumValue, ignoreCase);
                }
            }
            catch
            {
                eValue = default(T);
            }

            return eValue;
        }

        /// <summary>
        /// Reads the public static fields, that is the members, of the type, and returns an empty
        /// array if the type is not an enum.
        /// </summary>
        public static KeyValuePair<string, T>[] EnumValues<T>(this Type enumerationType)
        {
            var valuesArray = new List<KeyValuePair<string, T>>();

            // get the type of type (should be an enumeration)
            if (enumerationType.BaseType == typeof(Enum))
            {
                // get each of the fields of the enumeration (which includes values)
                foreach (FieldInfo enumerationValue in enumerationType.GetFields(BindingFlags.Static | BindingFlags.Public))
                {
                    // get the value of the value constant
                    var value = enumerationValue.GetValue(null);
                    // The (int) unbox requires an int-backed enum and throws InvalidCastException
                    // otherwise; negative members are left out.
                    if ((int)value >= 0)
                    {
                        valuesArray.Add(new KeyValuePair<string, T>(value.ToString(), (T)value));
                    }
                }
            }

            // Keys are member names, and the result is sorted by name rather than by value.
            // Example: None = -1, B = 2, A = 1 gives [A:1, B:2].
            return valuesArray.OrderBy(kvp => kvp.Key).ToArray();
        }

        public static void ExecuteIfNotNull(this object instance, Action method)
        {
            // The instance is only tested for null; it is not passed to method.
            if (instance != null)
            {
                method();
            }
        }

        public static MethodInfo methodof<T>(Expression<Func<T>> expression)
        {
            // The lambda body must be a method call. Its MethodInfo is returned without invoking
            // it, and any other body shape makes the cast throw InvalidCastException.
            var body = (MethodCallExpression)expression.Body;

            return body.Method;
        }

        public static MethodInfo methodof(Expression<Action> expression)
        {
            var body = (MethodCallExpression)expression.Body;

            return body.Method;
        }

        public static FieldInfo fieldof<T>(Expression<Func<T>> expression)
        {
            // The body must be a field access; a property access makes the FieldInfo cast throw.
            var body = (MemberExpression)expression.Body;

            return (FieldInfo)body.Member;
        }

        public static byte[] GetDeviceUniqueID()
        {
            // The id is cached once read. When the property is unavailable or the read throws,
            // deviceId stays null and the next call tries again.
            if (deviceId == null || deviceId.Length == 0)
            {
                try
                {
                    object id;

                    if (DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out id))
                    {
                        deviceId = (byte[])id;
                    }
                }
                catch
                {
                    deviceId = null;
                }
            }

            return deviceId;
        }

        public static bool IsDarkTheme
        {
            get
            {
                // True when the light-theme visibility resource is Collapsed, that is when the
                // phone's dark theme is active.
                return (Visibility)Application.Current.Resources["PhoneLightThemeVisibility"] == Visibility.Collapsed;
            }
        }

        public static string GetManufacturer()
        {
            object manufacturer;
            string manuf = string.Empty;
            if (DeviceExtendedProperties.TryGetValue("DeviceManufacturer", out manufacturer))
            {
                manuf = manufacturer.ToString();
            }

            // Empty when the device does not report a manufacturer.
            return manuf;
        }

        public static string GetPhoneResourceColor(string sourceResource)
        {
            System.Windows.Media.Color ac = (System.Windows.Media.Color)Application.Current.Resources[sourceResource];
            // Color.ToString gives "#AARRGGBB"; Substring(3, 6) drops the "#" and the alpha byte,
            // so "#FF1BA1E2" becomes "#1BA1E2".
            return "#" + ac.ToString().Substring(3, 6);
        }

        public static string GetWindowsLiveAnonymousID()
        {
            // Reads and caches once a long enough ANID is found. Until then the marker value is
            // returned and later calls try again. A 34-or-more-character value keeps Substring(2,
            // 32).
            if (userId.Equals(Guid.Empty.ToString()))
            {
                try
                {
                    object anidValue;

                    if (UserExtendedProperties.TryGetValue("ANID", out anidValue))
                    {
                        if (anidValue != null)
                        {
                            if (anidValue.ToString().Length >= ANIDLength + ANIDOffset)
                            {
                                userId = anidValue.ToString().Substring(ANIDOffset, ANIDLength);
                            }
                        }
                    }
                }
                catch
                {
                    userId = Guid.Empty.ToString();
                }
            }

            return userId;
        }

        public static void HandleBackKey(this PhoneApplicationPage page, System.ComponentModel.CancelEventArgs e)
        {
            // Lets the page's view model act on or cancel the back key through e; pages whose
            // DataContext is not an IPageViewModel are left alone.
            var viewmodel = page.ViewModel<IPageViewModel>();

            if (viewmodel != null)
            {
                viewmodel.BackKeyHandler(e);
            }
        }

        public static void InitViewModelProperties(this ViewModelBase view, object source)
        {
            view.CopyMatchingProperties(source);
        }       

        public static Visibility Inverse(this Visibility visible)
        {
            // Anything other than Visible, such as Collapsed, becomes Visible.
            return visible == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        public static bool IsInTrialMode(INotifyPropertyChanged page = null)
        {
            // IsTrial is queried only on the first call, and later calls return the cached answer.
            // The null test counts a missing answer as trial.
            if (!inTrialMode.HasValue)
            {
                var license = new LicenseInformation();
                inTrialMode = license.IsTrial();
            }

            return inTrialMode == null || (bool)inTrialMode;           
        }

        public static void LaunchEmailCompose(string toAddress, string subject = "", string body = "")
        {
            var emailComposeTask = new EmailComposeTask();
            emailComposeTask.To = toAddress;
            emailComposeTask.Subject = subject;
            emailComposeTask.Body = body;
            // Unlike the media and browser launchers, exceptions from Show are not caught here.
            emailComposeTask.Show();
        }

        public static void LaunchMarketplaceDetails()
        {
            var marketplaceDetailTask = new MarketplaceDetailTask();
            // Uses the manifest ProductID, so when the manifest cannot be read the empty GUID is
            // sent.
            marketplaceDetailTask.ContentIdentifier = ApplicationId.ToString();
            marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
            marketplaceDetailTask.Show();
        }

        public static void LaunchMarketplaceReview()
        {
            var reviewTask = new MarketplaceReviewTask();
            reviewTask.Show();
        }

        private static bool LoadApplicationData()
        {
            // In the designer, fixed sample values are filled on every call so design views show
            // text without a manifest.
            if (DesignerProperties.IsInDesignTool)
            {
                // A new GUID on every call, so ApplicationId differs between reads in the
                // designer.
                applicationId = Guid.NewGuid();
                applicationTitle = "Sample News";
                applicationVersion = "1.5.0.0";
                applicationAuthor = "Jane Doe";
                applicationDescription = "Sample magazine news";
                applicationPublisher = "CyveNor Corporation";
                return true;
            }
            // Only the first App element is read. A manifest with no App element still counts as
            // loaded, with every field left at its default.
            if (!applicationInfoLoaded)
            {
                try
                {
                    using (var manifest = TitleContainer.OpenStream("WMAppManifest.xml"))
                    {
                        var root = XElement.Load(manifest);
                        var app = (from d in root.Descendants("App")
                                   select d).FirstOrDefault();
                        if (app != null)
                        {
                            string productID = app.SafeAttributeValue("ProductID");

                            if (!String.IsNullOrEmpty(productID))
                            {
                                // new Guid throws on a malformed ProductID; the catch then makes
                                // the whole load fail, to be retried later.
                                applicationId = new Guid(productID);
                            }

                            applicationTitle = app.SafeAttributeValue("Title");
                            applicationVersion = app.SafeAttributeValue("Version");
                            applicationAuthor = app.SafeAttributeValue("Author");
                            applicationDescription = app.SafeAttributeValue("Description");
                            applicationPublisher = app.SafeAttributeValue("Publisher");
                        }
                    }
                }
                catch
                {
                    return false;
                }

                applicationInfoLoaded = true;
            }

            return true;
        }

        public static void Navigate<T>(this ViewModelBase view, object fragmentParameter = null) where T: PhoneApplicationPage
        {
            // Takes the first namespace segment as the assembly name and strips it from the path.
            // Example: page type Shop.Views.MainPage gives "/Views/MainPage" with assembly "Shop",
            // which the next overload turns into "/Shop;component/Views/MainPage.xaml".
            var destination = typeof(T).FullName.Replace(".", "/");
            var assemblyName = typeof(T).Namespace;
            // Requires a namespace with at least two segments; without a dot IndexOf returns -1
            // and Substring throws.
            var assembly = assemblyName.Substring(0, assemblyName.IndexOf("."));

            destination = destination.Replace(assembly, "");
            view.Navigate(destination, assembly, fragmentParameter);
        }

        public static void Navigate(this ViewModelBase view, Uri destination)
        {
            Action action;

            var pageViewModel = view as IPageViewModel;
            // IPageViewModel views raise RaiseNavigate and return, so their page does the
            // navigation. Other views queue Frame.Navigate on the UI thread through the shared
            // Dispatcher.
            if (pageViewModel != null) 
            {
                pageViewModel.RaiseNavigate(destination);
                return;
            }
            else
            {
                action = (() => 
                {
                    var frame = Application.Current.RootVisual as PhoneApplicationFrame;
                    frame.Navigate(destination);
                });                
            }

            view.BeginInvoke(action);
        }

        public static void Navigate(this ViewModelBase view, string destination, object fragmentParameter = null)
        {
            // No assembly is given, so the URI is relative to the app's own package.
            view.Navigate(destination, null, fragmentParameter);
        }

        public static void Navigate(this ViewModelBase view, string destination, string assembly, object fragmentParameter = null)
        {
            // Appends ".xaml" unless the path already contains it anywhere, case-insensitively.
            // Example: "Main" with fragmentParameter 5 ends as "/Main.xaml#5".
            if (!destination.ToLower().Contains(".xaml"))
            {
                destination += ".xaml";
            }

            if (!destination.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                destination = "/" + destination;
            }

            // The fragment is added after the extension check, so it always follows ".xaml".
            var fragment = (fragmentParameter != null ? "#" + fragmentParameter.ToString() : "");
            destination += fragment;

            if (String.IsNullOrEmpty(assembly))
            {
                view.Navigate(new Uri(destination, UriKind.Relative));
            }
            else
            {
                // Component URI form for a page in another assembly, such as
                // "/Lib;component/Main.xaml".
                view.Navigate(new Uri("/" + assembly + ";component" + destination, UriKind.Relative));
            }
        }

        public static DateTime? ParseToDateTime(this string dateString)
        {
            DateTime validDateTime;
            // Tries the culture's general formats first and then exact yyyy-MM-dd. Null results
            // when neither matches, including for a null input.
            if (DateTime.TryParse(dateString, out validDateTime))
            {
                return validDateTime;
            }
            if (DateTime.TryParseExact(dateString, "yyyy-MM-dd", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out validDateTime))
            {
                return validDateTime;
            }

            return null;
        }

        public static DispatcherOperation RepositoryBeginInvoke<T>(this IRepositoryViewModel<T> view, Action a) where T: class, IBaseRepository, new()
        {
            // Same routing as BeginInvoke, offered on repository view models.
            return Dispatcher.BeginInvoke(a);
        }

        public static void RestoreControlStates(this PhoneApplicationPage page, IDictionary<string, object> stateDictionary)
        {
            // The view model fills a map in the format built by ConditionalAddControlState. Each
            // key picks the page (PageStateKey) or a named control, which then moves through its
            // "|"-separated states without transitions. Example: "List" mapped to "Shown|Editing"
            // applies Shown and then Editing.
            var persistableViewModel = (page.DataContext as IPersistableViewModel);

            if (persistableViewModel != null)
            {
                var states = new Dictionary<string, string>();

                persistableViewModel.CurrentStates(states);
                
                foreach (var state in states)
                {
                    var groups = state.Value.Split('|');

                    Control control = null;

                    if (state.Key == PageStateKey)
                    {
                        control = page;
                    }
                    else
                    {
                        control = page.FindName(state.Key) as Control;
                    }

                    // Keys that name no Control are skipped, as are empty segments below.
                    if (control != null)
                    {
                        foreach (var group in groups)
                        {
                            if (!String.IsNullOrEmpty(group))
                            {
                                VisualStateManager.GoToState(control, group, false);
                            }
                        }
                    }
                }
            }
        }

        public static void RestoreState(this IPersistableViewModel persistableViewModel, IDictionary<string, object> dictionary)
        {
            // A null view model is a no-op, so callers can pass the result of a failed cast.
            if (persistableViewModel != null)
            {
                persistableViewModel.Restore(dictionary);
            }
        }

        public static string SafeAttributeValue(this XElement element, string name)
        {
            // Returns an empty string rather than null for a missing attribute. The element itself
            // must not be null.
            if (element.Attribute(name) == null)
            {
                return String.Empty;
            }

            return element.Attribute(name).Value;
        }
        public static string SafeAttributeValue(this XElement element, XName name)
        {
            if (element.Attribute(name) == null)
            {
                return String.Empty;
            }

            return element.Attribute(name).Value;
        }

        public static TReturn SafeDictionaryValue<TKey, TValue, TReturn>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value = default(TValue);
            
            // Returns default(TReturn) both for a missing key and for a stored value that is not a
            // TReturn, including a stored null, so callers cannot tell the cases apart. TReturn
            // cannot be inferred and must be given explicitly.
            if (dictionary.TryGetValue(key, out value))
            {
                if (value is TReturn)
                {
                    // Casting through object lets a generic TValue convert to an unrelated generic
                    // TReturn.
                    return (TReturn)(object)value;
                }
                else
                {
                    return default(TReturn);
                }
            }
            else
            {
                return default(TReturn);
            }
        }

        public static string SafeElementValue(this XElement element, string name)
        {
            // Unlike SafeAttributeValue, this tolerates a null element as well as a missing child.
            // Value is the child's concatenated descendant text.
            if (element != null)
            {
                if (element.Element(name) != null)
                {
                    return element.Element(name).Value;
                }
            }

            return String.Empty;
        }

        public static string SafeElementValue(this XElement element, XName name)
        {
            if (element != null)
            {
                if (element.Element(name) != null)
                {
                    return element.Element(name).Value;
                }
            }

            return String.Empty;
        }

        public static void SafeRaise(this EventHandler handler, object sender, EventArgs args)
        {
            // The handler arrives as a parameter copy of the event's delegate, so an unsubscribe
            // on another thread between the check and the call cannot make it null.
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        public static void SafeRaise<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        public static void SafeRaise<T1, T2>(this EventHandler<DualParameterEventArgs<T1, T2>> handler, object sender, T1 parameter1, T2 parameter2)
        {
            // Wraps both values in DualParameterEventArgs and defers to the generic overload; the
            // three-value overload below does the same.
            SafeRaise(handler, sender, new DualParameterEventArgs<T1, T2>(parameter1, parameter2));
        }

        public static void SafeRaise<T1, T2, T3>(this EventHandler<TripleParameterEventArgs<T1, T2, T3>> handler, object sender, T1 parameter1, T2 parameter2, T3 parameter3)
        {
            SafeRaise(handler, sender, new TripleParameterEventArgs<T1, T2, T3>(parameter1, parameter2, parameter3));
        }

        public static void SaveState(this IPersistableViewModel persistableViewModel, IDictionary<string, object> dictionary)
        {
            if (persistableViewModel != null)
            {
                persistableViewModel.Save(dictionary);
            }
        }      

        /// <summary>
        /// Seeks the source to the offset and copies len bytes through the shared buffer, writing
        /// what each read gives, until len bytes are copied or the source ends.
        /// </summary>
        public static void StreamCopy(this Stream destinationStream, Stream source, int offset, long len)
        {
            // The source must be seekable; offset counts from the start, not from the current
            // position.
            source.Seek(offset, SeekOrigin.Begin);
            int sofar = 0;
            while (sofar < len)
            {
                // Min caps each read at both the buffer size and the remaining count, so the int
                // cast cannot overflow. Example: len 2500 reads 1000, 1000, then 500.
                int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, len - sofar));
                if (read == 0)
                    break;
                sofar += read;
                destinationStream.Write(buffer, 0, read);
            }

        }
        public static string StringArrayToDelimiteredString(this string[] array, string delimiter = ",")
        {
            if (array == null || array.Length == 0)
            {
                return "";
            }
            // Capacity of five characters per item is only a starting size hint.
            var sb = new StringBuilder(array.Length*5);

            foreach (var item in array)
            {
                // The delimiter depends on builder length, not item index, so leading empty items
                // vanish without delimiters: {"", "a"} gives "a", while {"a", "", "b"} gives
                // "a,,b".
                if (sb.Length > 0)
                {
                    sb.Append(delimiter);
                }
                sb.Append(item);
            }

            return sb.ToString();
        }

        public static string StripMarkup(this string htmlText)
        {
            // Non-greedy match removes each "<...>" span, and (.|\n) lets a tag span lines. Text
            // between tags, including entity references, is kept as is: "<p>Hi <b>you</b></p>"
            // gives "Hi you".
            string htmlPattern = "<(.|\n)+?>";
            var r = new Regex(htmlPattern, RegexOptions.IgnoreCase);
            return r.Replace(htmlText, "");
        }

        public static Visibility ToVisibility(this bool isVisible)
        {
            if (!isVisible)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public static Visibility ToNotVisibility(this bool isVisible)
        {
            // Inverse of ToVisibility: false gives Visible.
            if (!isVisible)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public static void UpdateBinding(this TextBox textbox)
        {
            // Pushes the current text into the bound source at once. GetBindingExpression returns
            // null when Text has no binding, so that case throws.
            textbox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        public static TViewModel ViewModel<TViewModel>(this PhoneApplicationPage page) where TViewModel : class
        {
            return page.DataContext as TViewModel;
        }

        public static Uri WithParameters(this Uri uri, IDictionary<string, string> queryParameters)
        {
            var sb = new StringBuilder();

            // Pairs are joined with "&" in dictionary enumeration order; keys and values are
            // inserted as given, with no encoding. Example: {a:1, b:2} appends "?a=1&b=2".
            foreach (var param in queryParameters)
            {
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }
                sb.Append(param.Key + "=" + param.Value);
            }

            if (sb.Length == 0)
            {
                // An empty dictionary returns the same Uri instance.
                return uri;
            }

            // The Uri(string) constructor requires an absolute address, so a relative input uri
            // makes this throw UriFormatException.
            return new Uri(uri.OriginalString + "?" + sb.ToString());
        }
    }
}
