/*
 * Filters activities by the Source value of their feed source, matching it exactly against a list
 * of types. The list can be filled from markup as content, or set to a single value through Type.
 */
namespace CyveNor.SocialReader.Lists.Filters
{
  using System.Collections.Generic;
  using System.Windows.Markup;

  [ContentProperty("Types")]
  public class SourceType : BaseListFilter
  {
    public SourceType()
    {
      this.Types = new List<string>();
    }

    public override bool IncludeInList(SocialActivity activity)
    {
      if (base.IncludeInList(activity))
      {
        // A null or empty Types list rejects every activity; it does not admit all of them.
        if (this.Types != null && this.Types.Count > 0)
        {
          foreach (string type in Types)
          {
            if (activity.FeedSource.Source == type)
            {
              return true;
            }
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Setting Type replaces the whole list with that one entry, and does nothing when Types is
    /// null.
    /// </summary>
    public string Type
    {
      get { return this.Types != null && this.Types.Count > 0 ? this.Types[0] : null; }
      set
      {
        if (this.Types != null)
        {
          this.Types.Clear();
          this.Types.Add(value);
        }
      }
    }

    public List<string> Types
    {
      get;
      set;
    }
  }
}
