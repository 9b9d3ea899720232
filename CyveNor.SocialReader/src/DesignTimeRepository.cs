/*
 * Supplies fixed sample activities and canned settings through the repository interfaces, so views
 * bound to a repository have data without loading any feed. Each read of Activities builds six
 * samples, two each from Twitter, Facebook and RSS sources. It then sorts them into the three
 * lists that FilteredLists creates on first use. Most settings are constants or values taken from
 * the clock. The trial properties combine Utilities.IsInTrialMode with Configuration.Testing, so
 * Configuration must be assigned before the properties that read it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using CyveNor.Interfaces;
using System.Linq;
using CyveNor.SocialReader.Lists;
namespace CyveNor.SocialReader
{
	public class DesignTimeRepository : IRepository, IBaseRepository
	{
		/// <summary>
		/// Created once by the FilteredLists getter and kept for the life of the instance, so each
		/// Activities read refills the same list objects.
		/// </summary>
		List<FilteredActivityList> filteredLists;
		/// <summary>
		/// Returns a new collection on every call, stamping each sample with DateTime.Now at build
		/// time. It is virtual, so a subclass can supply other samples while Activities still sorts
		/// them into lists.
		/// </summary>
		protected virtual ObservableCollection<ISocialActivityWrapper> BuildActivities()
		{
			// These Source strings must match the ones the FilteredLists predicates test. Only the
			// first RSS sample carries enclosures: one image and one video.
			var allActivities = new SocialActivity[]{ new SocialActivity 
										{ 
											FeedSource = new SocialSource{ Source="Twitter", Name = "Sample Twitter" },
											Title = "SampleUser: @otheruser sorry, I don't follow you? ; )",
											Description = "Long post from Sam's twitter account for ya'll @otheruser",
											TimeStamp = DateTime.Now
										},
										new SocialActivity 
										{ 
											FeedSource = new SocialSource{ Source="Facebook", Name = "Sample FB" },
											Title = "SampleUser: @otheruser sorry, I don't follow you? ; )",
											Description = "Long post from Sam's facebook account for ya'll @otheruser",
											TimeStamp = DateTime.Now
										},
										new SocialActivity 
										{ 
											FeedSource = new SocialSource{ Source="RSS", Name = "Sample Blog" },
											Title = "Sample blog post",
											Description = "SampleUser: @otheruser sorry, I don't follow you? ; ) @otheruser",
											TimeStamp = DateTime.Now,
											Enclosures = new []
											             	{
											             		new Enclosure
											             			{
											             				Type = EnclosureOptions.Image,
											             				Url = "http://img.skysports.com/11/04/128x67/Danny-Higginbotham-Stoke-City-Premier-League-_2581781.jpg"
											             			},
													             	new Enclosure
													             		{
													             			Type = EnclosureOptions.Video,
													             			Url = "http://media.ch9.ms/ch9/114f/6fc7d374-7d31-405c-b6c5-9eb80149114f/Defrag00304_ch9.wmv"
													             		}
											             	}
										},
										new SocialActivity 
										{ 
											FeedSource = new SocialSource{ Source="Twitter", Name = "Sample Twitter" },
											Title = "SampleUser: @otheruser sorry, I don't follow you? ; ) ",
											Description = "Long post from Sam's twitter account for ya'll @otheruser",
											TimeStamp = DateTime.Now
										},
										new SocialActivity 
										{ 
											FeedSource = new SocialSource{ Source="Facebook", Name = "Sample FB" },
											Title = "SampleUser: @otheruser sorry, I don't follow you? ; )",
											Description = "Long post from Sam's facebook account for ya'll @otheruser",
											TimeStamp = DateTime.Now
										},
										new SocialActivity 
										{ 
											FeedSource = new SocialSource{ Source="RSS", Name = "Sample blog" },
											Title = "Sample blog post",
											Description = "SampleUser: @otheruser sorry, I don't follow you? ; ) @otheruser",
											TimeStamp = DateTime.Now
										}};
			// Every sample is wrapped with its trial-over overlay collapsed. The collection that
			// Utilities.Fill hands back is this method's result.
			return Utilities.Fill(new ObservableCollection<ISocialActivityWrapper>(), 
										from a in allActivities
										select (ISocialActivityWrapper)new SocialActivityWrapper 
											{ 
												SocialActivity = a,
												TrialModeOverVisibility = Visibility.Collapsed
											});
		}
		#region IRepository Members

		public void LoadMore(params string[] onDemandSourcesByName)
		{
			
		}

		public void Refresh(params string[] onDemandSourcesByName)
		{
			
		}

		public void SaveActivities()
		{
			
		}

		public void SaveSocialSources()
		{
			
		}

		public SocialSource[] LoadSocialSources()
		{
			return new SocialSource[0];
		}



		public event EventHandler IsLoadingChanged;

		public event EventHandler IsUpdatingChanged;

		public event EventHandler<ParameterEventArgs<SocialActivity>> SocialFeedLoaded;

		/// <summary>
		/// Each read builds fresh samples and puts the matching ones in FilteredLists, in place of
		/// what earlier reads put there.
		/// </summary>
		public ObservableCollection<ISocialActivityWrapper> Activities
		{
			get
			{
				var allActivities = BuildActivities();
				// Clearing first stops wrappers from earlier reads from piling up. The collections
				// themselves are kept, so bindings to them receive change notifications.
				foreach (var list in FilteredLists)
				{
					list.Activities.Clear();
				}
				foreach(var item in allActivities)
				{
					// An item goes into every list that accepts it. With these samples each item
					// matches exactly one list, so Facebook, Twitter and Blog each end up with
					// two.
					foreach (var list in FilteredLists)
					{
						if (list.IncludeInList(item.SocialActivity))
						{
							list.Activities.Add(item);
						}
					}
				}
				// The full set is returned, not only the items placed in lists.
				return allActivities;
			}
		}

		public Guid AdGacAppId
		{
			get { return Guid.Empty; }
		}

		public string AdUnitId
		{
			get { return string.Empty; }
		}

		public Visibility AdsVisibility
		{
			get { return Visibility.Visible; }
		}

		public bool BitlyEnabled
		{
			get { return true; }
		}

		public System.Windows.Visibility BitlyEnabledVisibility
		{
			// Follows BitlyEnabled, which is constant; the Facebook and Twitter visibility
			// properties use the same pattern.
			get { return BitlyEnabled.ToVisibility(); }
		}

		public bool CachedActivitiesLoaded
		{
			get { return true; }
		}

		/// <summary>
		/// Never assigned here; the trial-period properties below read its Testing value, so they
		/// throw while it is null.
		/// </summary>
		public ReaderConfiguration Configuration { get; set; }

		public bool FacebookEnabled
		{
			get { return true; }
		}

		public System.Windows.Visibility FacebookEnabledVisibility
		{
			get { return FacebookEnabled.ToVisibility(); }
		}

		public List<FilteredActivityList> FilteredLists
		{
			get
			{
				// The null check makes later reads return the same three lists in the same order:
				// Facebook, Twitter, Blog.
				if (filteredLists == null)
				{
					filteredLists = new List<FilteredActivityList>();
					var fbList = new FilteredActivityList{ListName = "Facebook"};

					var fbFilters = new Func<SocialActivity, bool>[]
					                	{
					                		act => act.FeedSource.Source == "Facebook",
					                	};
					fbList.Filters = new List<Func<SocialActivity, bool>>(fbFilters);

					filteredLists.Add(fbList);

					var twitterList = new FilteredActivityList { ListName = "Twitter" };

					var twitterFilters = new Func<SocialActivity, bool>[]
					                     	{
					                     		act => act.FeedSource.Source == "Twitter",
					                     	};
					twitterList.Filters = new List<Func<SocialActivity, bool>>(twitterFilters);

					filteredLists.Add(twitterList);

					var blogList = new FilteredActivityList { ListName = "Blog" };

					var blogFilters = new Func<SocialActivity, bool>[]
					                     	{
					                     		act => act.FeedSource.Source == "RSS" || act.FeedSource.Source == "Atom"
					                     	};
					blogList.Filters = new List<Func<SocialActivity, bool>>(blogFilters);

					filteredLists.Add(blogList);
				}
				return filteredLists;
			}
		}

		public DateTime FirstRun
		{
			// Re-read on each access, so this date and the expiry dates move forward with the
			// clock rather than staying fixed.
			get { return DateTime.Now; }
		}

		public DateTime FullFunctionalityTrialExpiresOn
		{
			get { return DateTime.Now.AddDays(3); }
		}

		public System.Windows.Visibility FullFunctionalityVisibility
		{
			get { return Visibility.Visible; }
		}

		public bool IsInFullFunctionalityMode
		{
			// Short-circuits: outside trial mode this is true without touching Configuration. In
			// trial mode it is true only when Testing is Full.
			get { return Utilities.IsInTrialMode() == false || IsInFullFunctionalityTrialPeriod; }
		}

		public bool IsInFullFunctionalityTrialPeriod
		{
			get { return Configuration.Testing == TestModeOptions.Full; }
		}

		public bool IsInLimitedFunctionalityMode
		{
			// Needs both trial mode and Testing set to Limited. For example, trial mode with Full
			// gives false here but true for IsInFullFunctionalityMode.
			get { return Utilities.IsInTrialMode() && IsInLimitedFunctionalityTrialPeriod; }
		}

		public bool IsInLimitedFunctionalityTrialPeriod
		{
			get { return Configuration.Testing == TestModeOptions.Limited; }
		}

		public bool IsInTrialExpiredMode
		{
			// With trial mode on, any Testing value other than Full or Limited makes this true.
			// With trial mode off it is false, and Configuration is not read.
			get { return Utilities.IsInTrialMode() && IsInTrialPeriod == false; }
		}

		public bool IsInTrialMode
		{
			get { return Utilities.IsInTrialMode(); }
		}

		public bool IsInTrialPeriod
		{
			get { return Configuration.Testing == TestModeOptions.Full || Configuration.Testing == TestModeOptions.Limited; }
		}

		public bool IsLoading
		{
			get { return true; }
		}

		public bool IsUpdating
		{
			get { return false; }
		}

		public Visibility LimitedFunctionalityVisibility
		{
			get { return Visibility.Visible; }
		}

		public int MaximumActivitiesToCache { get; set; }

		public Type SocialActivityType
		{
			get { return typeof(SocialActivity); }
		}

		public virtual Type SocialSourceType
		{
			get { return typeof(SocialSource); }
		}

		public DateTime TrialExpiresOn
		{
			get { return DateTime.Now.AddDays(3); }
		}

		public Visibility TrialPeriodOverVisibility
		{
			get { return Visibility.Visible; }
		}

		public bool TwitterEnabled
		{
			get { return true; }
		}

		public System.Windows.Visibility TwitterEnabledVisibility
		{
			get { return TwitterEnabled.ToVisibility(); }
		}

		public int UpdateThresholdInMilliseconds { get; set; }

		#endregion
	}
}
