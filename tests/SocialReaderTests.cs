// Tests of the social reader (005): the run-time repository reading the feeds of tests/Feeds from a
// loopback server, its cache and trial modes, the filtered lists, the configuration and the locator.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using CyveNor.SocialReader;
using CyveNor.SocialReader.Lists;
using CyveNor.SocialReader.Lists.Filters;
using Microsoft.Phone.Marketplace;
using Xunit;

namespace CyveNor.Tests
{
    public class SocialReaderTests
    {
        /// <summary>
        /// The repository calls CreateActivityLists. This adds one FilteredActivityList built from
        /// Definition, so Definition must be set before the configuration is handed to a
        /// repository.
        /// </summary>
        private class ListCreator : IListCreator
        {
            public IReaderList Definition;

            public void CreateActivityLists(IRepository repository)
            {
                repository.FilteredLists.Add(new FilteredActivityList(Definition));
            }
        }

        /// <summary>Serves each file of tests/Feeds at "/" + its name, HOST in it naming the server.</summary>
        private static LoopbackServer Server()
        {
            var server = new LoopbackServer();
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Feeds")))
                server.Serve("/" + Path.GetFileName(file), File.ReadAllText(file).Replace("HOST", server.Url("")));
            return server;
        }

        private static SocialSource Source(string type, string id, string name = null)
        {
            // When no name is given, Name falls back to the type string, which gives name filters
            // something to match.
            return new SocialSource { Source = type, Id = id, Name = name ?? type };
        }

        /// <summary>A Facebook or Twitter source, downloaded from the refresh link kept for its type and id.</summary>
        private static SocialSource Linked(LoopbackServer server, string type, string path)
        {
            // The Id "wp7" is never fetched. These sources are downloaded from the refresh link
            // stored in ReaderSettings for the source.
            var source = Source(type, "wp7");
            ReaderSettings.Instance.WriteRefreshLink(source, server.Url(path));
            return source;
        }

        /// <summary>A repository made as the app makes it, with no cached posts, its start finished.</summary>
        private static RunTimeRepository Repository(ReaderConfiguration configuration)
        {
            Assert.NotNull(TestHost.App);
            // Cached posts from earlier tests are cleared first. The threshold is set to 0 only
            // after the start has finished, so every Refresh in the test runs instead of being
            // skipped as too recent.
            ReaderSettings.Instance.WriteActivities(null, null);
            var repository = new RunTimeRepository { Configuration = configuration };
            Assert.True(TestHost.PumpUntil(() => repository.CachedActivitiesLoaded));
            repository.UpdateThresholdInMilliseconds = 0;
            return repository;
        }

        private static void Update(RunTimeRepository repository, Action update)
        {
            update();
            // This pumps until IsUpdating is false, with a 5000 ms limit. If it times out, the
            // assertion fails.
            Assert.True(TestHost.PumpUntil(() => !repository.IsUpdating));
        }

        private static string[] Ids(IEnumerable<ISocialActivityWrapper> list)
        {
            return list.Select(item => item.SocialActivity.Id).ToArray();
        }

        private static void AssertPost(SocialActivity post, string title, string description, string url, DateTime time)
        {
            // All four fields are compared as one tuple, so a failure shows every field at once.
            Assert.Equal((title, description, url, time), (post.Title, post.Description, post.Url, post.TimeStamp));
        }

        [Fact]
        public void RefreshReadsEachSourceTypeThroughItsParser()
        {
            using (var server = Server())
            {
                var facebook = Linked(server, "Facebook", "/fb.json");
                var tayyar = Source("Tayyar", server.Url("/tayyar.xml"));
                // The Tayyar source is marked Arabic. Its post's title and description are
                // expected to start with the IsArabic marker.
                tayyar.IsArabic = true;
                var repository = Repository(new ReaderConfiguration { Sources = { Source("RSS", server.Url("/rss.xml")),
                    Source("Atom", server.Url("/atom.xml")), facebook, Linked(server, "Twitter", "/tw.xml"), tayyar,
                    Source("BreakingNewsTayyar", server.Url("/breaking.xml")) } });
                Update(repository, () => repository.Refresh());
                var posts = repository.Activities.Select(item => item.SocialActivity).ToDictionary(post => post.Id);

                AssertPost(posts["r1"], "R1", "d1", "http://r/1", DateTime.Parse("2011-04-05T08:00:00Z"));
                Assert.Equal("ann", posts["r1"].Author);
                Assert.Equal("http://r/1.png", posts["r1"].Enclosures.Single(e => e.Type == EnclosureOptions.Image).Url);
                Assert.Equal("only text", posts["r2"].Title);
                AssertPost(posts["a1"], "A1", "c1", "http://a/1", DateTime.Parse("2011-04-03T10:00:00Z"));
                AssertPost(posts["f1"], "F1", "m1", "http://f/1", DateTime.Parse("2011-04-02T10:00:00Z"));
                Assert.Equal("http://i/1.jpg", posts["f1"].Enclosures.Single(e => e.Type == EnclosureOptions.Image).ImageUrl);
                // A Facebook refresh is expected to save the feed's next-page link as the source's
                // more link. LoadMore relies on that link.
                Assert.Equal(server.Url("/fbmore.json"), ReaderSettings.Instance.RetrieveMoreLink(facebook));
                AssertPost(posts["t1"], null, "hi & bye", "http://t/1", DateTime.Parse("2011-04-01T10:00:00Z"));
                Assert.Equal("@jdoe", posts["t1"].Author);
                var arabic = "<IsArabic>true</IsArabic>";
                // The post's time is expected to be today's UTC date plus 870 minutes, that is
                // 14:30, which matches the "14:30" at the start of its title. The breaking-news
                // post is expected at 555 minutes, that is 09:15, with a leading space in its
                // title and an empty description.
                AssertPost(posts["y1"], arabic + "14:30 Y1", arabic + "yd", "http://y/1", DateTime.UtcNow.Date.AddMinutes(870));
                Assert.Same(tayyar, posts["y1"].FeedSource);
                AssertPost(posts["b1"], " B1", "", "http://b/1", DateTime.UtcNow.Date.AddMinutes(555));
            }
        }

        [Fact]
        public void RefreshMergesSourcesNewestFirstWithoutDuplicatesAndFillsTheLists()
        {
            using (var server = Server())
            {
                var later = Source("Atom", server.Url("/atom.xml"), "Later");
                // The OnDemand source is left out of a plain Refresh and is fetched only by
                // Refresh("Later"). The source with Status false is never fetched, so off.xml
                // never appears among the requests.
                later.OnDemand = true;
                var off = Source("RSS", server.Url("/off.xml"));
                off.Status = false;
                var lists = new ListCreator { Definition = new ReaderList { ListName = "news", Filters = { new SourceName { Name = "News" } } } };
                var repository = Repository(new ReaderConfiguration { Lists = lists, Sources = { Source("RSS", server.Url("/rss.xml"), "Blog"),
                    Source("RSS", server.Url("/news.xml"), "News"), later, off } });
                var updating = 0;
                var loaded = new List<string>();
                repository.IsUpdatingChanged += (s, e) => updating++;
                repository.SocialFeedLoaded += (s, e) => loaded.Add(e.Parameter1.Id);

                Update(repository, () => repository.Refresh());
                // Posts from both feeds are merged newest first. Refresh("Later") then inserts a1
                // by its time, between r2 and n1.
                Assert.Equal(new[] { "r1", "n3", "r2", "n1" }, Ids(repository.Activities));
                Update(repository, () => repository.Refresh("Later"));
                Assert.Equal(new[] { "r1", "n3", "r2", "a1", "n1" }, Ids(repository.Activities));
                // Each post is expected to raise SocialFeedLoaded once, five in all.
                // IsUpdatingChanged is expected to fire four times: on and off for each of the two
                // refreshes.
                Assert.Equal(new[] { "a1", "n1", "n3", "r1", "r2" }, loaded.OrderBy(id => id));
                Assert.Equal(4, updating);
                var list = repository.FilteredLists.Single();
                Assert.Equal(new[] { "n3", "n1" }, Ids(list.Activities));
                // The filtered list is expected to hold the same wrapper objects as Activities,
                // not copies.
                Assert.Same(repository.Activities[1], list.Activities[0]);

                // With a 60000 ms threshold, a refresh this soon after the last one is expected
                // not to start. The request log therefore still shows only the two earlier
                // refreshes: atom once, news and rss twice each.
                repository.UpdateThresholdInMilliseconds = 60000;
                repository.Refresh();
                Assert.False(repository.IsUpdating);
                Assert.Equal(new[] { "/atom.xml", "/news.xml", "/news.xml", "/rss.xml", "/rss.xml" }, server.Requests.Select(r => r.PathAndQuery).OrderBy(p => p));
            }
        }

        [Fact]
        public void LoadMoreFollowsTheSavedNextLink()
        {
            using (var server = Server())
            {
                var repository = Repository(new ReaderConfiguration { Sources = { Linked(server, "Facebook", "/fb.json"),
                    Linked(server, "Twitter", "/tw.xml"), Source("RSS", server.Url("/rss.xml")) } });
                Update(repository, () => repository.Refresh());
                Update(repository, () => repository.LoadMore());
                Assert.Equal(new[] { "r1", "r2", "f1", "t1", "f0", "t0" }, Ids(repository.Activities));
                // The first three requests belong to the refresh. LoadMore then follows the saved
                // more links of Facebook and Twitter only, since the RSS source makes no further
                // request, and the older posts f0 and t0 are appended at the end.
                Assert.Equal(new[] { "/fbmore.json", "/twmore.xml" }, server.Requests.Skip(3).Select(r => r.PathAndQuery).OrderBy(p => p));
            }
        }

        [Fact]
        public void AFailingSourceDoesNotStopTheOthers()
        {
            using (var server = Server())
            {
                server.Serve("/broken.xml", "<rss><channel><item>");
                var repository = Repository(new ReaderConfiguration { Sources = { Source("RSS", server.Url("/missing.xml")),
                    Source("RSS", server.Url("/broken.xml")), Source("Unknown", server.Url("/atom.xml")), Source("Atom", server.Url("/atom.xml")) } });
                Update(repository, () => repository.Refresh());
                Assert.Equal(new[] { "a1" }, Ids(repository.Activities));
                Assert.Equal(3, server.Requests.Count);
            }
        }

        [Fact]
        public void PostsAndSourcesSavedByOneRepositoryAreLoadedByTheNext()
        {
            using (var server = Server())
            {
                // The saved sources are cleared first, so LoadSocialSources is expected to return
                // the configuration's own source object rather than a stored copy.
                ReaderSettings.Instance.WriteSocialSources(null, null);
                var blog = Source("RSS", server.Url("/rss.xml"), "Blog");
                var repository = Repository(new ReaderConfiguration { Sources = { blog } });
                Assert.Same(blog, repository.LoadSocialSources().Single());
                Update(repository, () => repository.Refresh());
                // With a limit of 1, only the newest post, r1, is saved.
                repository.MaximumActivitiesToCache = 1;
                repository.SaveActivities();
                repository.SaveSocialSources();

                var next = new RunTimeRepository { Configuration = new ReaderConfiguration() };
                var loadingChanged = 0;
                // The handler is attached after construction while IsLoading is already true, so
                // only the change to false is counted.
                next.IsLoadingChanged += (s, e) => loadingChanged++;
                Assert.True(next.IsLoading);
                Assert.True(TestHost.PumpUntil(() => !next.IsLoading));
                Assert.True(next.CachedActivitiesLoaded);
                Assert.Equal(1, loadingChanged);
                var post = next.Activities.Single().SocialActivity;
                // The reloaded post is expected to keep its source's name and its enclosure, and
                // the sources are expected to be read back from the store with the same Id.
                Assert.Equal(("Blog", "http://r/1.png"), (post.FeedSource.Name, post.Enclosures.Single().Url));
                AssertPost(post, "R1", "d1", "http://r/1", DateTime.Parse("2011-04-05T08:00:00Z"));
                Assert.Equal(blog.Id, next.LoadSocialSources().Single().Id);
            }
        }

        /// <summary>Sets the licence's answer; Utilities keeps the first answer it got, so it is made to ask again.</summary>
        private static void Licence(bool trial)
        {
            LicenseInformation.SetTrialForTest(trial);
            // The cached answer is cleared through reflection, so the next query reads the licence
            // set here.
            typeof(Utilities).GetField("inTrialMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static string Mode(IRepository repository)
        {
            // The names of all true flags are joined together, so a single word shows that exactly
            // one mode holds.
            return (repository.IsInFullFunctionalityMode ? "full" : "") + (repository.IsInLimitedFunctionalityMode ? "limited" : "")
                + (repository.IsInTrialExpiredMode ? "expired" : "");
        }

        [Fact]
        public void TrialModesFollowTestingOrTheDatesFromTheFirstRun()
        {
            Assert.NotNull(TestHost.App);
            Licence(true);
            // One cached post is written so the repository has an item whose visibility properties
            // can be checked.
            Assert.True(ReaderSettings.Instance.WriteActivities(new[] { new SocialActivity { Id = "trial", TimeStamp = DateTime.Now, FeedSource = Source("RSS", "x") } }, null));
            var configuration = new ReaderConfiguration { Testing = TestModeOptions.Limited };
            var repository = new RunTimeRepository { Configuration = configuration };
            Assert.True(TestHost.PumpUntil(() => repository.CachedActivitiesLoaded));
            var post = repository.Activities.Single();
            Assert.Equal((Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed),
                (post.FullFunctionalityVisibility, post.LimitedFunctionalityVisibility, post.TrialModeOverVisibility));

            // The number of days is whole days since FirstRun plus one, so a length of that many
            // days has not yet run out, while 0 days already has. With Disabled, equal lengths
            // give full, an ended full-function period gives limited unless
            // FullFunctionalityInTrialMode is set, and an ended trial gives expired.
            var days = (DateTime.Now - repository.FirstRun).Days + 1;
            foreach (var mode in new[] {
                (TestModeOptions.Full, 0, 0, false, "full"), (TestModeOptions.Limited, days, days, true, "limited"),
                (TestModeOptions.TrialExpired, days, days, true, "expired"), (TestModeOptions.Disabled, days, days, false, "full"),
                (TestModeOptions.Disabled, days, 0, false, "limited"), (TestModeOptions.Disabled, days, 0, true, "full"),
                (TestModeOptions.Disabled, 0, days, true, "expired") })
            {
                configuration.Testing = mode.Item1;
                configuration.TrialModeLengthInDays = mode.Item2;
                configuration.FullFunctionalityTrialModeLengthInDays = mode.Item3;
                configuration.FullFunctionalityInTrialMode = mode.Item4;
                Assert.Equal(mode.Item5, Mode(repository));
            }
            // The last row of the table leaves the repository in expired mode, so only the
            // trial-over element is visible.
            Assert.Equal((Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible),
                (repository.FullFunctionalityVisibility, repository.LimitedFunctionalityVisibility, repository.TrialPeriodOverVisibility));

            try
            {
                Licence(false);
                var paid = new RunTimeRepository { Configuration = configuration };
                Assert.True(TestHost.PumpUntil(() => paid.CachedActivitiesLoaded));
                // FirstRun is expected to come from the store, so a new repository sees the same
                // date. With a paid licence, it is expected to be in full mode even under this
                // expired configuration.
                Assert.Equal(repository.FirstRun, paid.FirstRun);
                Assert.Equal("full", Mode(paid));
                Assert.Equal(Visibility.Collapsed, paid.Activities.Single().LimitedFunctionalityVisibility);
            }
            finally
            {
                // The trial answer is restored even if an assertion above fails.
                Licence(true);
            }
        }

        [Fact]
        public void FilteredActivityListTakesThePostsAnyOfItsFiltersAccepts()
        {
            var list = new FilteredActivityList(new ReaderList { ListName = "mine", Filters = { new SourceName { Names = { "Blog", "Feed" } },
                new SourceType { Type = "Twitter" }, new NameContainsString { SearchString = "News" } } });
            // A post is taken if any filter accepts it. SourceName needs an exact name, so "Blogs"
            // is rejected. NameContainsString is case-sensitive, so "Local News" passes and "news"
            // does not. A list with no filters is expected to accept nothing.
            Func<string, string, bool> takes = (type, name) => list.IncludeInList(new SocialActivity { FeedSource = Source(type, "x", name) });
            Assert.Equal("mine", list.ListName);
            Assert.Equal(new[] { true, true, true, true, false, false },
                new[] { takes("RSS", "Feed"), takes("Atom", "Blog"), takes("Twitter", "Me"), takes("RSS", "Local News"), takes("RSS", "news"), takes("Facebook", "Blogs") });
            Assert.False(new FilteredActivityList(new ReaderList()).IncludeInList(new SocialActivity { FeedSource = Source("RSS", "x") }));
        }

        [Fact]
        public void ConfigurationReadsModeStringsAndKeepsTheThemeOfTheLightOrDarkMode()
        {
            var configuration = new ReaderConfiguration { DisplayMode = "Panorama", TestMode = "TrialExpired" };
            // The string properties and the enum properties are expected to stay in step in both
            // directions.
            Assert.Equal((DisplayModeOptions.Panorama, TestModeOptions.TrialExpired), (configuration.Mode, configuration.Testing));
            configuration.Mode = DisplayModeOptions.List;
            configuration.Testing = TestModeOptions.Full;
            Assert.Equal(("List", "Full"), (configuration.DisplayMode, configuration.TestMode));

            // Both theme keys are removed so the defaults show. The expected answer also depends
            // on the earlier calls: Collapsed first gives Mountain and, after a save, the saved
            // theme. Visible first gives Lebanon and then the saved theme.
            IsolatedStorageSettings.ApplicationSettings.Remove("LastTheme");
            IsolatedStorageSettings.ApplicationSettings.Remove("CurrentTheme");
            Assert.Equal("Mountain", ReaderConfiguration.LoadCurrentTheme(Visibility.Collapsed).Name);
            var theme = new ThemeItemViewModel { Name = "Sea" };
            ReaderConfiguration.SaveCurrentTheme(theme);
            Assert.Same(theme, ReaderConfiguration.LoadCurrentTheme(Visibility.Collapsed));
            Assert.Equal("Lebanon", ReaderConfiguration.LoadCurrentTheme(Visibility.Visible).Name);
            Assert.Same(theme, ReaderConfiguration.LoadCurrentTheme(Visibility.Visible));
        }

        [Fact]
        public void ViewModelLocatorHandsOutTheRunTimeRepositoryWithItsConfiguration()
        {
            Assert.NotNull(TestHost.App);
            var configuration = new ReaderConfiguration();
            var locator = new ViewModelLocator { Configuration = configuration };
            var repository = Assert.IsType<RunTimeRepository>(locator.Repository);
            Assert.Same(configuration, repository.Configuration);
            // The test pumps until the repository's start has finished, so its load is complete
            // before the test ends.
            Assert.True(TestHost.PumpUntil(() => repository.CachedActivitiesLoaded));
        }

        [Fact]
        public void DesignTimeRepositorySamplesFillItsThreeListsBySource()
        {
            // The design-time repository is expected to hold six sample posts, split two to each
            // of its three lists. Testing set to Limited puts it in limited mode only.
            var repository = new DesignTimeRepository { Configuration = new ReaderConfiguration { Testing = TestModeOptions.Limited } };
            Assert.Equal(6, repository.Activities.Count);
            Assert.Equal(new[] { "Facebook", "Twitter", "Blog" }, repository.FilteredLists.Select(list => list.ListName));
            Assert.All(repository.FilteredLists, list => Assert.Equal(2, list.Activities.Count));
            Assert.True(repository.IsInLimitedFunctionalityMode);
            Assert.False(repository.IsInTrialExpiredMode);
        }
    }
}
