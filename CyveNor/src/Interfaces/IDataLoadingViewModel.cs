using System.ComponentModel;
using System.Windows;

namespace CyveNor.Interfaces
{
    /// <summary>
    /// Loading contract: LoadViewModelData starts a load and ViewModelLoadComplete ends it.
    /// </summary>
    public interface IDataLoadingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// This value is set to TRUE during load of data from a long running operation.
        /// </summary>
        bool IsDataLoading { get; }

        /// <summary>
        /// This value is set to TRUE during load of the page's data within the view model.
        /// </summary>
        bool IsViewModelLoading { get; }

        /// <summary>
        /// The visibility state associated with the loading indicator visibility.
        /// </summary>
        Visibility LoadingIndicatorIsVisible { get; }

        /// <summary>
        /// Informs the ViewModel to load its data.
        /// </summary>
        void LoadViewModelData(bool isFirstLoad);

        /// <summary>
        /// Sets the state that indicates that the data has been loaded and raises the ViewModelLoaded event.
        /// MUST be called by all overriding implementations to terminate the BusyIndicator.
        /// </summary>
        /// <param name="isFirstLoad">Indicates the very first load of data during a Navigating state.</param>
        void ViewModelLoadComplete(bool isFirstLoad);
    }
}
