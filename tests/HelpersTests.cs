// App services and helpers (jobs 12, 16-19): tile refresh, app and device information from the
// manifest beside the app, launchers, the exception log, and the helpers' rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyveNor.ApplicationServices;
using CyveNor.SocialReader;
using CyveNor.Tests.FrameworkPages;
using Microsoft.Phone.Info;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Xunit;

namespace CyveNor.Tests
{
    public class HelpersTests
    {
        private const string ProductId = "5b2f9a3e-8c41-4d7a-9e6b-2f0c1d3a4b5c";

        /// <summary>
        /// Copies the shell tasks recorded after the first count entries. The list's lock is held
        /// so the copy sees a stable list.
        /// </summary>
        private static List<ShellTask> ShownSince(int count)
        {
            lock (ShellTask.Shown) return ShellTask.Shown.Skip(count).ToList();
        }

        [Fact]
        public void TileRefreshStartsAScheduleWithTheParsedIntervalAndNoneWithoutRecurrence()
        {
            // An empty Recurrence must start no schedule; "everyweek" must parse to
            // UpdateInterval.EveryWeek.
            var none = new RefreshApplicationIconService { ApplicationTileUrl = "http://127.0.0.1/none.png", Recurrence = "" };
            var weekly = new RefreshApplicationIconService { ApplicationTileUrl = "http://127.0.0.1/tile.png", Recurrence = "everyweek" };
            Func<string, ShellTileSchedule> started = url =>
            {
                lock (ShellTileSchedule.Started) return ShellTileSchedule.Started.FirstOrDefault(s => s.RemoteImageUri.OriginalString == url);
            };
            // The services are added as lifetime objects so that App.Start starts them. They are
            // removed in finally so that later starts in the shared host do not start them again.
            TestHost.App.ApplicationLifetimeObjects.Add(none);
            TestHost.App.ApplicationLifetimeObjects.Add(weekly);
            try
            {
                TestHost.App.Start();
            }
            finally
            {
                TestHost.App.ApplicationLifetimeObjects.Remove(none);
                TestHost.App.ApplicationLifetimeObjects.Remove(weekly);
            }

            // The schedule appears asynchronously, so this waits up to five seconds for the weekly
            // one before reading it.
            Assert.True(SpinWait.SpinUntil(() => started("http://127.0.0.1/tile.png") != null, 5000));
            Thread.Sleep(100);
            var schedule = started("http://127.0.0.1/tile.png");
            Assert.Equal(UpdateRecurrence.Interval, schedule.Recurrence);
            Assert.Equal(UpdateInterval.EveryWeek, schedule.Interval);
            // The first update is scheduled for a time after now.
            Assert.True(schedule.StartTime > DateTime.Now);
            Assert.Null(started("http://127.0.0.1/none.png"));
        }

        [Fact]
        public void AppAndDeviceInformationComeFromTheManifestDeviceAndLicence()
        {
            Assert.NotNull(TestHost.App);
            // Title, version, author, publisher, description and product id are read from the
            // manifest. The redirection URL is a fixed prefix followed by the product id.
            Assert.Equal("Framework Reader", Utilities.ApplicationTitle);
            Assert.Equal("1.2.0.0", Utilities.ApplicationVersion);
            Assert.Equal("Ann Author", Utilities.ApplicationAuthor);
            Assert.Equal("CyveNor Tests", Utilities.ApplicationPublisher);
            Assert.Equal("A reader for the tests", Utilities.ApplicationDescription);
            Assert.Equal(new Guid(ProductId), Utilities.ApplicationId);
            Assert.Equal("http://www.appredirect.com/L/" + ProductId, Utilities.AppRedirectionUrl());

            object maker;
            // The manufacturer must equal what DeviceExtendedProperties reports directly.
            DeviceExtendedProperties.TryGetValue("DeviceManufacturer", out maker);
            Assert.Equal(maker, Utilities.GetManufacturer());
            Assert.Equal(20, Utilities.GetDeviceUniqueID().Length);
            // The ANID value is a set of key=value pairs joined by '&'. The anonymous id is the
            // value of the A pair, here the 32 characters between "A=" and the first '&'.
            UserExtendedProperties.SetValueForTest("ANID", "A=0123456789ABCDEF0123456789ABCDEF&E=f2&W=1");
            Assert.Equal("0123456789ABCDEF0123456789ABCDEF", Utilities.GetWindowsLiveAnonymousID());

            // Theme and accent come from the host's phone resources, and a colour is given as a
            // "#RRGGBB" string.
            Assert.True(Utilities.IsDarkTheme);
            Assert.Equal("#1BA1E2", Utilities.GetPhoneResourceColor("PhoneAccentColor"));
            Assert.Equal(new LicenseInformation().IsTrial(), Utilities.IsInTrialMode());
        }

        [Fact]
        public void LaunchersAskTheShell()
        {
            // Each launcher records its task in ShellTask.Shown in call order, so indexes 0 to 4
            // match the five calls below.
            int before = ShellTask.Shown.Count;
            Utilities.DisplayInWebBrowser("http://127.0.0.1/story");
            Utilities.DisplayInMediaPlayer("http://127.0.0.1/clip.mp4");
            Utilities.LaunchEmailCompose("reader@example.org", "Hello", "Body");
            Utilities.LaunchMarketplaceDetails();
            Utilities.LaunchMarketplaceReview();

            var shown = ShownSince(before);
            Assert.Equal("http://127.0.0.1/story", ((WebBrowserTask)shown[0]).URL);
            Assert.Equal("http://127.0.0.1/clip.mp4", ((MediaPlayerLauncher)shown[1]).Media.OriginalString);
            var mail = (EmailComposeTask)shown[2];
            Assert.Equal(new[] { "reader@example.org", "Hello", "Body" }, new[] { mail.To, mail.Subject, mail.Body });
            var details = (MarketplaceDetailTask)shown[3];
            // The details task is keyed by the product id and asks for an application.
            Assert.Equal(ProductId, details.ContentIdentifier);
            Assert.Equal(MarketplaceContentType.Applications, details.ContentType);
            Assert.IsType<MarketplaceReviewTask>(shown[4]);
        }

        [Fact]
        public void LoggedExceptionIsOfferedByEmailOnceAtTheNextStart()
        {
            Exception error;
            try
            {
                throw new InvalidOperationException("Feed parse failed");
            }
            catch (Exception e)
            {
                error = e;
            }
            // The exception is logged, and then the next-start check runs twice. Only one email
            // must come out, so the first check takes the logged entry and the second finds
            // nothing.
            CoreSettings.Instance.LogException(error);

            int before = ShellTask.Shown.Count;
            CoreSettings.Instance.LookForLoggedException();
            CoreSettings.Instance.LookForLoggedException();

            var mail = (EmailComposeTask)Assert.Single(ShownSince(before));
            Assert.Contains("Framework Reader", mail.Subject);
            Assert.Contains("Feed parse failed", mail.Body);
            Assert.Contains(error.StackTrace, mail.Body);
        }

        [Fact]
        public void EnumParseFallsBackToTheDefault()
        {
            // Parsing ignores case by default, so "panorama" matches Panorama. Passing false makes
            // the same text fail, and an unknown name or null gives the enum's default.
            Assert.Equal(DisplayModeOptions.Panorama, "panorama".EnumParse<DisplayModeOptions>());
            Assert.Equal(default(DisplayModeOptions), "panorama".EnumParse<DisplayModeOptions>(false));
            Assert.Equal(default(DisplayModeOptions), "sideways".EnumParse<DisplayModeOptions>());
            Assert.Equal(default(DisplayModeOptions), ((string)null).EnumParse<DisplayModeOptions>());
        }

        [Fact]
        public void ParseToDateTimeGivesTheDateOrNull()
        {
            // A full timestamp and a date alone both parse; text that is not a date gives null
            // rather than throwing.
            Assert.Equal(new DateTime(2011, 5, 4, 10, 20, 0), "2011-05-04T10:20:00".ParseToDateTime());
            Assert.Equal(new DateTime(2011, 5, 4), "2011-05-04".ParseToDateTime());
            Assert.Null("the fourth of May".ParseToDateTime());
        }

        [Fact]
        public void WithParametersAppendsTheQueryOrKeepsTheUri()
        {
            var feed = new Uri("http://127.0.0.1/feed");
            var parameters = new Dictionary<string, string> { { "q", "news" }, { "n", "2" } };
            // Parameters are appended after '?' in dictionary order, joined with '&'. An empty
            // dictionary returns the very same Uri instance.
            Assert.Equal("http://127.0.0.1/feed?q=news&n=2", feed.WithParameters(parameters).OriginalString);
            Assert.Same(feed, feed.WithParameters(new Dictionary<string, string>()));
        }

        [Fact]
        public void StripMarkupRemovesTagsAcrossLines()
        {
            // Tags are removed even where an attribute list runs over a newline, but entities such
            // as &amp; stay undecoded.
            Assert.Equal("Hello world &amp; more", "<p class=\"a\">Hello <a\nhref=\"x\">world</a> &amp; more</p>".StripMarkup());
        }

        private class Post
        {
            public string Title { get; set; }
            public int Likes { get; set; }
            public string Source { get { return "source"; } }
        }

        private class PostView
        {
            public string Title { get; set; }
            public int Likes { get; set; }
            public string Source { get; set; }
            public string Extra { get; set; }
        }

        [Fact]
        public void CopyMatchingPropertiesCopiesOnlyReadWritePropertiesByName()
        {
            // Title and Likes are copied. Source is get-only on Post, so it is not copied, and
            // Extra has no counterpart, so both keep "kept".
            var view = new PostView { Source = "kept", Extra = "kept" };
            view.CopyMatchingProperties(new Post { Title = "Hi", Likes = 3 });
            Assert.Equal(new object[] { "Hi", 3, "kept", "kept" }, new object[] { view.Title, view.Likes, view.Source, view.Extra });
        }

        /// <summary>A source that gives at most 300 bytes a read, as a network stream may.</summary>
        private class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }
            /// <summary>
            /// Each read is capped at 300 bytes, so StreamCopy has to keep reading until the whole
            /// range has arrived.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 300)); }
        }

        [Fact]
        public void StreamCopyCopiesTheRangeAcrossBuffers()
        {
            // Byte values cycle through 0 to 250, so the bytes differ within any 251-byte stretch
            // and a copy shifted by a few bytes fails the comparison.
            var data = Enumerable.Range(0, 2500).Select(i => (byte)(i % 251)).ToArray();
            var range = new MemoryStream();
            // The arguments are offset 100 and length 2100, so bytes 100 to 2199 of the source are
            // copied.
            range.StreamCopy(new MemoryStream(data), 100, 2100);
            Assert.Equal(data.Skip(100).Take(2100), range.ToArray());
            var trickled = new MemoryStream();
            trickled.StreamCopy(new TrickleStream(data), 100, 2100);
            Assert.Equal(data.Skip(100).Take(2100), trickled.ToArray());

            var whole = new MemoryStream();
            // CopyToStream copies the whole source into the target.
            new MemoryStream(data).CopyToStream(whole);
            Assert.Equal(data, whole.ToArray());
        }

        [Fact]
        public void PropertyChangedIsRaisedByLambda()
        {
            // RaisePropertyChanged takes the property name from the member the lambda reads. A
            // lambda that calls a method instead throws NotImplementedException.
            var vm = new ReaderViewModel(new DesignTimeRepository());
            var names = new List<string>();
            vm.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            vm.RaisePropertyChanged(() => vm.Text);
            // Casting IsLoading to object wraps the member access in a conversion; the name is
            // still found.
            vm.RaisePropertyChanged(x => (object)x.IsLoading);
            Assert.Equal(new[] { "Text", "IsLoading" }, names);
            Assert.Throws<NotImplementedException>(() => vm.RaisePropertyChanged(x => x.ToString()));
        }
    }
}
