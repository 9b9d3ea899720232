/*
 * Parses an Atom stream into SocialActivity items, one per entry element. Each item takes its id,
 * the href of its link, its title, its content and its updated time. Missing elements go through
 * the Utilities safe readers, and bad dates go through SafeParse. The whole stream is loaded at
 * once, but items are built only when the result is enumerated, and again on each enumeration.
 */
namespace CyveNor.SocialReader.Parsers
{
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Xml.Linq;

  public class AtomParser<TSocialActivity> : BaseParser where TSocialActivity : SocialActivity, new()
  {
    public override IEnumerable<SocialActivity> Parse(SocialSource source, Stream activityStream)
    {
      XElement root = XElement.Load(activityStream);
      var ns = XNamespace.Get("http://www.w3.org/2005/Atom");

      var activities = from entry in root.Descendants(ns.GetName("entry"))
                       let title = Utilities.SafeElementValue(entry, ns.GetName("title"))
                       let content = Utilities.SafeElementValue(entry, ns.GetName("content"))
                       select new SocialActivity
                       {
                         Id = Utilities.SafeElementValue(entry, ns.GetName("id")),
                         Url = Utilities.SafeAttributeValue(entry.Element(ns.GetName("link")), "href"),
                         Title = title,
                         Description = content,
                         TimeStamp = SafeParse(Utilities.SafeElementValue(entry, ns.GetName("updated")))
                       };

      return activities;
    }
  }
}
