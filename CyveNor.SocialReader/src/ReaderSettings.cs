using System;
using System.Collections.Generic;
using CyveNor.Settings;

namespace CyveNor.SocialReader
{
    /// <summary>
    /// Settings kept by the reader: the paging links of each source, the first-run date, and the
    /// cached posts and saved sources, which are written to their own files.
    /// </summary>
    public class ReaderSettings : ApplicationSettings
    {
        /// <summary>
        /// A source's link keys end with its type and id, as in
        /// "ReaderSettings_MoreLink_Twitter_#wp7", so two sources of different types never share
        /// a link.
        /// </summary>
        private const string ReaderSettingsKeyPrefix = "ReaderSettings_";
        private const string MoreLinkKeyPrefix = ReaderSettingsKeyPrefix + "MoreLink_";
        private const string RefreshLinkKeyPrefix = ReaderSettingsKeyPrefix + "RefreshLink_";
        private const string FirstRunKey = ReaderSettingsKeyPrefix + "FirstRun";
        private const string ActivitiesFileName = "ReaderActivities.json";
        private const string SocialSourcesFileName = "ReaderSocialSources.json";

        static ReaderSettings()
        {
            ReaderSettings.Instance = new ReaderSettings();
        }

        public static ReaderSettings Instance { get; private set; }

        private static string SourceKey(SocialSource source)
        {
            return source.Source + "_" + source.Id;
        }

        /// <summary>
        /// Returns default(DateTime) until WriteFirstRun has been called once.
        /// </summary>
        public DateTime RetrieveFirstRun()
        {
            return RetrieveSetting<DateTime>(FirstRunKey);
        }

        public void WriteFirstRun(DateTime firstRun)
        {
            WriteSetting(FirstRunKey, firstRun);
        }

        /// <summary>
        /// The link that gives the next, older page of the source, or null when none was stored.
        /// </summary>
        public string RetrieveMoreLink(SocialSource source)
        {
            return RetrieveSetting<string>(MoreLinkKeyPrefix + SourceKey(source));
        }

        public void WriteMoreLink(SocialSource source, string moreLink)
        {
            WriteSetting(MoreLinkKeyPrefix + SourceKey(source), moreLink);
        }

        /// <summary>
        /// The link that gives the posts newer than the last download, or null when none was
        /// stored.
        /// </summary>
        public string RetrieveRefreshLink(SocialSource source)
        {
            return RetrieveSetting<string>(RefreshLinkKeyPrefix + SourceKey(source));
        }

        public void WriteRefreshLink(SocialSource source, string refreshLink)
        {
            WriteSetting(RefreshLinkKeyPrefix + SourceKey(source), refreshLink);
        }

        /// <summary>
        /// Null when nothing was cached or the file cannot be read. The known types name the
        /// activity and source classes the app derives.
        /// </summary>
        public SocialActivity[] RetrieveActivities(IEnumerable<Type> knownTypes)
        {
            return LoadFromDisk<SocialActivity[]>(ActivitiesFileName, knownTypes);
        }

        public bool WriteActivities(SocialActivity[] activities, IEnumerable<Type> knownTypes)
        {
            return CacheToDisk(activities, ActivitiesFileName, knownTypes);
        }

        /// <summary>
        /// Null when no sources were saved or the file cannot be read.
        /// </summary>
        public SocialSource[] RetrieveSocialSources(IEnumerable<Type> knownTypes)
        {
            return LoadFromDisk<SocialSource[]>(SocialSourcesFileName, knownTypes);
        }

        public bool WriteSocialSources(SocialSource[] sources, IEnumerable<Type> knownTypes)
        {
            return CacheToDisk(sources, SocialSourcesFileName, knownTypes);
        }
    }
}
