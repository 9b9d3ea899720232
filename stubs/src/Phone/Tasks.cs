// Stand-in for the Windows Phone 7 host: the phone shell's launchers and tasks (a device). Show records
// what was asked, where a test or the example can read it; nothing is launched.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public abstract class ShellTask
    {
        private static readonly List<ShellTask> shown = new List<ShellTask>();

        /// <summary>Host side: every task shown so far, oldest first.</summary>
        public static IList<ShellTask> Shown { get { return shown; } }

        public void Show() { lock (shown) shown.Add(this); }
    }

    public class EmailComposeTask : ShellTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public class WebBrowserTask : ShellTask
    {
        public string URL { get; set; }
    }

    public class MediaPlayerLauncher : ShellTask
    {
        public Uri Media { get; set; }
    }

    public enum MarketplaceContentType { Applications = 1, Music = 2 }

    public class MarketplaceDetailTask : ShellTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
    }

    public class MarketplaceReviewTask : ShellTask
    {
    }
}
