/*
 * Chooses the Facebook download URL: the more or refresh link FacebookParser stored for the
 * source, or, when none is stored, a posts address built from source.Id.
 */
using System;
namespace CyveNor.SocialReader.SourceUrls
{
	public class FacebookSourceUrl : ISourceUrl
	{
		public string SourceDownloadUrl(SocialSource source, bool more)
		{
			string url;
			if (more)
			{
				url = ReaderSettings.Instance.RetrieveMoreLink(source);
			}
			else
			{
				url = ReaderSettings.Instance.RetrieveRefreshLink(source);
			}
			if (!String.IsNullOrEmpty(url))
			{
				return url;
			}
			return String.Format("https://graph.facebook.com/{0}/posts", source.Id);
		}
	}
}
