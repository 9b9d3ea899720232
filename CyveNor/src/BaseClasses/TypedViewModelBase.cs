using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using CyveNor.Interfaces;

namespace CyveNor.BaseClasses
{
    /// <summary>
    /// Base for page view models that talk to their page only through events, so a view model holds
    /// no reference to controls. TRepository is fixed per view model and given once through the
    /// constructor.
    /// </summary>
    public class TypedViewModelBase<TRepository> : ViewModelBase, IPageViewModel, IDataLoadingViewModel, IRepositoryViewModel<TRepository>
        where TRepository : IBaseRepository
    {
        public TypedViewModelBase(TRepository repository)
        {
            // Repository has a private setter, so the instance passed here stays for the life of
            // the view model.
            Repository = repository;
        }


        /// <summary>
        /// Backing field for IsDataLoading; it is changed only through the property so the
        /// dependent notifications are raised.
        /// </summary>
        private bool isDataLoading;

        /// <summary>
        /// Backing field for IsViewModelLoading; set true by LoadViewModelData and false by
        /// ViewModelLoadComplete.
        /// </summary>
        private bool isViewModelLoading;

        /// <summary>
        ///     The event raised when navigation to a page is requested in the ViewModel.
        /// </summary>
        public event EventHandler<ParameterEventArgs<Uri>> NavigatePage;

        /// <summary>
        ///     The event raised when a storyboard needs to run in the ViewModel.
        /// </summary>
        public event EventHandler<DualParameterEventArgs<string, Action>> RunStoryboard;

        /// <summary>
        ///     The event raised when a control's state needs to be changed in the ViewModel.
        /// </summary>
        public event EventHandler<TripleParameterEventArgs<string, string, bool>> StateChanged;

        /// <summary>
        ///     The event raised when a storyboard needs to stop in the ViewModel.
        /// </summary>
        public event EventHandler<ParameterEventArgs<string>> StopStoryboard;

        /// <summary>
        ///     The event raised when the ViewModel is loaded.
        /// </summary>
        public event EventHandler ViewModelLoaded;

        /// <summary>
        ///     A handler for the back button assigned to the view model for the page. The e.Cancel property is immediately
        ///     evaluated for whether breakpoint data can be saved for the view. If it is cancelled, a routine to reload the host
        ///     view on back will be set to use the states saved on the view model. If the view model performs any kind of context
        ///     change where overriding the reload on back behavior is necessary, set the Cancel to true on the provided event
        ///     argument, perform the necessary logic, and then call GoBack to exit the transient page.
        /// </summary>
        /// <param name="e">
        ///     CancelEventArgs to provide a <see cref="CancelEventArgs.Cancel" /> option for breakpoint state
        ///     saving.
        /// </param>
        public virtual void BackKeyHandler(CancelEventArgs e)
        {
        }

        /// <summary>
        ///     Notifies the view to animate the specified user feedback storyboard.
        /// </summary>
        /// <param name="storyboard"> The name of the storyboard.</param>
        /// <param name="storyboardCompleted">
        ///     An optional lambda expression to hook the Completed event of the storyboard without
        ///     updating the view.
        /// </param>
        protected void BeginStoryboard(string storyboard, Action storyboardCompleted = null)
        {
            // SafeRaise is used for every event here so that raising works the same whether or not
            // a page has subscribed.
            Utilities.SafeRaise(RunStoryboard, this, storyboard, storyboardCompleted);
        }

        /// <summary>
        ///     Raises the StateChanged event for a control in order to change its state in the view.
        /// </summary>
        /// <param name="controlName">The name of the control.</param>
        /// <param name="stateName">The name of the state to change the control to.</param>
        /// <param name="withTransitions">Show transitions for the state change or not.</param>
        protected void ChangeControlState(string controlName, string stateName, bool withTransitions = true)
        {
            // Passing a control name targets that control's visual states; ChangeState passes null
            // instead.
            Utilities.SafeRaise(StateChanged, this, controlName, stateName, withTransitions);
        }

        /// <summary>
        ///     Raises the StateChanged event with the control name blank
        ///     should raise any change to page state on root grid in VisualStateManager
        /// </summary>
        /// <param name="stateName">The name of the state to change the control to.</param>
        /// <param name="withTransitions">Show transitions for the state change or not.</param>
        protected void ChangeState(string stateName, bool withTransitions = true)
        {
            // A null control name tells the view to apply the state to the page itself rather than
            // to a named control.
            Utilities.SafeRaise(StateChanged, this, null, stateName, withTransitions);
        }

        /// <summary>
        ///     Performs the delayed GoBack operation due to changed state on a page. If the back event is cancelled in
        ///     GoingBack, then this method will not be called. Depending on the back controls used (ApplicationBarButton
        ///     or HardwareButton) the back event handler on the page will need to appropriate call
        ///     e.Cancel = ViewModel.GoBack(). When the ViewModel requests basic back operation, this method will be
        ///     called. By default, calling delayComplete.Invoke() will allow the GoBack behavior to continue.
        ///     Optionally, the default could override this behavior and perform some kind of action prior to calling
        ///     delegate. In the case of some kind of dynamic refresh logic, it might be possible to call the delegate
        ///     and then issue a dynamic refresh request. If the implementing class overrides this method, then it is
        ///     implied that the logic needs to use the delegate instead of the base class. Thus, failure to call
        ///     base.DelayedGoBack with the delegate could prevent the back behavior from working properly in most cases.
        /// </summary>
        /// <param name="delayComplete"></param>
        public virtual void DelayedGoBack(Action delayComplete)
        {
            // The base calls the continuation at once. An override that never invokes
            // delayComplete leaves the back navigation unfinished.
            delayComplete.Invoke();
        }

        /// <summary>
        ///     Notifies the view to stop the specified user feedback storyboard.
        /// </summary>
        /// <param name="storyboard">The name of the storyboard.</param>
        protected void EndStoryboard(string storyboard)
        {
            // The name must match the one given to BeginStoryboard for the view to find the
            // running storyboard.
            Utilities.SafeRaise(StopStoryboard, this, storyboard);
        }

        /// <summary>
        ///     Requests that the back navigation be performed on the page.
        /// </summary>
        /// <returns>
        ///     True or false depending on whether or not the event was handled.
        ///     If it was not handled, a notification should be presented to the user.
        /// </returns>
        public bool GoBack()
        {
            // A fresh args object with Cancel false, so the back goes ahead unless GoingBack sets
            // Cancel.
            var cancelArgs = new CancelEventArgs();
            // GoingBack runs before anything else, so an override can veto the navigation before
            // DelayedGoBack is reached.
            GoingBack(cancelArgs);
            if (cancelArgs.Cancel)
            {
                // Returning false tells the caller nothing was navigated; the page may then show a
                // notice to the user.
                return false;
            }

            // The real back step is passed as a continuation, so DelayedGoBack decides when, or
            // whether, it runs.
            DelayedGoBack(() => Utilities.Back(this));
            // True means the request was accepted, not that the back has completed, since
            // DelayedGoBack may defer it.
            return true;
        }

        /// <summary>
        ///     Requests that the back navigation be performed on the page.
        /// </summary>
        /// <returns>
        ///     True or false depending on whether or not the event was handled.
        ///     If it was not handled, a notification should be presented to the user.
        /// </returns>
        public bool GoHome()
        {
            // GoingHome gets its own args so a veto of home is separate from a veto of the back
            // step that follows.
            var cancelArgs = new CancelEventArgs();
            GoingHome(cancelArgs);
            if (cancelArgs.Cancel)
            {
                return false;
            }

            // The flag is set before GoBack so that code running during the back navigation sees
            // that a home navigation is under way.
            IsNavigatingHome = true;
            // Going home is carried out as a back step; GoingBack can still cancel it after
            // GoingHome allowed it.
            var result = GoBack();
            if (!result)
            {
                // The flag is cleared when the back step was vetoed, so it is not left stuck on
                // true for later navigations.
                IsNavigatingHome = false;
            }
            // When true, IsNavigatingHome stays set, shared static state, until the home page's
            // OnNavigatedTo clears it.
            return result;
        }

        /// <summary>
        ///     A delegate for the back operation on the window. A guaranteed entry point to call Cancel.
        ///     When e.Cancel is false then the transient state will be saved. If e.Cancel is true then
        ///     the transient state will not be saved and the view will reload on back with the last
        ///     view state before the transient page. Return values are ignored.
        /// </summary>
        /// <param name="e">Perform the desired action and cancel the back client when transient state does not need to be saved.</param>
        public virtual void GoingBack(CancelEventArgs e)
        {
        }

        /// <summary>
        ///     A delegate for the back operation on the window. A guaranteed entry point to call Cancel.
        ///     When e.Cancel is false then the transient state will be saved. If e.Cancel is true then
        ///     the transient state will not be saved and the view will reload on back with the last
        ///     view state before the transient page. Return values are ignored.
        /// </summary>
        /// <param name="e">Perform the desired action and cancel the back client when transient state does not need to be saved.</param>
        public virtual void GoingHome(CancelEventArgs e)
        {
        }

        /// <summary>
        ///     Informs the ViewModel to load its data.
        /// </summary>
        public virtual void LoadViewModelData(bool isFirstLoad)
        {
            // Overrides must call base so the loading flag is raised, then call
            // ViewModelLoadComplete to lower it.
            IsViewModelLoading = true;
        }

        /// <summary>
        ///     Receives the page navigation event from the page when a fragment changes.
        /// </summary>
        /// <param name="fragment">The fragment that represents the current part of the page.</param>
        public virtual void PageFragmentNavigated(string fragment)
        {
        }

        /// <summary>
        ///     A way to notify the ViewModel of the page navigation event.
        /// </summary>
        /// <param name="query">The named parameters passed to the page.</param>
        public virtual void PageNavigated(IDictionary<string, string> query)
        {
        }

        /// <summary>
        ///     A way to notify the ViewModel of the page being navigated, for example to cancel a navigation.
        /// </summary>
        /// <param name="cancelArgs">The cancel args of the NavigatingCancelEventArgs.</param>
        public virtual void PageNavigating(NavigatingCancelEventArgs cancelArgs)
        {
        }

        /// <summary>
        ///     Indicates that the ViewModel is ready to navigate. The page will cancel the event,
        ///     call GoBack, or cancel the event and call GoBack. Any of these actions publishes
        ///     the ViewModel, which causes a UI refresh
        /// </summary>
        /// <param name="uri">The Uri of the page to navigate to.</param>
        public void RaiseNavigate(Uri uri)
        {
            // Navigation is left to the page; the view model only announces the target Uri.
            Utilities.SafeRaise(NavigatePage, this, uri);
        }

        /// <summary>
        ///     Sets the state that indicates that the data has been loaded and raises the ViewModelLoaded event.
        ///     MUST be called by all overriding implementations to terminate the BusyIndicator.
        /// </summary>
        /// <param name="isFirstLoad">Indicates the very first load of data during a Navigating state.</param>
        public virtual void ViewModelLoadComplete(bool isFirstLoad)
        {
            // The flag is cleared before ViewModelLoaded is raised, so handlers already see
            // IsLoading as false unless data is still loading.
            IsViewModelLoading = false;
            // Overrides that skip this base call leave IsViewModelLoading true and the loading
            // indicator visible.
            Utilities.SafeRaise(ViewModelLoaded, this, EventArgs.Empty);
        }

        /// <summary>
        ///     Gets whether a dark theme is active.
        /// </summary>
        public bool IsDarkTheme
        {
            // Read on every get, so this reflects the current theme rather than one cached at
            // construction.
            get { return Utilities.IsDarkTheme; }
        }


        /// <summary>
        ///     This value is set to TRUE during load of data from a long running operation.
        /// </summary>
        public bool IsDataLoading
        {
            // This flag and IsViewModelLoading are independent; IsLoading is true while either one
            // is set.
            get { return isDataLoading; }
            set
            {
                // Equal values are ignored so bindings are not notified for a non-change.
                if (isDataLoading != value)
                {
                    isDataLoading = value;
                    RaisePropertyChanged("IsDataLoading");
                    // IsLoading and LoadingIndicatorIsVisible are derived from this flag, so they
                    // are notified with it.
                    RaisePropertyChanged("IsLoading");
                    RaisePropertyChanged("LoadingIndicatorIsVisible");
                }
            }
        }

        /// <summary>
        ///     Gets whether the app is running in trial mode (TRUE). If this API fails, it will always return false.
        /// </summary>
        /// <returns>TRUE when trial; FALSE when retail</returns>
        public virtual bool IsInTrialMode
        {
            // Virtual so a derived view model can supply its own trial check.
            get { return Utilities.IsInTrialMode(null); }
        }

        /// <summary>
        ///     The state for visibility showing an indication of being in trial mode.
        /// </summary>
        public Visibility IsInTrialModeVisibility
        {
            // Uses the IsInTrialMode property, so an override also changes this visibility.
            get { return Utilities.ToVisibility(IsInTrialMode); }
        }

        /// <summary>
        ///     Gets whether a light theme is active.
        /// </summary>
        public bool IsLightTheme
        {
            // Always the opposite of IsDarkTheme; both read the same source.
            get { return !Utilities.IsDarkTheme; }
        }

        /// <summary>
        ///     Returns TRUE when either IsViewModelLoading or IsDataLoading are TRUE, otherwise returns FALSE.
        /// </summary>
        public bool IsLoading
        {
            // Example: data still loading while the view model load has finished gives true, and
            // the indicator stays visible.
            get { return IsViewModelLoading || IsDataLoading; }
        }

        /// <summary>
        ///     Gets and sets whether the Home button has started or ended.
        /// </summary>
        public bool IsNavigatingHome
        {
            // Backed by a static, so every view model reads and writes the same value.
            get { return NavigationSingleton.ApplicationIsNavigatingHome; }
            set { NavigationSingleton.ApplicationIsNavigatingHome = value; }
        }


        /// <summary>
        ///     This value is set to TRUE during load of the page's data within the view model.
        /// </summary>
        public bool IsViewModelLoading
        {
            get { return isViewModelLoading; }
            // The setter is private; only LoadViewModelData and ViewModelLoadComplete change this
            // flag.
            private set
            {
                // Equal values are ignored so bindings are not notified for a non-change.
                if (isViewModelLoading != value)
                {
                    isViewModelLoading = value;
                    RaisePropertyChanged("IsViewModelLoading");
                    RaisePropertyChanged("IsLoading");
                    RaisePropertyChanged("LoadingIndicatorIsVisible");
                }
            }
        }

        /// <summary>
        ///     The visibility of the loading indicator.
        /// </summary>
        public Visibility LoadingIndicatorIsVisible
        {
            // Changes whenever IsLoading changes; both flag setters raise its notification.
            get { return Utilities.ToVisibility(IsLoading); }
        }

        /// <summary>
        ///     A typed Repository property for the view model.
        /// </summary>
        public TRepository Repository { get; private set; }
    }

    /// <summary>
    ///     The singleton behind all attempts to manage the application state at once. It stands
    ///     outside the generic view model, so view models of every repository type share it.
    /// </summary>
    public static class NavigationSingleton
    {
        /// <summary>
        ///     Gets and sets whether the Home button has started or ended.
        /// </summary>
        public static bool ApplicationIsNavigatingHome { get; set; }
    }
}
