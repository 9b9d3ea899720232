/*
 * Atom sources download from the address held in Id, and a request for more pages gets null.
 */
namespace CyveNor.SocialReader.SourceUrls
{
  public class AtomSourceUrl : ISourceUrl
  {
    public string SourceDownloadUrl(SocialSource source, bool more)
    {
      if (more) return null;
      return source.Id;
    }
  }
}
