using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Navigation;

namespace CyveNor.Interfaces
{
    /// <summary>
    /// Page contract: the view model asks for navigation, storyboards and states through events,
    /// and the page carries them out.
    /// </summary>
    public interface IPageViewModel
    {
        /// <summary>
        /// The event raised when navigation to a page is requested in the ViewModel.
        /// </summary>
        event EventHandler<ParameterEventArgs<Uri>> NavigatePage;

        /// <summary>
        /// The event raised when a storyboard needs to run in the ViewModel.
        /// </summary>
        event EventHandler<DualParameterEventArgs<string, Action>> RunStoryboard;

        /// <summary>
        /// The event raised when a control's state needs to be changed in the ViewModel.
        /// </summary>
        event EventHandler<TripleParameterEventArgs<string, string, bool>> StateChanged;

        /// <summary>
        /// The event raised when a storyboard needs to stop in the ViewModel.
        /// </summary>
        event EventHandler<ParameterEventArgs<string>> StopStoryboard;

        /// <summary>
        /// A handler for the back button assigned to the view model for the page. The e.Cancel property is immediately
        /// evaluated for whether breakpoint data can be saved for the view. If it is cancelled, a routine to reload the host
        /// view on back will be set to use the states saved on the view model. If the view model performs any kind of context
        /// change where overriding the reload on back behavior is necessary, set the Cancel to true on the provided event
        /// argument, perform the necessary logic, and then call GoBack to exit the transient page.
        /// </summary>
        /// <param name="e">CancelEventArgs to provide a <see cref="CancelEventArgs.Cancel">Cancel</see> option for breakpoint state saving.</param>
        void BackKeyHandler(CancelEventArgs e);

        /// <summary>
        /// Performs the delayed GoBack operation due to changed state on a page. If the back event is cancelled in 
        /// GoingBack, then this method will not be called. Depending on the back controls used (ApplicationBarButton 
        /// or HardwareButton) the back event handler on the page will need to appropriate call
        /// e.Cancel = ViewModel.GoBack(). When the ViewModel requests basic back operation, this method will be
        /// called. By default, calling delayComplete.Invoke() will allow the GoBack behavior to continue.
        /// Optionally, the default could override this behavior and perform some kind of action prior to calling
        /// delegate. In the case of some kind of dynamic refresh logic, it might be possible to call the delegate
        /// and then issue a dynamic refresh request. If the implementing class overrides this method, then it is
        /// implied that the logic needs to use the delegate instead of the base class. Thus, failure to call
        /// base.DelayedGoBack with the delegate could prevent the back behavior from working properly in most cases.
        /// </summary>
        /// <param name="delayComplete"></param>
        void DelayedGoBack(Action delayComplete);

        /// <summary>
        /// Requests that the back navigation be performed on the page.
        /// </summary>
        /// <returns>
        /// True or false depending on whether or not the event was handled.
        /// If it was not handled, a notification should be presented to the user.
        /// </returns>
        bool GoBack();

        /// <summary>
        /// Requests that the back navigation be performed on the page.
        /// </summary>
        /// <returns>
        /// True or false depending on whether or not the event was handled.
        /// If it was not handled, a notification should be presented to the user.
        /// </returns>
        bool GoHome();

        /// <summary>
        /// A delegate for the back operation on the window. A guaranteed entry point to call Cancel.
        /// When e.Cancel is false then the transient state will be saved. If e.Cancel is true then
        /// the transient state will not be saved and the view will reload on back with the last
        /// view state before the transient page. Return values are ignored.
        /// </summary>
        /// <param name="e">Perform the desired action and cancel the back client when transient state does not need to be saved.</param>
        void GoingBack(CancelEventArgs e);

        /// <summary>
        /// A delegate for the back operation on the window. A guaranteed entry point to call Cancel.
        /// When e.Cancel is false then the transient state will be saved. If e.Cancel is true then
        /// the transient state will not be saved and the view will reload on back with the last
        /// view state before the transient page. Return values are ignored.
        /// </summary>
        /// <param name="e">Perform the desired action and cancel the back client when transient state does not need to be saved.</param>
        void GoingHome(CancelEventArgs e);

        /// <summary>
        /// Receives the page navigation event from the page when a fragment changes.
        /// </summary>
        /// <param name="fragment">The fragment that represents the current part of the page.</param>
        void PageFragmentNavigated(string fragment);

        /// <summary>
        /// A way to notify the ViewModel of the page navigation event.
        /// </summary>
        /// <param name="query">The named parameters passed to the page.</param>
        void PageNavigated(IDictionary<string, string> query);

        /// <summary>
        /// A way to notify the ViewModel of the page being navigated, for example to cancel a navigation.
        /// </summary>
        /// <param name="cancelArgs">The cancel args of the NavigatingCancelEventArgs.</param>
        void PageNavigating(NavigatingCancelEventArgs cancelArgs);

        /// <summary>
        /// Indicates that the ViewModel is ready to navigate. The page will cancel the event, 
        /// call GoBack, or cancel the event and call GoBack. Any of these actions publishes
        /// the ViewModel, which causes a UI refresh
        /// </summary>
        /// <param name="uri">The Uri of the page to navigate to.</param>
        void RaiseNavigate(Uri uri);

        /// <summary>
        /// Gets and sets whether the Home button has started or ended.
        /// </summary>
        bool IsNavigatingHome { get; set; }
    }
}
