using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using CyveNor.Interfaces;
using CyveNor.SocialReader.Lists;
using CyveNor.SocialReader.Parsers;
using CyveNor.SocialReader.SourceUrls;
namespace CyveNor.SocialReader
{
	/// <summary>
	/// The app's repository. It downloads the configured sources, keeps their posts newest first in
	/// Activities and in the filtered lists, caches posts and sources between runs, and works out
	/// the trial period from the first-run date. Collections change only on the UI thread.
	/// </summary>
	public class RunTimeRepository : IRepository, IBaseRepository
	{
		/// <summary>
		/// Zone abbreviations that DateTime.Parse does not read, each with its offset. They are
		/// replaced in order, so CEST comes before EST, which it contains.
		/// </summary>
		public static readonly string[][] TimeZones = new[]
			{
				new[] { "CEST", "+0200" }, new[] { "CET", "+0100" },
				new[] { "EST", "-0500" }, new[] { "EDT", "-0400" },
				new[] { "CST", "-0600" }, new[] { "CDT", "-0500" },
				new[] { "MST", "-0700" }, new[] { "MDT", "-0600" },
				new[] { "PST", "-0800" }, new[] { "PDT", "-0700" },
				new[] { "AKST", "-0900" }, new[] { "AKDT", "-0800" },
				new[] { "HST", "-1000" }
			};

		/// <summary>
		/// For each Source name, the open parser class, made for SocialActivityType per download,
		/// and the builder of its download URL. A source of any other name is skipped.
		/// </summary>
		static readonly Dictionary<string, Tuple<Type, ISourceUrl>> sourceTypes = new Dictionary<string, Tuple<Type, ISourceUrl>>
			{
				{ "RSS", Tuple.Create(typeof(RssParser<>), (ISourceUrl)new RssSourceUrl()) },
				{ "Atom", Tuple.Create(typeof(AtomParser<>), (ISourceUrl)new AtomSourceUrl()) },
				{ "Facebook", Tuple.Create(typeof(FacebookParser<>), (ISourceUrl)new FacebookSourceUrl()) },
				{ "Twitter", Tuple.Create(typeof(TwitterParser<>), (ISourceUrl)new TwitterSourceUrl()) },
				{ "Tayyar", Tuple.Create(typeof(TayyarParser<>), (ISourceUrl)new TayyarSourceUrl()) },
				{ "BreakingNewsTayyar", Tuple.Create(typeof(BreakingNewsTayyarParser<>), (ISourceUrl)new BreakingNewsTayyarSourceUrl()) }
			};

		readonly ObservableCollection<ISocialActivityWrapper> activities = new ObservableCollection<ISocialActivityWrapper>();
		List<FilteredActivityList> filteredLists;
		readonly DateTime firstRun;
		DateTime lastRefresh = DateTime.MinValue;
		int pendingDownloads;
		bool isLoading;
		bool cachedActivitiesLoaded;

		/// <summary>
		/// Records the first run once, then loads the cached posts on a pool thread and adds them
		/// on the UI thread. Configuration is read only then, so the app sets it right after
		/// construction, on the UI thread.
		/// </summary>
		public RunTimeRepository()
		{
			MaximumActivitiesToCache = 100;
			UpdateThresholdInMilliseconds = 60000;

			firstRun = ReaderSettings.Instance.RetrieveFirstRun();
			if (firstRun == default(DateTime))
			{
				firstRun = DateTime.Now;
				ReaderSettings.Instance.WriteFirstRun(firstRun);
			}

			isLoading = true;
			ThreadPool.QueueUserWorkItem(state =>
				{
					var cached = ReaderSettings.Instance.RetrieveActivities(KnownTypes) ?? new SocialActivity[0];
					Deployment.Current.Dispatcher.BeginInvoke(() =>
						{
							try
							{
								foreach (var activity in cached)
								{
									AddActivity(activity);
								}
							}
							finally
							{
								cachedActivitiesLoaded = true;
								isLoading = false;
								IsLoadingChanged.SafeRaise(this, EventArgs.Empty);
							}
						});
				});
		}

		/// <summary>
		/// The classes the cache files may hold besides the base ones.
		/// </summary>
		Type[] KnownTypes
		{
			get { return new[] { SocialActivityType, SocialSourceType }; }
		}

		/// <summary>
		/// Runs on the UI thread. A post already there (same Id; same link when it has no Id) is
		/// not added again. Every list is tested, so one post can land in several lists.
		/// </summary>
		bool AddActivity(SocialActivity activity)
		{
			if (activities.Any(item => item.SocialActivity.Id == activity.Id && (!string.IsNullOrEmpty(activity.Id) || item.SocialActivity.Url == activity.Url)))
			{
				return false;
			}

			var wrapper = new SocialActivityWrapper
				{
					SocialActivity = activity,
					FullFunctionalityVisibility = FullFunctionalityVisibility,
					LimitedFunctionalityVisibility = LimitedFunctionalityVisibility,
					TrialModeOverVisibility = TrialPeriodOverVisibility
				};
			Insert(activities, wrapper);
			foreach (var list in FilteredLists)
			{
				if (list.IncludeInList(activity))
				{
					Insert(list.Activities, wrapper);
				}
			}
			return true;
		}

		/// <summary>
		/// Inserts before the first older post, so posts of equal age keep their arrival order.
		/// </summary>
		static void Insert(ObservableCollection<ISocialActivityWrapper> list, ISocialActivityWrapper wrapper)
		{
			int index = 0;
			while (index < list.Count && !IsNewer(wrapper.SocialActivity, list[index].SocialActivity))
			{
				index++;
			}
			list.Insert(index, wrapper);
		}

		/// <summary>
		/// Posts of one source with OrderById compare by Id, a longer Id being the larger, so "99"
		/// comes before "100"; all others compare by TimeStamp.
		/// </summary>
		static bool IsNewer(SocialActivity activity, SocialActivity other)
		{
			if (activity.FeedSource.OrderById && activity.FeedSource.Source == other.FeedSource.Source && activity.FeedSource.Id == other.FeedSource.Id)
			{
				string id = activity.Id ?? string.Empty, otherId = other.Id ?? string.Empty;
				return id.Length != otherId.Length ? id.Length > otherId.Length : string.CompareOrdinal(id, otherId) > 0;
			}
			return activity.TimeStamp > other.TimeStamp;
		}

		/// <summary>
		/// Downloads every enabled source, and the on-demand ones only when named. Each source is
		/// fetched and parsed on its own, so a failing one leaves the others working.
		/// </summary>
		void Update(bool more, string[] onDemandSourcesByName)
		{
			var named = onDemandSourcesByName ?? new string[0];
			foreach (var source in Configuration.Sources.Where(s => s.Status && (!s.OnDemand || named.Contains(s.Name))).ToArray())
			{
				Tuple<Type, ISourceUrl> sourceType;
				Uri url;
				// A null URL (no more pages) or an unknown source type skips the source.
				if (source.Source == null || !sourceTypes.TryGetValue(source.Source, out sourceType)
					|| !Uri.TryCreate(sourceType.Item2.SourceDownloadUrl(source, more), UriKind.Absolute, out url))
				{
					continue;
				}

				var parser = (ISourceParser)Activator.CreateInstance(sourceType.Item1.MakeGenericType(SocialActivityType));
				if (Interlocked.Increment(ref pendingDownloads) == 1)
				{
					IsUpdatingChanged.SafeRaise(this, EventArgs.Empty);
				}

				// The posts are queued before the end of the download, so IsUpdating turns false
				// only after they are in.
				HttpHelper.Request(url, HttpMethod.GET, null, null, null, null,
					(Stream stream, object state) =>
						{
							var parsed = (parser.Parse(source, stream) ?? new SocialActivity[0]).ToArray();
							Deployment.Current.Dispatcher.BeginInvoke(() => AddActivities(source, parsed));
						},
					(exception, state) => CoreSettings.Instance.LogException(exception),
					state => Deployment.Current.Dispatcher.BeginInvoke(() => EndDownload()));
			}
		}

		void AddActivities(SocialSource source, SocialActivity[] parsed)
		{
			foreach (var activity in parsed)
			{
				activity.FeedSource = source;
				if (AddActivity(activity))
				{
					SocialFeedLoaded.SafeRaise(this, activity);
				}
			}
		}

		void EndDownload()
		{
			if (Interlocked.Decrement(ref pendingDownloads) == 0)
			{
				IsUpdatingChanged.SafeRaise(this, EventArgs.Empty);
			}
		}

		#region IRepository Members

		/// <summary>
		/// Asks each source for its next page; sources without paging are skipped.
		/// </summary>
		public void LoadMore(params string[] onDemandSourcesByName)
		{
			Update(true, onDemandSourcesByName);
		}

		/// <summary>
		/// Does nothing within UpdateThresholdInMilliseconds of the last refresh that ran.
		/// </summary>
		public void Refresh(params string[] onDemandSourcesByName)
		{
			if ((DateTime.Now - lastRefresh).TotalMilliseconds < UpdateThresholdInMilliseconds)
			{
				return;
			}
			lastRefresh = DateTime.Now;
			Update(false, onDemandSourcesByName);
		}

		/// <summary>
		/// Activities is newest first, so its first MaximumActivitiesToCache posts are kept.
		/// </summary>
		public void SaveActivities()
		{
			ReaderSettings.Instance.WriteActivities(activities.Take(MaximumActivitiesToCache).Select(item => item.SocialActivity).ToArray(), KnownTypes);
		}

		public void SaveSocialSources()
		{
			ReaderSettings.Instance.WriteSocialSources(Configuration.Sources.ToArray(), KnownTypes);
		}

		/// <summary>
		/// The saved sources, or the configured ones when none were saved.
		/// </summary>
		public SocialSource[] LoadSocialSources()
		{
			return ReaderSettings.Instance.RetrieveSocialSources(KnownTypes) ?? Configuration.Sources.ToArray();
		}

		public event EventHandler IsLoadingChanged;

		public event EventHandler IsUpdatingChanged;

		public event EventHandler<ParameterEventArgs<SocialActivity>> SocialFeedLoaded;

		public ObservableCollection<ISocialActivityWrapper> Activities
		{
			get { return activities; }
		}

		/// <summary>
		/// A missing or malformed id gives Guid.Empty.
		/// </summary>
		public Guid AdGacAppId
		{
			get
			{
				Guid id;
				Guid.TryParse(Configuration.AdGacAppId, out id);
				return id;
			}
		}

		public string AdUnitId
		{
			get { return Configuration.AdUnitId; }
		}

		public Visibility AdsVisibility
		{
			get { return (!string.IsNullOrEmpty(AdUnitId)).ToVisibility(); }
		}

		public bool BitlyEnabled
		{
			get { return !string.IsNullOrEmpty(Configuration.BitLyApiKey) && !string.IsNullOrEmpty(Configuration.BitLyUserName); }
		}

		public Visibility BitlyEnabledVisibility
		{
			get { return BitlyEnabled.ToVisibility(); }
		}

		public bool CachedActivitiesLoaded
		{
			get { return cachedActivitiesLoaded; }
		}

		public ReaderConfiguration Configuration { get; set; }

		public bool FacebookEnabled
		{
			get { return !string.IsNullOrEmpty(Configuration.FacebookApiId); }
		}

		public Visibility FacebookEnabledVisibility
		{
			get { return FacebookEnabled.ToVisibility(); }
		}

		/// <summary>
		/// Made once, on the first read; the app's IListCreator adds its lists to it then.
		/// </summary>
		public List<FilteredActivityList> FilteredLists
		{
			get
			{
				if (filteredLists == null)
				{
					filteredLists = new List<FilteredActivityList>();
					if (Configuration != null && Configuration.Lists != null)
					{
						Configuration.Lists.CreateActivityLists(this);
					}
				}
				return filteredLists;
			}
		}

		public DateTime FirstRun
		{
			get { return firstRun; }
		}

		public DateTime FullFunctionalityTrialExpiresOn
		{
			get { return FirstRun.AddDays(Configuration.FullFunctionalityTrialModeLengthInDays); }
		}

		public Visibility FullFunctionalityVisibility
		{
			get { return IsInFullFunctionalityMode.ToVisibility(); }
		}

		public bool IsInFullFunctionalityMode
		{
			get { return IsInTrialMode == false || IsInFullFunctionalityTrialPeriod; }
		}

		/// <summary>
		/// Full functionality lasts its own length, or the whole trial with
		/// FullFunctionalityInTrialMode. Testing, when set, puts the repository in its period.
		/// </summary>
		public bool IsInFullFunctionalityTrialPeriod
		{
			get
			{
				return Configuration.Testing == TestModeOptions.Full
					|| (Configuration.Testing == TestModeOptions.Disabled && IsInTrialPeriod
						&& (Configuration.FullFunctionalityInTrialMode || DateTime.Now < FullFunctionalityTrialExpiresOn));
			}
		}

		public bool IsInLimitedFunctionalityMode
		{
			get { return IsInTrialMode && IsInLimitedFunctionalityTrialPeriod; }
		}

		public bool IsInLimitedFunctionalityTrialPeriod
		{
			get { return IsInTrialPeriod && IsInFullFunctionalityTrialPeriod == false; }
		}

		public bool IsInTrialExpiredMode
		{
			get { return IsInTrialMode && IsInTrialPeriod == false; }
		}

		public bool IsInTrialMode
		{
			get { return Utilities.IsInTrialMode(); }
		}

		public bool IsInTrialPeriod
		{
			get
			{
				return Configuration.Testing == TestModeOptions.Full || Configuration.Testing == TestModeOptions.Limited
					|| (Configuration.Testing == TestModeOptions.Disabled && DateTime.Now < TrialExpiresOn);
			}
		}

		public bool IsLoading
		{
			get { return isLoading; }
		}

		public bool IsUpdating
		{
			get { return pendingDownloads > 0; }
		}

		public Visibility LimitedFunctionalityVisibility
		{
			get { return IsInLimitedFunctionalityMode.ToVisibility(); }
		}

		public int MaximumActivitiesToCache { get; set; }

		public virtual Type SocialActivityType
		{
			get { return typeof(SocialActivity); }
		}

		public virtual Type SocialSourceType
		{
			get { return typeof(SocialSource); }
		}

		public DateTime TrialExpiresOn
		{
			get { return FirstRun.AddDays(Configuration.TrialModeLengthInDays); }
		}

		public Visibility TrialPeriodOverVisibility
		{
			get { return IsInTrialExpiredMode.ToVisibility(); }
		}

		public bool TwitterEnabled
		{
			get { return !string.IsNullOrEmpty(Configuration.TwitterApiKey) && !string.IsNullOrEmpty(Configuration.TwitterSecret); }
		}

		public Visibility TwitterEnabledVisibility
		{
			get { return TwitterEnabled.ToVisibility(); }
		}

		public int UpdateThresholdInMilliseconds { get; set; }

		#endregion
	}
}
