/*
 * Connects a Windows Phone page to its view model through events and optional interfaces. On the
 * first navigation, OnNavigatedTo subscribes to whichever of these interfaces the view model
 * implements. The view model can then switch visual states, run or stop storyboards, navigate, and
 * hide, show, enable or relabel application bar items and panorama or pivot items. Data loading
 * runs on a thread-pool worker, which waits on a ManualResetEvent set by the Loaded handler and
 * then hands completion to the dispatcher. Hidden items are kept in name-keyed dictionaries so
 * they can be put back, and page state is saved when leaving and restored when arriving.
 */
namespace CyveNor.BaseClasses
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;

    using CyveNor.Interfaces;

    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;

    /// <summary>
    /// A rich PhoneApplicationPage that uses MVVM.
    /// </summary>
    public class BasePhonePage : PhoneApplicationPage
    {
        /// <summary>
        /// The Panorama or Pivot found by the view model's ControlName on first navigation. Hiding
        /// and showing items acts on its Items. It stays null when the view model does not
        /// implement IPanoramaOrPivotViewModel.
        /// </summary>
        private ItemsControl panoOrPivot;

        /// <summary>
        /// Starts unsignalled and is set by PageLoaded but never reset, so after the first Loaded
        /// every later WaitOne returns at once. Background workers block on it so GoHome and load
        /// completion never run before the page has loaded.
        /// </summary>
        private readonly ManualResetEvent pageHasLoaded = new ManualResetEvent(false);

        /// <summary>
        /// Guards the subscriptions so that coming back to this page does not attach the handlers
        /// again, which would run each view model event's handler twice.
        /// </summary>
        private bool viewModelEventsHooked;

        /// <summary>
        /// Keyed by the lower-cased item text, because hide and show match items by text regardless
        /// of case. Hiding a second item with the same text overwrites the earlier entry.
        /// </summary>
        private readonly Dictionary<string, IApplicationBarMenuItem> removedApplicationBarItems = new Dictionary<string, IApplicationBarMenuItem>();

        // Keep a record of items removed from the Pano or Pivot so we can restore them later
        // Could use a list, but the lookup time is going to be O(n) instead of O(1).
        private readonly IDictionary<string, object> removedItems = new Dictionary<string, object>(); 

        /// <summary>
        /// IsFirstLoad stays true until the first LoadViewModel finishes, and is false from then
        /// on.
        /// </summary>
        public BasePhonePage()
        {
            this.IsFirstLoad = true;

            this.Loaded += this.PageLoaded;
        }

        /// <summary>
        /// Compares lower-cased Text with the lower-cased name. Buttons are searched first and the
        /// method returns on the first match, so when a button and a menu item share text only the
        /// button changes. For example, "Save" enables or disables a button whose text is "SAVE".
        /// With no bar or no match, nothing happens.
        /// </summary>
        private void EnableApplicationBarItemByName(object sender, DualParameterEventArgs<string, bool> e)
        {
            string itemName = e.Parameter1.ToLower();
            bool enable = e.Parameter2;

            if (this.ApplicationBar != null)
            {
                foreach (var button in this.ApplicationBar.Buttons.OfType<IApplicationBarMenuItem>())
                {
                    if (button.Text.ToLower() == itemName)
                    {
                        button.IsEnabled = enable;
                        return;
                    }
                }

                foreach (var menuItem in this.ApplicationBar.MenuItems.OfType<IApplicationBarMenuItem>())
                {
                    if (menuItem.Text.ToLower() == itemName)
                    {
                        menuItem.IsEnabled = enable;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Matches items the same way as EnableApplicationBarItemByName. The matched item is
        /// recorded before it is removed, so ShowApplicationBarItemByName can add it back later.
        /// </summary>
        private void HideApplicationBarItemByName(object sender, ParameterEventArgs<string> e)
        {
            string itemName = e.Parameter1.ToLower();

            if (this.ApplicationBar != null)
            {
                foreach (var button in this.ApplicationBar.Buttons.OfType<IApplicationBarMenuItem>())
                {
                    if (button.Text.ToLower() == itemName)
                    {
                        this.removedApplicationBarItems[itemName] = button;
                        this.ApplicationBar.Buttons.Remove(button);
                        return;
                    }
                }

                foreach (var menuItem in this.ApplicationBar.MenuItems.OfType<IApplicationBarMenuItem>())
                {
                    if (menuItem.Text.ToLower() == itemName)
                    {
                        this.removedApplicationBarItems[itemName] = menuItem;
                        this.ApplicationBar.MenuItems.Remove(menuItem);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the pano or pivot item by name.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        protected void HidePanoOrPivotItemByName(string itemName)
        {
            // An unknown name returns null and leaves the control untouched. A found element is
            // stored under the name exactly as given, with case kept, which
            // ShowPanoramaOrPivotItem must use to restore it.
            object selectedItem = FindName(itemName);

            if (selectedItem != null)
            {
                removedItems[itemName] = selectedItem;
                this.panoOrPivot.Items.Remove(selectedItem);
            }
        }

        /// <summary>
        /// Called from the view model's HidePanoramaOrPivotItem event handler.
        /// </summary>
        private void HidePanoramaOrPivotItem(object sender, ParameterEventArgs<string> e)
        {
            // Runs the removal through DoThreadSafeAction, as the other pivot, state and
            // navigation handlers here also do.
            this.DoThreadSafeAction(
                () =>
                {
                    string itemName = e.Parameter1;
                    this.HidePanoOrPivotItemByName(itemName);
                });
        }

        /// <summary>
        /// Called when the user navigates back a page and closes the current page.
        /// </summary>
        /// <param name="e">The event data containing the CancelEventArgs.</param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // HandleBackKey gets the event args before the base implementation runs.
            this.HandleBackKey(e);
            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Called when navigation to a page's fragment occurs.
        /// </summary>
        /// <param name="e">The <see cref="FragmentNavigationEventArgs"/> object containing the new fragment name.</param>
        protected override void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
            base.OnFragmentNavigation(e);

            // The fragment is forwarded only when the view model implements IPageViewModel.
            var viewModel = this.ViewModel<IPageViewModel>();

            if (viewModel != null)
            {
                viewModel.PageFragmentNavigated(e.Fragment);
            }
        }

        /// <summary>
        /// Called when this page is no longer the active page in a frame.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Uses DataContext with an "as" cast, so a view model that is not persistable reaches
            // SaveState as null.
            Utilities.SaveState(this.DataContext as IPersistableViewModel, this.State);

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Called when the page becomes the active page in a frame.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            var vm = this.ViewModel<IPageViewModel>();

            IDataLoadingViewModel dataLoadingViewModel;

            // The view model events are hooked only on the first navigation to this page, even
            // when IsFirstLoad is still true because no data was loaded yet.
            if (!this.viewModelEventsHooked)
            {
                this.viewModelEventsHooked = true;

                if (vm != null)
                {
                    vm.StateChanged += this.ViewModelStateChanged;
                    vm.RunStoryboard += this.RunStoryboard;
                    vm.StopStoryboard += this.StopStoryboard;
                    vm.NavigatePage += this.ViewModelNavigate;
                }

                var viewModel = this.ViewModel<INotifyPropertyChanged>();

                if (viewModel != null)
                {
                    viewModel.PropertyChanged += this.ViewModelPropertyChanged;
                }

                var appBarVm = this.ViewModel<IApplicationBarViewModel>();

                if (appBarVm != null)
                {
                    appBarVm.HideApplicationBarItemByName += this.HideApplicationBarItemByName;
                    appBarVm.ShowApplicationBarItemByName += this.ShowApplicationBarItemByName;
                    appBarVm.EnableApplicationBarItemByName += this.EnableApplicationBarItemByName;
                    appBarVm.UpdateApplicationBarItemByName += this.UpdateApplicationBarItemByName;
                }

                var panoOrPivotVm = this.ViewModel<IPanoramaOrPivotViewModel>();

                if (panoOrPivotVm != null)
                {
                    // The "as" cast yields null when the name is not found or the element is not
                    // an ItemsControl.
                    this.panoOrPivot = this.FindName(panoOrPivotVm.ControlName) as ItemsControl;

                    panoOrPivotVm.HidePanoramaOrPivotItem += this.HidePanoramaOrPivotItem;
                    panoOrPivotVm.ShowPanoramaOrPivotItem += this.ShowPanoramaOrPivotItem;
                }
            }

            var pageVm = this.ViewModel<IPageViewModel>();
            // The root frame is used both to tell whether this page can go back and to control the
            // app's opacity.
            var main = Application.Current.RootVisual as PhoneApplicationFrame;

            // A trip home ends on the page the frame cannot go back from: this page is home, so it
            // shows and loads as usual.
            if ((pageVm != null) && pageVm.IsNavigatingHome && (main != null) && !main.CanGoBack)
            {
                // On a page that can still go back, the flag stays set and the branch below calls
                // GoHome again. On the first page of the back stack the flag is cleared here, and
                // that page loads as normal.
                pageVm.IsNavigatingHome = false;
            }

            // A frame hidden by zero opacity is shown again only when the page is not passing
            // through on a trip home, so intermediate pages stay invisible.
            if ((main != null) && (main.Opacity <= 0))
            {
                if ((pageVm == null) || (!pageVm.IsNavigatingHome))
                {
                    main.Opacity = 1.0;
                }
            }

            // State is restored before PageNavigated, so the view model already has its saved
            // values when it receives the query string.
            Utilities.RestoreState(vm as IPersistableViewModel, this.State);

            vm.ExecuteIfNotNull(
                () =>
                {
                    vm.PageNavigated(this.NavigationContext.QueryString);
                });

            // Marking the page cancelled makes PageLoaded skip OnPageLoaded. GoHome waits on a
            // worker until Loaded has fired, and the return skips data loading for this page.
            if ((pageVm != null) && (pageVm.IsNavigatingHome))
            {
                this.PageCancelled = true;

                ThreadPool.QueueUserWorkItem(
                    obj =>
                    {
                        pageHasLoaded.WaitOne();
                        pageVm.GoHome();
                    });

                return;
            }

            // The view model is passed as the work item's state and cast back inside the worker.
            // LoadViewModelData runs on the worker, then the worker waits for Loaded, then
            // LoadViewModel is queued on the dispatcher.
            if (null != (dataLoadingViewModel = this.ViewModel<IDataLoadingViewModel>()))
            {
                ThreadPool.QueueUserWorkItem(
                    obj =>
                    {
                        var vmObj = obj as IDataLoadingViewModel;

                        if (vmObj != null)
                        {
                            // IsFirstLoad is read at this moment. It stays true until the finally
                            // block of the first LoadViewModel has run.
                            vmObj.LoadViewModelData(this.IsFirstLoad);
                        }

                        pageHasLoaded.WaitOne();

                        // NOTE sometimes the binding in the UI is occuring before the LoadViewModel is being called.
                        Dispatcher.BeginInvoke(new LoadViewModelDelegate(LoadViewModel), vmObj);
                    },
                    dataLoadingViewModel);
            }
        }

        /// <summary>
        /// The delegate type needed to pass LoadViewModel to Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void LoadViewModelDelegate(IDataLoadingViewModel viewModel);

        /// <summary>
        /// Runs on the dispatcher after the worker's load. It tells the view model the load is
        /// done, restores control states from State, and then calls the OnViewModelLoaded hook. An
        /// exception from the restore or the hook is caught and dropped. The finally block clears
        /// IsFirstLoad even then, so later navigations pass false.
        /// </summary>
        private void LoadViewModel(IDataLoadingViewModel viewModel)
        {
            viewModel.ViewModelLoadComplete(this.IsFirstLoad);

            try
            {
                Utilities.RestoreControlStates(this, this.State);

                this.OnViewModelLoaded();
            }
            catch
            {
                
            }
            finally
            {
                this.IsFirstLoad = false;
            }
        }

        /// <summary>
        /// Called just before this page is no longer the active page in a frame.
        /// </summary>
        /// <param name="e">Event data for the event</param>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // The view model receives the cancellable args before the base implementation runs.
            var vm = this.ViewModel<IPageViewModel>();

            if (vm != null)
            {
                vm.PageNavigating(e);
            }

            base.OnNavigatingFrom(e);
        }

        /// <summary>
        /// Hook for derived pages. PageLoaded calls it unless the page was marked cancelled on its
        /// way home.
        /// </summary>
        protected virtual void OnPageLoaded()
        {
        }

        /// <summary>
        /// Hook called on the dispatcher after the view model's data load has completed and control
        /// states have been restored.
        /// </summary>
        protected virtual void OnViewModelLoaded()
        {
        }

        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            // Set before the cancel check, so a waiting GoHome worker is released even for a
            // cancelled page.
            this.pageHasLoaded.Set();

            if (!this.PageCancelled)
            {
                this.OnPageLoaded();
            }
        }

        /// <summary>
        /// Looks up the named storyboard and starts it. An empty name, a missing element or a
        /// non-storyboard does nothing.
        /// </summary>
        private void RunStoryboard(object sender, DualParameterEventArgs<string, Action> e)
        {
            string sbName = e.Parameter1;

            Action completedAction = e.Parameter2;

            if (!String.IsNullOrEmpty(e.Parameter1))
            {
                try
                {
                    var sb = this.FindName(sbName) as Storyboard;

                    if (sb != null)
                    {
                        if (completedAction != null)
                        {
                            // Set to null first so the lambda can refer to itself. The handler
                            // unsubscribes after it runs, so a later Begin on the same storyboard
                            // does not run this action again.
                            EventHandler handler = null;

                            handler = (s, es) =>
                            {
                                completedAction();
                                sb.Completed -= handler;
                            };

                            sb.Completed += handler;
                        }

                        sb.Begin();
                    }
                }
                catch
                {
                    
                }
            }
        }

        /// <summary>
        /// Only names stored by HideApplicationBarItemByName can be shown, and the entry is removed
        /// so a second show does nothing. A restored icon button is appended after the current
        /// ones: with buttons A and B present, restoring C gives A, B, C whatever its earlier
        /// position was.
        /// </summary>
        private void ShowApplicationBarItemByName(object sender, ParameterEventArgs<string> e)
        {
            IApplicationBarMenuItem button;
            string itemName = e.Parameter1.ToLower();

            if (this.removedApplicationBarItems.TryGetValue(itemName, out button))
            {
                this.removedApplicationBarItems.Remove(itemName);

                if (button is IApplicationBarIconButton)
                {
                    // Fill collects the current icon buttons into a new list before the bar is
                    // cleared and rebuilt in order.
                    var currentButtons = new List<IApplicationBarIconButton>().Fill(this.ApplicationBar.Buttons.OfType<IApplicationBarIconButton>());

                    currentButtons.Add(button as IApplicationBarIconButton);

                    this.ApplicationBar.Buttons.Clear();

                    // For buttons, the order is important since it is only really visible for 4 items max
                    // So we need to manually re-add any removed buttons
                    currentButtons.DoForEach(
                        (IApplicationBarIconButton iconButton) =>
                            {
                                this.ApplicationBar.Buttons.Add(iconButton);
                            });
                }
                else
                {
                    // A restored menu item is appended at the end of the menu.
                    this.ApplicationBar.MenuItems.Add(button);
                }
            }
        }

        /// <summary>
        /// Restores an item recorded by HidePanoOrPivotItemByName. It is inserted at the given
        /// index, or appended when no index is given, and then made the Panorama's default item or
        /// the Pivot's selected item. Any control that is not a Panorama is cast to Pivot.
        /// </summary>
        private void ShowPanoramaOrPivotItem(object sender, DualParameterEventArgs<string, int?> e)
        {
            string itemName = e.Parameter1;
            int? index = e.Parameter2;

            this.DoThreadSafeAction(
                () =>
                {
                    object selectedItem;

                    if (this.removedItems.TryGetValue(itemName, out selectedItem))
                    {
                        this.removedItems.Remove(itemName);

                        // If the page was created by the view model, FindName 
                        // will always return the current page's first instance
                        // of the item with the specified name, so we need
                        // to obtain a reference to the object before
                        // it is remove
                        if (!index.HasValue)
                        {
                            this.panoOrPivot.Items.Add(selectedItem);
                        }
                        else
                        {
                            // The index must lie between 0 and the current item count; with two
                            // items, 0, 1 and 2 are accepted.
                            this.panoOrPivot.Items.Insert(index.Value, selectedItem);
                        }

                        if (this.panoOrPivot is Panorama)
                        {
                            ((Panorama)this.panoOrPivot).DefaultItem = selectedItem;
                        }
                        else
                        {
                            ((Pivot)this.panoOrPivot).SelectedItem = selectedItem;
                        }
                    }
                });
        }

        /// <summary>
        /// An empty name, a missing element or an element that is not a Storyboard is ignored. Stop
        /// is called only on a found storyboard.
        /// </summary>
        private void StopStoryboard(object sender, ParameterEventArgs<string> e)
        {
            string sbName = e.Parameter1;

            try
            {
                if (!string.IsNullOrEmpty(sbName))
                {
                    var sb = this.FindName(sbName) as Storyboard;

                    if (sb != null)
                    {
                        sb.Stop();
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// A null name stays null, and lower-cased text never equals null, so then nothing matches.
        /// Buttons are enumerated as icon buttons and get new text and a new icon. Menu items get
        /// new text only, and a button match returns before the menu is searched.
        /// </summary>
        private void UpdateApplicationBarItemByName(object sender, TripleParameterEventArgs<string, string, string> e)
        {
            if (this.ApplicationBar != null)
            {
                string itemName = e.Parameter1 == null ? null : e.Parameter1.ToLower();
                string text = e.Parameter2;
                string iconUri = e.Parameter3;

                foreach (IApplicationBarIconButton i in this.ApplicationBar.Buttons)
                {
                    if (i.Text.ToLower() == itemName)
                    {
                        i.Text = text;
                        // The icon path is always treated as a relative URI.
                        i.IconUri = new Uri(iconUri, UriKind.Relative);

                        return;
                    }
                }

                foreach (IApplicationBarMenuItem i in this.ApplicationBar.MenuItems)
                {
                    if (i.Text.ToLower() == itemName)
                    {
                        i.Text = text;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the view model's URI to the page's NavigationService inside DoThreadSafeAction.
        /// </summary>
        private void ViewModelNavigate(object sender, ParameterEventArgs<Uri> e)
        {
            this.DoThreadSafeAction(
                () =>
                {
                    this.NavigationService.Navigate(e.Parameter1);
                });
        }

        /// <summary>
        /// Only ApplicationBarVisibility is handled here. An override that calls the base keeps the
        /// application bar tracking the view model.
        /// </summary>
        protected virtual void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ApplicationBarVisibility")
            {
                var appBarVm = this.ViewModel<IApplicationBarViewModel>();

                if ((appBarVm != null) && (this.ApplicationBar != null))
                {
                    // Visible shows the bar; any other Visibility value hides it.
                    this.ApplicationBar.IsVisible = appBarVm.ApplicationBarVisibility == Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// An empty control name applies the state to the page itself. Otherwise the named element,
        /// cast as a Control, receives the state.
        /// </summary>
        private void ViewModelStateChanged(object sender, TripleParameterEventArgs<string, string, bool> e)
        {
            this.DoThreadSafeAction(
                () =>
                {
                    string control = e.Parameter1;
                    string state = e.Parameter2;
                    bool enableTransitions = e.Parameter3;

                    Control c = this;

                    if (!string.IsNullOrEmpty(control))
                    {
                        c = this.FindName(control) as Control;
                    }

                    VisualStateManager.GoToState(c, state, enableTransitions);
                });
        }

        /// <summary>
        /// Gets a value indicating whether this page is the first load.
        /// </summary>
        protected bool IsFirstLoad { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this page has been cancelled.
        /// </summary>
        public bool PageCancelled { get; set; }

        /// <summary>
        /// Exposes the live dictionary of hidden application bar items to derived pages, so any
        /// change made through it affects what ShowApplicationBarItemByName can restore.
        /// </summary>
        protected IDictionary<string, IApplicationBarMenuItem> RemovedApplicationBarItems
        {
            get { return this.removedApplicationBarItems; }
        }
    }

}
