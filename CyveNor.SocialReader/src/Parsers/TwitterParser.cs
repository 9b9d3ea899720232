/*
 * Parses a Twitter search Atom stream. First it stores the feed's refresh and next links in
 * ReaderSettings for the source; TwitterSourceUrl reads these back to fetch newer or older
 * results. Then it turns each entry into a TSocialActivity with its id, link, published time, an
 * @-prefixed author handle and decoded plain-text content. The links are stored as soon as Parse
 * runs, but entries are built only when the result is enumerated.
 */
namespace CyveNor.SocialReader.Parsers
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Xml.Linq;
  using System.Web;

  public class TwitterParser<TSocialActivity> : BaseParser where TSocialActivity : SocialActivity, new()
  {
    public override IEnumerable<SocialActivity> Parse(SocialSource source, Stream activityStream)
    {
      XElement root = XElement.Load(activityStream);
      var ns = XNamespace.Get("http://www.w3.org/2005/Atom");

      // ToArray takes a snapshot of every link in the document, entry links included; only the rel
      // values "refresh" and "next" lead to any action.
      foreach (XElement link in root.Descendants(ns.GetName("link")).ToArray())
      {
        string linkRel = Utilities.SafeAttributeValue(link, "rel");

        if (linkRel != null)
        {
          switch (linkRel)
          {
            case "refresh":
              string refreshLink = Utilities.SafeAttributeValue(link, "href");
              ReaderSettings.Instance.WriteRefreshLink(source, refreshLink);
              // Here continue and break both move on to the next link, because the switch is the
              // last statement in the loop.
              continue;
            case "next":
              string moreLink = Utilities.SafeAttributeValue(link, "href");
              ReaderSettings.Instance.WriteMoreLink(source, moreLink);
              break;
          }
        }
      }

      // After the refresh and next links are stored, each entry becomes a post.
      return (from entry in root.Descendants(ns.GetName("entry"))
              select new TSocialActivity
              {
                Id = Utilities.SafeElementValue(entry, ns.GetName("id")),
                Url = Utilities.SafeAttributeValue(entry.Element(ns.GetName("link")), "href"),
                TimeStamp = SafeParse(Utilities.SafeElementValue(entry, ns.GetName("published"))),
                Author = TwitterAuthorFromAuthorString(Utilities.SafeElementValue(entry.Element(ns.GetName("author")), ns.GetName("name"))),
                Description = TwitterContentDecode(Utilities.SafeElementValue(entry, ns.GetName("content")))
              }).OfType<SocialActivity>();
    }

    private static string TwitterAuthorFromAuthorString(string authorString)
    {
      if (string.IsNullOrEmpty(authorString)) return null;  // If nothing there, just return null

      int spaceLocation = authorString.IndexOf(" ");  // Author name and description are delimited with a space

      if (spaceLocation > -1)
      {
        return "@" + authorString.Substring(0, spaceLocation);
      }

      return "@" + authorString;
    }

    private static string TwitterContentDecode(string content)
    {
      content = HttpUtility.HtmlDecode(content);
      // "&apos;" is still replaced after HtmlDecode, in case it is left undecoded.
      content = content.Replace("&apos;", "'");

      // Decoding runs first, so entity-encoded tags become real markup before StripMarkup runs.
      return Utilities.StripMarkup(content);
    }
  }
}
