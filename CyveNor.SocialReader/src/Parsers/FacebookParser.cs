/*
 * Reads a JSON page of posts and projects each one into a TSocialActivity with at most one
 * enclosure. It stores the page's next and previous links in ReaderSettings, where
 * FacebookSourceUrl reads them back for the following request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web;
using CyveNor.SocialReader;
namespace CyveNor.SocialReader.Parsers
{
	public class FacebookParser<TSocialActivity> : BaseParser where TSocialActivity : SocialActivity, new()
	{
		/// <summary>
		/// The post types video, link and photo each give one enclosure of the matching kind; any
		/// other type gives an empty array.
		/// </summary>
		static Enclosure[] BuildLinks(MessageData msg)
		{
			var enclosures = new List<Enclosure>();
			switch (msg.Type)
			{
				case "video":
					{
						var enclosure = new Enclosure
											{
												Url = msg.Link,
												IconUrl = msg.Icon,
												Caption = msg.Description,
												ImageUrl = ExtractUrl(msg.Picture),
												Type = EnclosureOptions.Video
											};
						enclosures.Add(enclosure);
					}
					break;
				case "link":
					{
						var enclosure = new Enclosure
											{
												Url = msg.Link,
												IconUrl = msg.Icon,
												Caption = msg.Description,
												ImageUrl = ExtractUrl(msg.Picture),
												Type = EnclosureOptions.Link
											};
						enclosures.Add(enclosure);
					}
					break;
				case "photo":
					{
						var enclosure = new Enclosure
											{
												Url = msg.Link,
												IconUrl = msg.Icon,
												Caption = msg.Description,
												ImageUrl = ExtractUrl(msg.Picture),
												Type = EnclosureOptions.Image
											};
						enclosures.Add(enclosure);
					}
					break;
			}
			return enclosures.ToArray();
		}

		/// <summary>
		/// Returns the URL-decoded value after a "url" token in the query string. For example,
		/// "p?w=90&amp;url=a%2Fb.jpg" splits into "p?w", "90", "url" and "a%2Fb.jpg", giving
		/// "a/b.jpg". Without that token the picture string is returned unchanged.
		/// </summary>
		static string ExtractUrl(string picture)
		{
			if (String.IsNullOrEmpty(picture))
			{
				return null;
			}
			var nameValueParts = picture.Split(new [] { '=', '&' });
			for (int i = 0; i < nameValueParts.Length; i++)
			{
				if (nameValueParts[i] == "url")
				{
					var url = nameValueParts[i + 1];
					return HttpUtility.UrlDecode(url);
				}
			}
			return picture;
		}

		public override IEnumerable<SocialActivity> Parse(SocialSource source, Stream activityStream)
		{
			var ser = new DataContractJsonSerializer(typeof(DataWrapper));
			var wrapper = ser.ReadObject(activityStream) as DataWrapper;
			// An empty page returns early, so the stored paging links are left as they were.
			if (wrapper == null || wrapper.Data == null || wrapper.Data.Length == 0)
			{
				return new SocialActivity[0];
			}
			// Next serves a "more" request and Previous serves a refresh; see FacebookSourceUrl.
			ReaderSettings.Instance.WriteMoreLink(source, wrapper.Paging.Next);
			ReaderSettings.Instance.WriteRefreshLink(source, wrapper.Paging.Previous);
			return (from msg in wrapper.Data
					select new TSocialActivity
					{
						Id = msg.Id, 
						Title = msg.Title,
						Description = msg.Message,
						Url = msg.Url,
						TimeStamp = msg.Created,
						Enclosures = BuildLinks(msg)
					}).OfType<SocialActivity>();
		}
	}
}
