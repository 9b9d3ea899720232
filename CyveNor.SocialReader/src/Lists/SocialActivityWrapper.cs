/*
 * Data contract that pairs a SocialActivity with three Visibility values. All four are serialized
 * together, and a view can bind to each one separately.
 */
namespace CyveNor.SocialReader.Lists
{
  using System.Runtime.Serialization;
  using System.Windows;

  [DataContract]
  public class SocialActivityWrapper : ISocialActivityWrapper
  {
    [DataMember]
    public Visibility FullFunctionalityVisibility
    {
      get;
      set;
    }

    [DataMember]
    public Visibility LimitedFunctionalityVisibility
    {
      get;
      set;
    }

    [DataMember]
    public SocialActivity SocialActivity
    {
      get;
      set;
    }

    [DataMember]
    public Visibility TrialModeOverVisibility
    {
      get;
      set;
    }
  }
}
