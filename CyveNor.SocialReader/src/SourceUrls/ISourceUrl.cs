/*
 * Builds a source's download URL; the more flag selects a variant.
 */
namespace CyveNor.SocialReader.SourceUrls
{
    public interface ISourceUrl
    {
        string SourceDownloadUrl(SocialSource source, bool more);
    }
}
