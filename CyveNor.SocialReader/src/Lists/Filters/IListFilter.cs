/*
 * Predicate deciding whether an activity belongs in a list.
 */
namespace CyveNor.SocialReader.Lists.Filters
{
    public interface IListFilter
    {
        bool IncludeInList(SocialActivity activity);
    }
}
