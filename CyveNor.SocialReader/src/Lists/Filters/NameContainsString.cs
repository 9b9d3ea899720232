using System.Windows.Markup;

namespace CyveNor.SocialReader.Lists.Filters
{
    /// <summary>
    /// Only include a SocialSource if its Name includes the value here (case sensitive)
    /// </summary>
    [ContentProperty("SearchString")]
    public class NameContainsString : BaseListFilter
    {
        public override bool IncludeInList(SocialActivity activity)
        {
            // A rejection by the base filter wins. The match is case-sensitive, and Name and
            // SearchString must be non-null.
            if (!base.IncludeInList(activity)) return false;

            return activity.FeedSource.Name.Contains(SearchString);
        }

        public string SearchString { get; set; }
    }
}
