namespace CyveNor.SocialReader.Parsers
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  /// One Facebook post. Names match the JSON keys; "name" is the post's title.
  /// </summary>
  [DataContract]
  public class MessageData
  {
    /// <summary>
    /// Read from "created_time", as in "2011-04-15T18:12:33+0000", in local time. A missing or
    /// unreadable value gives the current time.
    /// </summary>
    public DateTime Created
    {
      get { return this.CreatedTime.ParseToDateTime() ?? DateTime.Now; }
    }

    [DataMember(Name = "created_time")]
    private string CreatedTime
    {
      get;
      set;
    }

    [DataMember(Name = "description")]
    public string Description
    {
      get;
      set;
    }

    [DataMember(Name = "icon")]
    public string Icon
    {
      get;
      set;
    }

    [DataMember(Name = "id")]
    public string Id
    {
      get;
      set;
    }

    [DataMember(Name = "link")]
    public string Link
    {
      get;
      set;
    }

    [DataMember(Name = "message")]
    public string Message
    {
      get;
      set;
    }

    [DataMember(Name = "picture")]
    public string Picture
    {
      get;
      set;
    }

    [DataMember(Name = "name")]
    public string Title
    {
      get;
      set;
    }

    [DataMember(Name = "type")]
    public string Type
    {
      get;
      set;
    }

    /// <summary>
    /// The post's link.
    /// </summary>
    public string Url
    {
      get { return this.Link; }
    }
  }
}
