/*
 * Serializable description of one feed source. Id is used as the feed address by AtomSourceUrl and
 * as the search query by TwitterSourceUrl. Source holds the value that SourceType filters on, and
 * Name holds the value that SourceName filters on.
 */
namespace CyveNor.SocialReader
{
  using System;
  using System.Runtime.Serialization;

  [DataContract]
  public class SocialSource
  {
    public SocialSource()
    {
      // New sources start enabled.
      this.Status = true; // Default to enabled
    }

    [DataMember]
    public string Id
    {
      get;
      set;
    }

    [DataMember]
    public string Name
    {
      get;
      set;
    }

    [DataMember]
    public bool OnDemand
    {
      get;
      set;
    }

    [DataMember]
    public string Source
    {
      get;
      set;
    }

    [DataMember]
    public bool Status
    {
      get;
      set;
    }

    /// <summary>
    /// For example, Name "News" gives "News Feed".
    /// </summary>
    public string FeedName
    {
      get { return this.Name + " Feed"; }
    }

    /// <summary>
    /// StatusString is also a DataMember. Under the default alphabetical member order it is read
    /// after Status, so its text decides the loaded state. Any value other than "Enabled" (in any
    /// case), null included, disables the source.
    /// </summary>
    [DataMember]
    public string StatusString
    {
      get { return this.Status ? "Enabled" : "Disabled"; }
      set
      {
        if (!string.IsNullOrEmpty(value) && string.Compare(value, "Enabled", StringComparison.CurrentCultureIgnoreCase) == 0)
        {
          this.Status = true;
        }
        else
        {
          this.Status = false;
        }
      }
    }

    [DataMember]
    public bool IsArabic
    {
      get;
      set;
    }

    [DataMember]
    public bool OrderById
    {
      get;
      set;
    }
  }
}
