/*
 * Base filter that admits any non-null activity; subclasses narrow it by overriding IncludeInList.
 */
namespace CyveNor.SocialReader.Lists.Filters
{
  public class BaseListFilter : IListFilter
  {
    public virtual bool IncludeInList(SocialActivity activity)
    {
      if (activity == null)
      {
        return false;
      }
      return true;
    }
  }
}
