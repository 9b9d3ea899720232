/*
 * Both classes use source.Id itself as the refresh URL and return null for "more", so these
 * sources never page.
 */
namespace CyveNor.SocialReader.SourceUrls
{
	public class TayyarSourceUrl : ISourceUrl
	{
		public string SourceDownloadUrl(SocialSource source, bool more)
		{
			if (more)
			{
				return null;
			}
			return source.Id;
		}
	}
	public class BreakingNewsTayyarSourceUrl : ISourceUrl
	{
		public string SourceDownloadUrl(SocialSource source, bool more)
		{
			if (more)
			{
				return null;
			}
			return source.Id;
		}
	}
}
