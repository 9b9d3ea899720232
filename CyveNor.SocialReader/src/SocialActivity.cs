/*
 * A serializable feed item that carries its data-contract fields plus computed view properties:
 * read-state visibilities, title visibility, image and video enclosure subsets, and a logo path
 * picked from the source type. Setting Read raises change notifications for Read and both
 * visibilities derived from it, so bound views refresh together. ShortenedUrl falls back to Url
 * when no shortened value is stored.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using CyveNor.BaseClasses;

namespace CyveNor.SocialReader
{
    /// <summary>
    /// Generic social activity
    /// </summary>
    [DataContract]
    public class SocialActivity : NotifyBase
    {
        /// <summary>
        /// Component paths inside the CyveNor.SocialReader assembly, returned by SourceImage by
        /// source type.
        /// </summary>
        private const string BlogSourceLogoUrl = "/CyveNor.SocialReader;component/Images/rss_logo.png";
        private const string FacebookSourceLogoUrl = "/CyveNor.SocialReader;component/Images/facebook_logo.png";
        private const string TwitterSourceLogoUrl = "/CyveNor.SocialReader;component/Images/twitter_logo.png";
        private bool read;
        private string shortenedUrl;

        /// <summary>
        /// Creates a new SocialActivity object.
        /// </summary>
        public SocialActivity() { }

        [DataMember]
        public string Author { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Enclosure[] Enclosures { get; set; }

        /// <summary>
        /// The source feed that this social activity came from
        /// </summary>
        [DataMember]
        public SocialSource FeedSource { get; set; }

        /// <summary>
        /// Reads the backing field, not ShortenedUrl, because that getter falls back to Url and
        /// would look non-empty whenever Url is set.
        /// </summary>
        public bool HasShortenedUrl { get { return !string.IsNullOrEmpty(shortenedUrl); } }

        /// <summary>
        /// Unique ID
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        public Enclosure[] ImageEnclosures
        {
            get
            {
                // Yields null, not an empty array, when Enclosures is null, so callers must check
                // for null.
                return Enclosures != null ? Enclosures.Where(enc => enc.Type == EnclosureOptions.Image).ToArray() : null;
            }
        }

        public Visibility ImageEnclosuresVisibility
        {
            get
            {
                // Visible only when at least one enclosure is an image; for example, enclosures
                // holding only a video give Collapsed, and so does a null array.
                return
                    Enclosures == null
                        ? Visibility.Collapsed
                        : Enclosures.Where(enc => enc.Type == EnclosureOptions.Image).FirstOrDefault() != null
                              ? Visibility.Visible
                              : Visibility.Collapsed;
            }
        }

        [IgnoreDataMember]
        public Visibility NotReadVisibility { get { return Read.ToNotVisibility(); } }

        [DataMember]
        public bool Read
        {
            get { return read; }
            set
            {
                // Compares through the getter, so assigning the current value raises no
                // notifications.
                if (Read != value)
                {
                    read = value;
                    // ReadVisibility and NotReadVisibility are computed from Read and store
                    // nothing, so their change events must be raised here for bindings to update.
                    RaisePropertyChanged(() => Read);
                    RaisePropertyChanged(() => ReadVisibility);
                    RaisePropertyChanged(() => NotReadVisibility);
                }
            }
        }

        [IgnoreDataMember]
        public Visibility ReadVisibility { get { return Read.ToVisibility(); } }

        /// <summary>
        /// URL, possibly shortened
        /// </summary>
        [DataMember]
        public string ShortenedUrl
        {
            get
            {
                // For example, with no shortened value and Url "x" this returns "x"; setting an
                // empty string restores that fallback.
                return !string.IsNullOrEmpty(shortenedUrl) ? shortenedUrl : Url;
            }
            set { shortenedUrl = value; }
        }

        public virtual string SourceImage
        {
            get
            {
                // FeedSource must be non-null here. Matching is case-sensitive, and any unlisted
                // source name, Facebook included, gets the Facebook logo.
                switch (FeedSource.Source)
                {
                    case "RSS":
                    case "Tayyar":
                    case "Atom":
                        return BlogSourceLogoUrl;
                    case "Twitter":
                        return TwitterSourceLogoUrl;
                    default:
                        return FacebookSourceLogoUrl;
                }
            }
        }

        [DataMember]
        public System.DateTime TimeStamp { get; set; }

        [DataMember]
        public string Title { get; set; }
       
        /// <summary>
        /// Depends only on whether Title is null or empty.
        /// </summary>
        public Visibility TitleVisibility { get { return string.IsNullOrEmpty(Title).ToNotVisibility(); } }

        /// <summary>
        /// URL for this activity
        /// </summary>
        [DataMember]
        public string Url { get; set; }

        public Enclosure[] VideoEnclosures
        {
            get
            {
                // Like ImageEnclosures, this is null when Enclosures is null, and empty when no
                // enclosure is a video.
                return Enclosures != null ? Enclosures.Where(enc => enc.Type == EnclosureOptions.Video).ToArray() : null;
            }
        }

        public Visibility VideoEnclosuresVisibility
        {
            get
            {
                return
                    Enclosures == null
                        ? Visibility.Collapsed
                        : Enclosures.Where(enc => enc.Type == EnclosureOptions.Video).FirstOrDefault() != null
                              ? Visibility.Visible
                              : Visibility.Collapsed;
            }
        }
    }
}
