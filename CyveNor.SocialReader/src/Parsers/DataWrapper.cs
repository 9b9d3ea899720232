/*
 * Data contract for a response holding a message array under "data" and paging values under
 * "paging".
 */
namespace CyveNor.SocialReader.Parsers
{
  using System.Runtime.Serialization;

  [DataContract]
  public class DataWrapper
  {
    [DataMember(Name = "data")]
    public MessageData[] Data
    {
      get;
      set;
    }

    [DataMember(Name = "paging")]
    public PagingData Paging
    {
      get;
      set;
    }
  }
}
