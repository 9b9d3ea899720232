/*
 * Parses an item stream with no XML namespace into SocialActivity items. Each item takes its guid,
 * link, title, description, pubDate and author. For Arabic sources, a marker tag is put in front
 * of both title and description. When pubDate is empty, the time comes from the start of the title
 * and is added to today's UTC date.
 */
namespace CyveNor.SocialReader.Parsers
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Xml.Linq;

  public class TayyarParser<TSocialActivity> : BaseParser where TSocialActivity : SocialActivity, new()
  {
    /// <summary>
    /// This marker is put as plain text in front of the title and description of Arabic sources;
    /// this parser never reads it back.
    /// </summary>
    static string isArabicTag = @"<IsArabic>true</IsArabic>";

    public override IEnumerable<SocialActivity> Parse(SocialSource source, Stream activityStream)
    {
      string isArabic = string.Empty;
      if (source.IsArabic)
      {
        isArabic = isArabicTag;
      }

      // Today's date is taken once, so every undated item is measured against the same day.
      DateTime dateNow = DateTime.UtcNow.Date;
      XElement root = XElement.Load(activityStream);
      var ns = XNamespace.Get("");

      var activities = from item in root.Descendants(ns.GetName("item"))
                       let title = Utilities.SafeElementValue(item, ns.GetName("title"))
                       let description = isArabic + Utilities.SafeElementValue(item, ns.GetName("description"))
                       let timeStamp = Utilities.SafeElementValue(item, ns.GetName("pubDate"))
                       select new SocialActivity
                       {
                         Id = Utilities.SafeElementValue(item, ns.GetName("guid")),
                         Url = Utilities.SafeElementValue(item, ns.GetName("link")),
                         Title = isArabic + title,
                         Description = description,
                         TimeStamp = SafeParse(GetPartialDate(dateNow, timeStamp, title)),
                         Author = Utilities.SafeElementValue(item, ns.GetName("author"))
                       };

      return activities;
    }

    private static string GetPartialDate(DateTime now, string timeStamp, string title)
    {
      string result;

      // For example, an empty pubDate with the title "14:30 News" takes hours 14 from characters
      // 0–1 and minutes 30 from characters 3–4. That gives today's UTC date at 14:30, which is
      // formatted and then parsed again by SafeParse. A short or non-numeric title falls into the
      // catch and uses the current UTC time instead.
      if (timeStamp.Length.Equals(0))
      {
        try
        {
          DateTime tStamp = now.Add(new TimeSpan(Convert.ToInt16(title.Substring(0, 2)), Convert.ToInt16(title.Substring(3, 2)), 0));
          result = tStamp.ToString();
        }
        catch (Exception)
        {
          result = DateTime.UtcNow.ToString();
        }
      }
      else
      {
        result = timeStamp;
      }

      return result;
    }
  }
}
