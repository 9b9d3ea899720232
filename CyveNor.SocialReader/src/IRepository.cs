/*
 * Contract for the store behind the reader. It holds the activity collection and the filtered
 * lists, loads and refreshes sources, and saves activities and sources. It also reports trial and
 * feature state. Most boolean flags have a Visibility twin so views can bind to them directly. The
 * change events signal the loading and updating flags.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Windows;
using CyveNor.Interfaces;
using CyveNor.SocialReader.Lists;

#endregion

namespace CyveNor.SocialReader
{
    public interface IRepository : IBaseRepository
    {
        event EventHandler IsLoadingChanged;
        event EventHandler IsUpdatingChanged;
        /// <summary>
        /// Raised with a SocialActivity as its parameter.
        /// </summary>
        event EventHandler<ParameterEventArgs<SocialActivity>> SocialFeedLoaded;
        /// <summary>
        /// Optional source names pick on-demand sources; params lets callers pass none at all.
        /// </summary>
        void LoadMore(params string[] onDemandSourcesByName);
        void Refresh(params string[] onDemandSourcesByName);
        void SaveActivities();
        void SaveSocialSources();
        SocialSource[] LoadSocialSources();

        /// <summary>
        /// Observable, so bound views see wrappers being added and removed.
        /// </summary>
        ObservableCollection<ISocialActivityWrapper> Activities { get; }
        Guid AdGacAppId { get; }
        string AdUnitId { get; }
        Visibility AdsVisibility { get; }
        bool BitlyEnabled { get; }
        Visibility BitlyEnabledVisibility { get; }
        bool CachedActivitiesLoaded { get; }
        ReaderConfiguration Configuration { get; set; }
        bool FacebookEnabled { get; }
        Visibility FacebookEnabledVisibility { get; }
        System.Collections.Generic.List<FilteredActivityList> FilteredLists { get; }
        DateTime FirstRun { get; }
        DateTime FullFunctionalityTrialExpiresOn { get; }
        Visibility FullFunctionalityVisibility { get; }
        bool IsInFullFunctionalityMode { get; }
        bool IsInFullFunctionalityTrialPeriod { get; }
        bool IsInLimitedFunctionalityMode { get; }
        bool IsInLimitedFunctionalityTrialPeriod { get; }
        bool IsInTrialExpiredMode { get; }
        bool IsInTrialMode { get; }
        bool IsInTrialPeriod { get; }
        bool IsLoading { get; }
        bool IsUpdating { get; }
        Visibility LimitedFunctionalityVisibility { get; }
        int MaximumActivitiesToCache { get; set; }
        Type SocialActivityType { get; }
        Type SocialSourceType { get; }
        DateTime TrialExpiresOn { get; }
        Visibility TrialPeriodOverVisibility { get; }
        bool TwitterEnabled { get; }
        Visibility TwitterEnabledVisibility { get; }
        int UpdateThresholdInMilliseconds { get; set; }
    }
}
