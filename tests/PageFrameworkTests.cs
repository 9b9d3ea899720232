// Page framework (jobs 9, 10, 13, 26): an app's locator, view model and pages, written in code as an
// app writes them, navigated on the stand-in's frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CyveNor.ApplicationServices;
using CyveNor.BaseClasses;
using CyveNor.Interfaces;
using CyveNor.SocialReader;
using CyveNor.SocialReader.Pages;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace CyveNor.Tests.FrameworkPages
{
    /// <summary>The app's "Locator" resource, made once the root visual is set.</summary>
    public class ReaderLocator : TypedLocatorBase<DesignTimeRepository, DesignTimeRepository>
    {
        /// <summary>
        /// Created only when TestHost.Frame is non-null as the type is initialized, so each load of
        /// this assembly holds at most one locator. A fresh copy loaded through NewApp gets its own
        /// instance.
        /// </summary>
        public static readonly ReaderLocator Instance = TestHost.Frame != null ? new ReaderLocator() : null;
        /// <summary>
        /// Holds the lifetime callbacks in the order they arrive. The last test clears it and then
        /// compares the whole sequence.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// Open calls this before each navigation. FrameworkPage's constructor casts the "Locator"
        /// resource to ReaderLocator and asks it for the view model, so the resource has to be in
        /// place first.
        /// </summary>
        public static void Use()
        {
            var locator = Instance;
            Application.Current.Resources["Locator"] = locator;
        }

        /// <summary>
        /// None of these overrides calls its base method. Each one only appends its own name, so
        /// Calls shows exactly which lifetime steps reached the locator and in what order.
        /// </summary>
        public override void StartService(ApplicationServiceContext context) { Calls.Add("StartService"); }
        public override void Starting() { Calls.Add("Starting"); }
        public override void Started() { Calls.Add("Started"); }
        public override void Exiting() { Calls.Add("Exiting"); }
        public override void StopService() { Calls.Add("StopService"); }
        public override void Exited() { Calls.Add("Exited"); }
    }

    /// <summary>
    /// Records what happens to it as plain strings that the tests count and order. It also exposes
    /// the protected page requests of its base through public wrappers, so a test can act as the
    /// view model's commands would.
    /// </summary>
    public class ReaderViewModel : SocialReaderViewModelBase<DesignTimeRepository>, IPersistableViewModel, IPanoramaOrPivotViewModel
    {
        /// <summary>
        /// Locked because LoadViewModelData writes here off the UI thread, as its "Data False ..."
        /// entry shows, while the tests read the log from their own thread.
        /// </summary>
        private readonly List<string> log = new List<string>();

        public ReaderViewModel(DesignTimeRepository repository) : base(repository) { }

        public event EventHandler<ParameterEventArgs<string>> HidePanoramaOrPivotItem;
        public event EventHandler<DualParameterEventArgs<string, int?>> ShowPanoramaOrPivotItem;

        /// <summary>
        /// Matches the Name that FrameworkPage gives its Panorama or Pivot, so hide and show
        /// requests for items are aimed at that control.
        /// </summary>
        public string ControlName { get { return "Pano"; } }
        public IDictionary<string, string> Query { get; private set; }
        public string Fragment { get; private set; }
        public string Text { get; set; }
        public string Restored { get; private set; }
        public bool BoxOn { get; set; }
        public bool CancelBack { get; set; }
        public bool CancelGoingBack { get; set; }
        public int BackKeys { get; private set; }

        /// <summary>
        /// Entries are compared whole, so Count("Complete False Collapsed") counts only completions
        /// in exactly that loading and indicator state.
        /// </summary>
        public void Note(string entry) { lock (log) log.Add(entry); }
        public int Count(string entry) { lock (log) return log.Count(e => e == entry); }
        public int IndexOf(string entry) { lock (log) return log.IndexOf(entry); }

        public override void LoadViewModelData(bool isFirstLoad)
        {
            base.LoadViewModelData(isFirstLoad);
            // The entry joins CheckAccess, IsLoading and LoadingIndicatorIsVisible. While loading
            // on a pool thread with the indicator shown, it reads "Data False True Visible", which
            // the first test expects exactly once.
            Note("Data " + Deployment.Current.Dispatcher.CheckAccess() + " " + IsLoading + " " + LoadingIndicatorIsVisible);
        }

        public override void ViewModelLoadComplete(bool isFirstLoad)
        {
            base.ViewModelLoadComplete(isFirstLoad);
            // After the base completes, the expected entry is "Complete False Collapsed". Open
            // waits for one such entry, and a return through GoBack waits for a second.
            Note("Complete " + IsLoading + " " + LoadingIndicatorIsVisible);
        }

        public override void PageNavigated(IDictionary<string, string> query)
        {
            // Keeps the parsed query. For "FrameworkPage.xaml?id=7" the first test reads
            // Query["id"] as "7".
            Query = query;
        }

        public override void PageFragmentNavigated(string fragment) { Fragment = fragment; }
        /// <summary>
        /// Counts every back key press, including presses this handler cancels through CancelBack.
        /// </summary>
        public override void BackKeyHandler(CancelEventArgs e) { BackKeys++; e.Cancel = CancelBack; }
        public override void GoingBack(CancelEventArgs e) { e.Cancel = CancelGoingBack; }
        /// <summary>
        /// Save writes Text, but Restore fills Restored rather than Text. That lets the GoBack test
        /// tell a restored value apart from the one it set.
        /// </summary>
        public void Save(IDictionary<string, object> dictionary) { dictionary["Text"] = Text; }
        public void Restore(IDictionary<string, object> dictionary) { Restored = dictionary.SafeDictionaryValue<string, object, string>("Text"); }

        public void CurrentStates(IDictionary<string, string> controlStates)
        {
            // Chooses the page-level state from BoxOn: "Wide" when true, "Narrow" otherwise. The
            // "Box" entry likewise resolves to "On" or "Off". The GoBack test sees "Off" first,
            // then "Wide" and "On" after BoxOn is set and the page returns.
            controlStates[Utilities.PageStateKey] = BoxOn ? "Wide" : "Narrow";
            controlStates.ConditionalAddControlState("Box", "On", "Off", () => BoxOn);
        }

        // The view model's own requests, as its commands make them.
        public void Begin(string name, Action completed) { BeginStoryboard(name, completed); }
        public void End(string name) { EndStoryboard(name); }
        public void State(string name) { ChangeState(name); }
        public void ControlState(string control, string name) { ChangeControlState(control, name); }
        /// <summary>
        /// Items are found by their text without regard to case: the test hides "SAVE" to remove
        /// the "Save" button and disables "about" to reach "About".
        /// </summary>
        public void Hide(string item) { HideApplicationBarItem(item); }
        public void Show(string item) { ShowApplicationBarItem(item); }
        public void Enable(string item, bool enabled) { ToggleApplicationBarIsEnabled(item, enabled); }
        public void Change(string item, string text, string icon) { ChangeApplicationBarItem(item, text, icon); }
        /// <summary>
        /// Raises the interface's events with the item name, plus an index for showing. The theory
        /// shows index 0 putting the item first again.
        /// </summary>
        public void HideItem(string name) { HidePanoramaOrPivotItem.SafeRaise(this, name); }
        public void ShowItem(string name, int? index) { ShowPanoramaOrPivotItem.SafeRaise(this, name, index); }
    }

    /// <summary>
    /// Builds in code the tree an app would declare: a Grid holding the Panorama or Pivot and the
    /// "Box" control, a "Fade" storyboard resource, and an application bar with two buttons and one
    /// menu item.
    /// </summary>
    public class FrameworkPage : BasePhonePage
    {
        /// <summary>
        /// Named "Box" so that ChangeControlState("Box", ...) and the "Box" entry from
        /// CurrentStates both reach this control.
        /// </summary>
        public readonly ContentControl Box = new ContentControl { Name = "Box" };
        public readonly ItemsControl Pano;

        public FrameworkPage() : this(false) { }

        protected FrameworkPage(bool pivot)
        {
            // The flag picks the container type. The items get the same names either way, so one
            // theory covers both.
            Pano = pivot ? (ItemsControl)new Pivot() : new Panorama();
            Pano.Name = "Pano";
            foreach (var name in new[] { "First", "Second", "Third" })
                Pano.Items.Add(pivot ? (object)new PivotItem { Name = name, Header = name } : new PanoramaItem { Name = name, Header = name });
            var root = new Grid();
            root.Children.Add(Pano);
            root.Children.Add(Box);
            Content = root;
            // The view model's Begin("Fade") and End("Fade") find this storyboard by its resource
            // key.
            Resources.Add("Fade", new Storyboard());
            ApplicationBar = new ApplicationBar();
            ApplicationBar.Buttons.Add(new ApplicationBarIconButton(new Uri("/Icons/save.png", UriKind.Relative)) { Text = "Save" });
            ApplicationBar.Buttons.Add(new ApplicationBarIconButton(new Uri("/Icons/delete.png", UriKind.Relative)) { Text = "Delete" });
            ApplicationBar.MenuItems.Add(new ApplicationBarMenuItem("About"));
            // Reads the locator that ReaderLocator.Use put in the application resources.
            // Constructing this page before that call would find no usable locator.
            DataContext = ((ReaderLocator)Application.Current.Resources["Locator"]).CurrentViewModel<ReaderViewModel>();
        }

        public ReaderViewModel ViewModel { get { return (ReaderViewModel)DataContext; } }
        /// <summary>
        /// Raised once per OnPageLoaded. The GoBack test waits for 2: one load on first display and
        /// one on return.
        /// </summary>
        public int Loads { get; private set; }

        protected override void OnPageLoaded()
        {
            Loads++;
            // Logged so the first test can check that "Loaded" comes before the load-complete
            // entry.
            ViewModel.Note("Loaded");
        }
    }

    /// <summary>
    /// The same page with a Pivot in place of a Panorama, reached through its own .xaml path in the
    /// theory.
    /// </summary>
    public class PivotFrameworkPage : FrameworkPage
    {
        public PivotFrameworkPage() : base(true) { }
    }

    /// <summary>A page with no view model, and an app's view model that is not a page's.</summary>
    public class BlankPage : BasePhonePage { }

    /// <summary>
    /// Adds nothing to ViewModelBase. It serves as PlainPage's view model and, in
    /// LocatorFirstThenNavigate, as a view model tied to no page that still asks for navigation.
    /// </summary>
    public class ItemViewModel : ViewModelBase { }

    /// <summary>A page whose view model loads no data, counting the changes it hears of.</summary>
    public class PlainPage : BasePhonePage
    {
        /// <summary>
        /// Its view model loads no data, so only the base class's joining of the view model can
        /// attach the change handler counted here.
        /// </summary>
        public PlainPage() { DataContext = new ItemViewModel(); }
        public int Changes { get; private set; }
        /// <summary>
        /// The revisit test raises one change and expects 1, showing the handler was attached once
        /// even though the page was shown twice.
        /// </summary>
        protected override void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) { Changes++; }
    }

    /// <summary>A page whose view model is typed on another repository.</summary>
    public class OtherRepositoryPage : BasePhonePage
    {
        /// <summary>
        /// Sits in the back stack during the GoHome scenario, and that scenario expects it to be
        /// passed through with PageCancelled set.
        /// </summary>
        public OtherRepositoryPage() { DataContext = new TypedViewModelBase<IBaseRepository>(new DesignTimeRepository()); }
    }

    /// <summary>
    /// Fresh copies of the libraries, the stand-in and these tests, as a new process has them: no
    /// Application, frame or back stack yet, and no static constructor run.
    /// </summary>
    internal class NewApp : AssemblyLoadContext
    {
        /// <summary>
        /// Assemblies whose names start with "CyveNor", plus the named host assembly, are read
        /// again from the base directory into this context. Returning null leaves every other
        /// assembly, such as the framework's, to the default context, so those types stay shared.
        /// </summary>
        protected override Assembly Load(AssemblyName name)
        {
            bool ours = name.Name.StartsWith("CyveNor") || name.Name == "PhoneHost.StandIn";
            return ours ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }

        public static void Run(string scenario)
        {
            // Loads this test assembly again in a new context and finds PageFrameworkTests by full
            // name. Its references then resolve through Load, so statics such as TestHost and
            // ReaderLocator.Instance start unset.
            var tests = new NewApp().LoadFromAssemblyPath(typeof(NewApp).Assembly.Location).GetType(typeof(PageFrameworkTests).FullName);
            try
            {
                // The scenario is looked up as a non-public static method with no parameters,
                // which GoHomeThenNavigate and LocatorFirstThenNavigate both are.
                tests.GetMethod(scenario, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the scenario's own exception with its original stack, so an assertion
                // failing inside the new context is reported as itself.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public class PageFrameworkTests
    {
        /// <summary>
        /// Null whenever the frame shows something other than a FrameworkPage, such as PlainPage or
        /// OtherRepositoryPage.
        /// </summary>
        private static FrameworkPage Current { get { return TestHost.Frame.Content as FrameworkPage; } }

        /// <summary>Navigates the frame to a new page and waits until its data has loaded.</summary>
        private static FrameworkPage Open(string path = "FrameworkPage.xaml")
        {
            ReaderLocator.Use();
            var before = TestHost.Frame.Content;
            TestHost.Frame.Navigate(new Uri("/FrameworkPages/" + path, UriKind.Relative));
            // Waits for a page that differs from the previous content and has logged exactly one
            // completion. Because of that, opening the same path twice still yields a new page.
            Assert.True(TestHost.PumpUntil(() => Current != before && Current != null && Current.ViewModel.Count("Complete False Collapsed") == 1));
            return Current;
        }

        private static string[] Texts(IList items)
        {
            // Buttons are cast to IApplicationBarMenuItem too, so this one helper reads the texts
            // of both buttons and menu items.
            return items.Cast<IApplicationBarMenuItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void NavigationJoinsTheViewModelAndLoadsItsDataOffTheUIThreadBeforeCompletingAfterLoaded()
        {
            var vm = Open("FrameworkPage.xaml?id=7").ViewModel;

            Assert.Equal("7", vm.Query["id"]);
            Assert.Equal(1, vm.Count("Data False True Visible"));
            // "Loaded" must appear and come earlier in the log than the completion entry.
            Assert.True(vm.IndexOf("Loaded") >= 0 && vm.IndexOf("Loaded") < vm.IndexOf("Complete False Collapsed"));
        }

        [Fact]
        public void ViewModelNavigationReachesTheFrameWithQueryAndFragment()
        {
            var first = Open();
            // The path has no leading slash and the fragment is passed separately, yet the new
            // page receives both the "id" query and the "part" fragment.
            first.ViewModel.Navigate("FrameworkPages/FrameworkPage.xaml?id=3", fragmentParameter: "part");
            Assert.True(TestHost.PumpUntil(() => Current != first && Current.ViewModel.Count("Complete False Collapsed") == 1));
            Assert.Equal("3", Current.ViewModel.Query["id"]);
            Assert.Equal("part", Current.ViewModel.Fragment);

            Uri requested = null;
            // This view model belongs to no page. The test only captures the Uri its NavigatePage
            // event carries.
            var vm = new ReaderViewModel(new DesignTimeRepository());
            vm.NavigatePage += (s, e) => requested = e.Parameter1;
            vm.Navigate<FrameworkPage>("part");
            // From the type CyveNor.Tests.FrameworkPages.FrameworkPage, the first namespace part
            // becomes the component assembly and the rest become folders. ".xaml" and "#part" are
            // appended.
            Assert.Equal("/CyveNor;component/Tests/FrameworkPages/FrameworkPage.xaml#part", requested.OriginalString);
        }

        [Fact]
        public void StoryboardsAndVisualStatesReachThePage()
        {
            var page = Open();
            var vm = page.ViewModel;
            int completed = 0, stopped = 0;

            vm.Begin("Fade", () => completed++);
            // Waits for the storyboard's completion callback to run once before the second run
            // starts.
            Assert.True(TestHost.PumpUntil(() => completed == 1));
            vm.Begin("Fade", () => stopped++);
            // Ending the second run before it completes means its callback never runs, so stopped
            // stays 0.
            vm.End("Fade");
            vm.State("Landscape");
            vm.ControlState("Box", "Pressed");
            TestHost.Pump();

            Assert.Equal(1, completed);
            Assert.Equal(0, stopped);
            // A page-level state change lands on the page itself, while the control state lands on
            // the Box child.
            Assert.Equal("Landscape", VisualStateManager.GetCurrentState(page));
            Assert.Equal("Pressed", VisualStateManager.GetCurrentState(page.Box));
        }

        [Fact]
        public void ReaderViewModelCarriesConfigurationTitleAndAppBarChangesByName()
        {
            var configuration = new ReaderConfiguration();
            // Set before Open, so the view model created for the page finds this instance under
            // "Configuration".
            Application.Current.Resources["Configuration"] = configuration;
            var page = Open();
            var vm = page.ViewModel;
            var bar = page.ApplicationBar;
            Assert.Same(configuration, vm.Configuration);
            Assert.Equal("Framework Reader", vm.ApplicationTitle);

            vm.Hide("SAVE");
            vm.Hide("About");
            Assert.Equal(new[] { "Delete" }, Texts(bar.Buttons));
            Assert.Empty(bar.MenuItems);
            // Shown items go to the end rather than back to their first place: "Save" now follows
            // "Delete".
            vm.Show("Save");
            vm.Show("About");
            Assert.Equal(new[] { "Delete", "Save" }, Texts(bar.Buttons));
            Assert.Equal(new[] { "About" }, Texts(bar.MenuItems));

            vm.Enable("about", false);
            vm.Change("Delete", "Remove", "/Icons/remove.png");
            Assert.False(((IApplicationBarMenuItem)bar.MenuItems[0]).IsEnabled);
            var button = (IApplicationBarIconButton)bar.Buttons[0];
            Assert.Equal("Remove", button.Text);
            Assert.Equal("/Icons/remove.png", button.IconUri.OriginalString);

            vm.ApplicationBarVisibility = Visibility.Visible;
            // Only the last setting counts; the bar ends up hidden.
            vm.ApplicationBarVisibility = Visibility.Collapsed;
            Assert.False(bar.IsVisible);
        }

        [Theory]
        [InlineData("FrameworkPage.xaml")]
        [InlineData("PivotFrameworkPage.xaml")]
        public void PanoramaAndPivotItemsHideAndShowAtAnIndex(string path)
        {
            var page = Open(path);
            // Taken before hiding, so the object shown again can be compared by identity.
            var second = page.FindName("Second");
            Func<string> names = () => string.Join(",", page.Pano.Items.Cast<FrameworkElement>().Select(i => i.Name));

            page.ViewModel.HideItem("Second");
            TestHost.Pump();
            Assert.Equal("First,Third", names());
            page.ViewModel.ShowItem("Second", 0);
            TestHost.Pump();
            Assert.Equal("Second,First,Third", names());
            var pivot = page.Pano as Pivot;
            // Showing an item also makes it the Pivot's selected item or the Panorama's default
            // item.
            Assert.Same(second, pivot != null ? pivot.SelectedItem : ((Panorama)page.Pano).DefaultItem);
        }

        [Fact]
        public void StateAndControlStatesComeBackWithThePageAfterGoBack()
        {
            var home = Open();
            var vm = home.ViewModel;
            Assert.Equal("Off", VisualStateManager.GetCurrentState(home.Box));
            vm.Text = "kept";
            // These values are read only on leaving the page: Text through Save and BoxOn through
            // CurrentStates.
            vm.BoxOn = true;

            // A second page is opened and its view model goes back. GoBack returns true when the
            // navigation goes ahead.
            Assert.True(Open().ViewModel.GoBack());
            // The returning page is the same instance, so the wait looks for a second completion
            // and a second load.
            Assert.True(TestHost.PumpUntil(() => vm.Count("Complete False Collapsed") == 2 && home.Loads == 2));

            Assert.Same(home, TestHost.Frame.Content);
            Assert.Equal("kept", vm.Restored);
            Assert.Equal("Wide", VisualStateManager.GetCurrentState(home));
            Assert.Equal("On", VisualStateManager.GetCurrentState(home.Box));
            int runs = 0;
            // The storyboard still runs after the page comes back.
            vm.Begin("Fade", () => runs++);
            TestHost.Pump();
            Assert.Equal(1, runs);
        }

        [Fact]
        public void APageWithoutDataLoadingJoinsItsViewModelOnceThoughVisitedAgain()
        {
            TestHost.Frame.Navigate(new Uri("/FrameworkPages/PlainPage.xaml", UriKind.Relative));
            Assert.True(TestHost.PumpUntil(() => TestHost.Frame.Content is PlainPage));
            var plain = (PlainPage)TestHost.Frame.Content;
            // Opening a FrameworkPage on top and going back brings the same PlainPage instance
            // back.
            Assert.True(Open().ViewModel.GoBack());
            Assert.True(TestHost.PumpUntil(() => TestHost.Frame.Content == plain));

            ((ItemViewModel)plain.DataContext).RaisePropertyChanged("Title");
            // One raised change must reach the page's handler exactly once after the second visit.
            Assert.Equal(1, plain.Changes);
        }

        [Fact]
        public void BackKeyReachesTheViewModelAndGoingBackCanCancel()
        {
            var home = Open();
            var page = Open();
            var vm = page.ViewModel;

            // The back key handler counts the press and cancels it.
            vm.CancelBack = true;
            TestHost.Frame.PressBackKey();
            Assert.Equal(1, vm.BackKeys);
            vm.CancelGoingBack = true;
            // With GoingBack cancelling, both GoBack and GoHome return false and the view model is
            // not left marked as heading home.
            Assert.False(vm.GoBack());
            Assert.False(vm.GoHome());
            Assert.False(vm.IsNavigatingHome);
            TestHost.Pump();
            Assert.Same(page, TestHost.Frame.Content);

            vm.CancelBack = false;
            // Without cancellation the press goes back at once, with no pumping before the check.
            TestHost.Frame.PressBackKey();
            Assert.Same(home, TestHost.Frame.Content);
        }

        [Fact]
        public void GoHomePassesThroughPagesToTheFirstAndLaterNavigationStaysPut()
        {
            // Runs in a fresh load of the assemblies, so the page opened first is the first page
            // of that app's back stack.
            NewApp.Run(nameof(GoHomeThenNavigate));
        }

        private static void GoHomeThenNavigate()
        {
            var home = Open();
            var middle = Open();
            TestHost.Frame.Navigate(new Uri("/FrameworkPages/OtherRepositoryPage.xaml", UriKind.Relative));
            Assert.True(TestHost.PumpUntil(() => TestHost.Frame.Content is OtherRepositoryPage));
            var other = (BasePhonePage)TestHost.Frame.Content;
            // The view model of a fourth page asks to go home, which has to pass back through
            // other, middle and then home.
            Assert.True(Open().ViewModel.GoHome());
            Assert.True(TestHost.PumpUntil(() => TestHost.Frame.Content == home && home.ViewModel.Count("Complete False Collapsed") == 2));
            // Pages passed on the way home are marked cancelled. The middle page does not load its
            // data again, so its count stays 1.
            Assert.True(middle.PageCancelled);
            Assert.True(other.PageCancelled);
            Assert.Equal(1, middle.ViewModel.Count("Complete False Collapsed"));

            // After reaching home, a new navigation must stay on the new page, with no leftover
            // home navigation pulling it back.
            var next = Open();
            TestHost.Pump();
            Assert.Same(next, TestHost.Frame.Content);
        }

        [Fact]
        public void ViewModelNavigatesWhenTheLocatorIsMadeBeforeTheFrameIsTheRootVisual()
        {
            NewApp.Run(nameof(LocatorFirstThenNavigate));
        }

        private static void LocatorFirstThenNavigate()
        {
            // App.xaml's resources are made before the app sets its frame as the root visual.
            var app = new Application();
            // The locator exists before the frame becomes the root visual, in the order App.xaml
            // resources are created.
            app.Resources.Add("Locator", new LocatorBase());
            var frame = new PhoneApplicationFrame();
            app.RootVisual = frame;

            // The path has no ".xaml" suffix, and this view model belongs to no page. The frame
            // still has to reach BlankPage within five seconds.
            new ItemViewModel().Navigate("FrameworkPages/BlankPage");
            Assert.True(Deployment.Current.Dispatcher.RunUntil(() => frame.Content is BlankPage, TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void LocatorServiceForwardsTheLifetimeCallsToTheLocatorResource()
        {
            ReaderLocator.Use();
            ReaderLocator.Instance.Calls.Clear();
            var service = new LocatorApplicationService();
            // Removed in finally so later tests that start or stop the app do not call this
            // service again.
            TestHost.App.ApplicationLifetimeObjects.Add(service);
            try
            {
                TestHost.App.Start();
                TestHost.App.Stop();
            }
            finally
            {
                TestHost.App.ApplicationLifetimeObjects.Remove(service);
            }

            // Start must pass StartService, Starting and Started, and Stop must pass Exiting,
            // StopService and Exited, each once and in that order.
            Assert.Equal(new[] { "StartService", "Starting", "Started", "Exiting", "StopService", "Exited" }, ReaderLocator.Instance.Calls);
        }
    }
}
