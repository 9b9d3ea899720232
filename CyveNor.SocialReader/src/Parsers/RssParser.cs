/*
 * Reads an RSS document into activities. Each item element under the root becomes a SocialActivity
 * with its guid, link, title, description, publication date, author and enclosures. Sources
 * flagged as Arabic get a marker tag prepended to their title and description. Enclosures are kept
 * only if they have a URL and a recognized image or video MIME type.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;

#endregion

namespace CyveNor.SocialReader.Parsers
{
    public class RssParser<TSocialActivity> : BaseParser where TSocialActivity : SocialActivity, new()
    {
        /// <summary>
        /// Matches any tag lazily, spanning newlines, so each match is exactly one tag.
        /// </summary>
        private static readonly Regex TagFinder = new Regex("<(.|\n)+?>", RegexOptions.IgnoreCase);
        /// <summary>
        /// Marker prepended to the text of Arabic sources.
        /// </summary>
        private static string IsArabicTag = "<IsArabic>true</IsArabic>";

        private int textLength;
        private bool moreAdded;
        private bool isVeryFirst;

        private int maxTextLength;

        /// <summary>
        /// Returns the text from the opening tag at match through the first later tag equal to
        /// closingTag, compared exactly. For "&lt;b&gt;x&lt;/b&gt;" with match "&lt;b&gt;" and
        /// closingTag "&lt;/b&gt;", the closing match sits at 4 with length 4, so the whole string
        /// is returned.
        /// </summary>
        private string ExtractTagContent(string itemText, Match match, string closingTag)
        {
            Regex matcher = TagFinder;
            Match endMatch = matcher.Match(itemText, match.Index + 1);
            while (endMatch.Value != closingTag)
                endMatch = matcher.Match(itemText, endMatch.Index + 1);

            int start = match.Index;
            int end = endMatch.Index + endMatch.Length;

            return itemText.Substring(start, end - start);
        }

        public override IEnumerable<SocialActivity> Parse(SocialSource source, Stream activityStream)
        {
            string isArabic = string.Empty;

            if(source.IsArabic)
            {
                isArabic = IsArabicTag;
            }

            XElement root = XElement.Load(activityStream);

            // Empty namespace, so only unqualified item, title and other element names match.
            XNamespace ns = XNamespace.Get("");

            // Deferred query: items are found at any depth under the root, and activities are
            // built anew each time the result is enumerated.
            var itemCollection = from entry in root.Descendants(ns.GetName("item"))
                                 let title = Utilities.SafeElementValue(entry, ns.GetName("title"))
                                 let description = isArabic + Utilities.SafeElementValue(entry, ns.GetName("description"))
                                 let timeStamp = Utilities.SafeElementValue(entry, ns.GetName("pubDate"))
                                 select new SocialActivity
                                 {
                                     Id = Utilities.SafeElementValue(entry, ns.GetName("guid")),
                                     Url = Utilities.SafeElementValue(entry, ns.GetName("link")),
                                     Title = string.IsNullOrEmpty(title) ? description : isArabic + title,
                                     Description = description,
                                     TimeStamp = BaseParser.SafeParse(timeStamp),
                                     Author = Utilities.SafeElementValue(entry, ns.GetName("author")),
                                     Enclosures = ParseEnclosures(entry)
                                 };

            return itemCollection;
        }

        private static Enclosure[] ParseEnclosures(XElement entry)
        {
            // Link enclosures are never produced here; only Image and Video pass.
            return (from enc in entry.Elements("enclosure")
                    let type = ParseEnclosureType(Utilities.SafeAttributeValue(enc, "type"))
                    let url = Utilities.SafeAttributeValue(enc, "url")
                    where !string.IsNullOrEmpty(url) && type != EnclosureOptions.None
                    select new Enclosure
                    {
                        Type = type,
                        Url = url,
                    }).ToArray();
        }

        private static EnclosureOptions ParseEnclosureType(string type)
        {
            // Lowercased first, so "IMAGE/PNG" maps to Image; gif and other types yield None and
            // are dropped.
            switch (type.ToLower())
            {
                case "image/jpeg":
                case "image/jpg":
                case "image/bmp":
                case "image/png":
                    return EnclosureOptions.Image;

                case "video/mpeg":
                case "video/mp4":
                case "video/wmv":
                case "video/x-ms-wmv":
                    return EnclosureOptions.Video;

                default:
                    return EnclosureOptions.None;
            }
        }
    }
}
