/*
 * Turns an XML stream into activities, one per item element. When the source is marked Arabic, the
 * IsArabic tag is put in front of each title and description. Items without a pubDate take their
 * time from an "HH:MM" prefix on the title, and that prefix is cut from the title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
namespace CyveNor.SocialReader.Parsers
{
	public class BreakingNewsTayyarParser<TSocialActivity> : BaseParser where TSocialActivity : SocialActivity, new()
	{
		static string IsArabicTag = @"<IsArabic>true</IsArabic>";
		public override IEnumerable<SocialActivity> Parse(SocialSource source, Stream activityStream)
		{
			string isArabic = string.Empty;
			if (source.IsArabic)
				isArabic = IsArabicTag;

			// Today's UTC date with no time part; GetPartialDate adds the hours and minutes from
			// the title to it.
			DateTime dateNow = DateTime.UtcNow.Date;

			XElement xmlDoc = XElement.Load(activityStream);
			XNamespace ns = XNamespace.Get("");

			var query = from entry in xmlDoc.Descendants(ns.GetName("item"))
						let title = Utilities.SafeElementValue(entry, ns.GetName("title"))
						let desc = isArabic + Utilities.SafeElementValue(entry, ns.GetName("description"))
						let timeStamp = Utilities.SafeElementValue(entry, ns.GetName("pubDate"))
						select new SocialActivity()
						{
							Id = Utilities.SafeElementValue(entry, ns.GetName("guid")),
							Url = Utilities.SafeElementValue(entry, ns.GetName("link")),
							Title = isArabic + ((timeStamp.Length == 0 && title.Length >= 5) ? title.Substring(5) : title),
							Description = desc,
							TimeStamp = SafeParse(GetPartialDate(dateNow, timeStamp, title))
						};
			
			// The XML is loaded at once, but the query is deferred: activities are built only when
			// the result is enumerated.
			return query;
		}

		static string GetPartialDate(DateTime now, string timeStamp, string title)
		{
			if (timeStamp.Length == 0)
			{
				try
				{
					// Takes hours from title characters 0–1 and minutes from 3–4. For example,
					// "14:30 Storm" gives today at 14:30, and Substring(5) in Parse leaves "
					// Storm". Short or non-numeric titles fall to the catch, which uses the
					// current UTC time.
					return
						now.Date.Add(new TimeSpan(Convert.ToInt16(title.Substring(0, 2)),
													Convert.ToInt16(title.Substring(3, 2)), 0)).ToString();
				}
				catch (Exception)
				{
					return DateTime.UtcNow.ToString();
				}
			}
			return timeStamp;
		}
	}
}
