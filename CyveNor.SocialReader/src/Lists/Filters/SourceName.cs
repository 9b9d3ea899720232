/*
 * Filters activities by the Name of their feed source, matching it exactly against a list of
 * names. The list can be filled from markup as content, or set to a single value through Name.
 */
namespace CyveNor.SocialReader.Lists.Filters
{
  using System.Collections.Generic;
  using System.Windows.Markup;

  [ContentProperty("Names")]
  public class SourceName : BaseListFilter
  {
    public SourceName()
    {
      this.Names = new List<string>();
    }

    public override bool IncludeInList(SocialActivity activity)
    {
      if (base.IncludeInList(activity))
      {
        // A null or empty Names list rejects every activity; it does not admit all of them.
        if (this.Names != null && this.Names.Count > 0)
        {
          foreach (string name in Names)
          {
            if (activity.FeedSource.Name == name)
            {
              return true;
            }
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Setting Name replaces the whole list with that one entry, and does nothing when Names is
    /// null.
    /// </summary>
    public string Name
    {
      get { return this.Names != null && this.Names.Count > 0 ? this.Names[0] : null; }
      set
      {
        if (this.Names != null)
        {
          this.Names.Clear();
          this.Names.Add(value);
        }
      }
    }

    public List<string> Names
    {
      get;
      set;
    }
  }
}
