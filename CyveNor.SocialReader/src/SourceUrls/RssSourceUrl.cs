namespace CyveNor.SocialReader.SourceUrls
{
    /// <summary>
    /// Returns the Id of the source as the source url
    /// </summary>
    public class RssSourceUrl : ISourceUrl
    {
        public string SourceDownloadUrl(SocialSource source, bool more)
        {
            // RSS has no further pages, so asking for more gives null. Otherwise the Id is the
            // address.
            if (more) return null;
            return source.Id;
        }
    }
}
