/*
 * Data contract that reads a like count from the member named "count".
 */
namespace CyveNor.SocialReader.Parsers
{
  using System.Runtime.Serialization;

  [DataContract]
  public class LikesData
  {
    [DataMember(Name = "count")]
    public int Count
    {
      get;
      set;
    }
  }
}
