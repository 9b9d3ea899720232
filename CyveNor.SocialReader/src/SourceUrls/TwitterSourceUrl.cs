/*
 * Builds the Twitter download URL. It uses a stored next link (for more results) or refresh link
 * from ReaderSettings when one is present. Otherwise it builds a new search URL with the source Id
 * URL-encoded as the query.
 */
using System.Web;
namespace CyveNor.SocialReader.SourceUrls
{
  public class TwitterSourceUrl : ISourceUrl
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

      if (!string.IsNullOrEmpty(url)) return url;

      return string.Format("http://search.twitter.com/search.atom?q={0}", HttpUtility.UrlEncode(source.Id));
    }
  }
}
