/*
 * Pairs a named set of predicates with a collection that callers fill with the activities those
 * predicates accept. An activity is accepted when any one predicate returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CyveNor.SocialReader.Lists;
using CyveNor.SocialReader.Lists.Filters;
namespace CyveNor.SocialReader.Lists
{
	public class FilteredActivityList
	{
		/// <summary>
		/// Readonly, so the same collection instance lasts for the life of the list; callers clear
		/// and refill it instead of replacing it.
		/// </summary>
		readonly ObservableCollection<ISocialActivityWrapper> activities;

		public ObservableCollection<ISocialActivityWrapper> Activities
		{
			get { return activities; }
		}

		public List<Func<SocialActivity, bool>> Filters { get; set; }
		public string ListName { get; set; }

		public FilteredActivityList()
		{
			activities = new ObservableCollection<ISocialActivityWrapper>();
			Filters = new List<Func<SocialActivity, bool>>();
		}

		public FilteredActivityList(IReaderList filterDefinition)
			: this()
		{
			ListName = filterDefinition.ListName;
			// Runs after this(), so Filters already exists. Each definition filter's IncludeInList
			// method becomes one delegate.
			Filters.AddRange(filterDefinition.Filters.Select(f => (Func<SocialActivity, bool>)f.IncludeInList));
		}

		/// <summary>
		/// Returns false when Filters is empty.
		/// </summary>
		public virtual bool IncludeInList(SocialActivity activity)
		{
			foreach (var filter in Filters)
			{
				if (filter(activity))
				{
					return true;
				}
			}
			return false;
		}
	}
}
