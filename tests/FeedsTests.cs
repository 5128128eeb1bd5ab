/*
 * Unit tests of the Feeds collection on its own, with no add-in or Outlook. NewFeed makes an
 * enabled feed whose link and title come from its id, with refresh interval 0, no authentication
 * and no enclosure download. Only the save-and-load test touches disk: it points the static
 * FeedsFileName and FeedCachePath at a temporary folder before saving.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Rss;
using Rss.Helper;
using Xunit;

public class FeedsTests
{
    private static Feed NewFeed(string id, string folder)
    {
        return new Feed(id, "http://" + id + ".example/rss", "Feed " + id, folder, true, 0, new Authentication(), false);
    }

    [Fact]
    public void SaveAndLoadKeepFeedsAndDropStaleHistory()
    {
        string folder = TestData.NewFolder();
        Feeds.FeedsFileName = Path.Combine(folder, "Feeds.xml");
        Feed.FeedCachePath = Path.Combine(folder, "Cache");
        Directory.CreateDirectory(Feed.FeedCachePath);
        // History files are named after feed IDs. "a" has a matching feed and must survive Load,
        // while "gone" has none and must be deleted.
        File.WriteAllText(Path.Combine(Feed.FeedCachePath, "a.history"), "1");
        File.WriteAllText(Path.Combine(Feed.FeedCachePath, "gone.history"), "1");

        Feeds feeds = new Feeds();
        Feed feed = new Feed("a", "http://a.example/rss", "A", @"RSS Popper\A", false, 600,
            new Authentication(EAuthenticationMode.Custom, @"DOM\ann", "secret"), true);
        feed.LastErrorMessageTime = new DateTime(2026, 1, 2, 3, 4, 5);
        feeds.Add(feed);
        feeds.Save();
        Assert.DoesNotContain("secret", File.ReadAllText(Feeds.FeedsFileName));

        Feeds loaded = Feeds.Load(null);
        Feed back = loaded.GetFeedByLink("http://a.example/rss");
        Assert.Equal("a", back.FeedID);
        Assert.Equal("A", back.Title);
        Assert.Equal(@"RSS Popper\A", back.DestinationFolder);
        Assert.False(back.Enabled);
        Assert.Equal(600, back.RefreshInterval);
        Assert.True(back.DownloadEnclosures);
        Assert.Equal(feed.LastSuccessfullRefreshTime, back.LastSuccessfullRefreshTime);
        Assert.Equal(feed.LastErrorMessageTime, back.LastErrorMessageTime);
        Assert.Equal("secret", back.Authentication.PlainTextPassword);
        Assert.True(File.Exists(Path.Combine(Feed.FeedCachePath, "a.history")));
        Assert.False(File.Exists(Path.Combine(Feed.FeedCachePath, "gone.history")));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void RefreshCloneTakesDueEnabledFeeds()
    {
        Feeds feeds = new Feeds();
        Feed never = NewFeed("never", "F");
        Feed recent = NewFeed("recent", "F");
        // Refreshed 100 s ago, and 100 < 3600, so this feed is not due under the global interval.
        recent.LastRefresh = DateTime.Now.AddSeconds(-100);
        Feed ownInterval = NewFeed("own", "F");
        // Its own 50 s interval overrides the global one, so 100 s since the last refresh makes it
        // due.
        ownInterval.RefreshInterval = 50;
        ownInterval.LastRefresh = DateTime.Now.AddSeconds(-100);
        Feed disabled = NewFeed("disabled", "F");
        disabled.Enabled = false;
        feeds.Add(never);
        feeds.Add(recent);
        feeds.Add(ownInterval);
        feeds.Add(disabled);

        // With false, only due and enabled feeds are taken: "never" and "own", so 2.
        Feeds due = feeds.RefreshClone(false, 3600);
        Assert.Equal(2, due.FeedsCount);
        Assert.NotNull(due.GetFeedByID("never"));
        Assert.NotNull(due.GetFeedByID("own"));
        // The result holds copies, but the original's LastRefresh is set to about now, so taking
        // the clone also marks the feed as refreshed.
        Assert.NotSame(never, due.GetFeedByID("never"));
        Assert.True(never.LastRefresh > DateTime.Now.AddMinutes(-1));

        // With true, every enabled feed is taken whether due or not: 3, with "disabled" still left
        // out.
        Assert.Equal(3, feeds.RefreshClone(true, 3600).FeedsCount);
    }

    [Fact]
    public void MoveFeedsBaseFolderMovesOnlyFeedsUnderIt()
    {
        Feeds feeds = new Feeds();
        feeds.Add(NewFeed("a", @"RSS Popper\A"));
        feeds.Add(NewFeed("b", "RSS Popper"));
        feeds.Add(NewFeed("c", @"Other\C"));

        // A folder moves only when it is the old base or lies under it: "RSS Popper\A" and "RSS
        // Popper" move, and "Other\C" stays.
        feeds.MoveFeedsBaseFolder("RSS Popper", @"News\Feeds");

        Assert.Equal(@"News\Feeds\A", feeds.GetFeedByID("a").DestinationFolder);
        Assert.Equal(@"News\Feeds", feeds.GetFeedByID("b").DestinationFolder);
        Assert.Equal(@"Other\C", feeds.GetFeedByID("c").DestinationFolder);
    }

    [Fact]
    public void ToDataTableHasARowPerFeed()
    {
        Feeds feeds = new Feeds();
        feeds.Add(NewFeed("a", "F"));
        DataTable table = feeds.ToDataTable();
        Assert.Equal(1, table.Rows.Count);
        Assert.Equal("a", table.Rows[0]["ID"]);
        Assert.Equal("Feed a", table.Rows[0]["Title"]);
    }

    [Fact]
    public void OpmlImportThenExport()
    {
        // A nested outline without xmlUrl becomes a subfolder. "Slash" has only text, which is
        // used as its name. "Dup" has a link already in the list, so it is skipped and the import
        // count is 2.
        string opml = "<opml version=\"1.0\"><body><outline title=\"Tech\">" +
            "<outline text=\"Slash\" xmlUrl=\"http://slash.example/rss\"/>" +
            "<outline title=\"Dup\" xmlUrl=\"http://known.example/rss\"/></outline>" +
            "<outline title=\"Top\" xmlUrl=\"http://top.example/rss\"/></body></opml>";
        Feeds feeds = new Feeds();
        feeds.Add(new Feed("known", "http://known.example/rss", "Known", "Base", true, 0, new Authentication(), false));

        int imported = feeds.ImportOpml(new MemoryStream(Encoding.UTF8.GetBytes(opml)), "Base", true);

        Assert.Equal(2, imported);
        Assert.Equal(@"Base\Tech\Slash", feeds.GetFeedByLink("http://slash.example/rss").DestinationFolder);
        Assert.Equal(@"Base\Top", feeds.GetFeedByLink("http://top.example/rss").DestinationFolder);
        // Input that is not XML gives -1 instead of a count.
        Assert.Equal(-1, feeds.ImportOpml(new MemoryStream(Encoding.UTF8.GetBytes("not xml")), "Base", true));

        MemoryStream exported = new MemoryStream();
        Assert.True(feeds.ExportOpml(exported));
        Feeds again = new Feeds();
        // The export must keep the folder structure through a new import: both imported feeds get
        // their folders back, and the export also carries "known", so the new list has 3 feeds.
        again.ImportOpml(new MemoryStream(exported.ToArray()), "Base", false);
        Assert.Equal(@"Base\Tech\Slash", again.GetFeedByLink("http://slash.example/rss").DestinationFolder);
        Assert.Equal(@"Base\Top", again.GetFeedByLink("http://top.example/rss").DestinationFolder);
        Assert.Equal(3, again.FeedsCount);
    }
}
