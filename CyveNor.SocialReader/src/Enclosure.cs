/*
 * Describes media or a link attached to an activity; all five properties are DataMembers, so
 * DataContract serialization keeps each one.
 */
using System;
using System.Runtime.Serialization;
using CyveNor.SocialReader;
namespace CyveNor.SocialReader
{
	[DataContract]
	public class Enclosure
	{
		[DataMember]
		public string Caption { get; set; }

		[DataMember]
		public string IconUrl { get; set; }

		[DataMember]
		public string ImageUrl { get; set; }

		[DataMember]
		public EnclosureOptions Type { get; set; }

		[DataMember]
		public string Url { get; set; }
	}
}
