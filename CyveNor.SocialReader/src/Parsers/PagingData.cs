/*
 * Data contract for paging values named "next" and "previous", kept as raw strings.
 */
namespace CyveNor.SocialReader.Parsers
{
  using System.Runtime.Serialization;

  [DataContract]
  public class PagingData
  {
    [DataMember(Name = "next")]
    public string Next
    {
      get;
      set;
    }

    [DataMember(Name = "previous")]
    public string Previous
    {
      get;
      set;
    }
  }
}
