/*
 * Drives Feeds.RefreshFeeds end to end against a FeedServer and records every item handed to the
 * delivery callback. Each test gets a fresh server, one feed and its own cache folder through the
 * static Feed.FeedCachePath, which Dispose deletes along with attachment folders. The callback's
 * return value, set by _accept, tells the refresh whether delivery succeeded, so tests can check
 * which items are remembered as seen and which are offered again.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Rss;
using Rss.Helper;
using Xunit;

public class RefreshTests : IDisposable
{
    private FeedServer _server = new FeedServer("");
    private Feeds _feeds = new Feeds();
    private Feed _feed;
    private ArrayList _delivered = new ArrayList();
    private bool _accept = true;

    public RefreshTests()
    {
        _server.Body = TestData.Rss(_server);
        Feed.FeedCachePath = TestData.NewFolder();
        _feed = new Feed("feed-1", _server.Url + "feed", "News", @"RSS Popper\News", true, 0, new Authentication(), false);
        _feeds.Add(_feed);
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(Feed.FeedCachePath, true);
        foreach (FeedItem item in _delivered)
        {
            foreach (Attachment attachment in item.Attachments)
            {
                // The folder holding each downloaded attachment is removed with everything in it.
                Directory.Delete(Path.GetDirectoryName(attachment.FileName), true);
            }
        }
    }

    private bool Deliver(FeedItem item)
    {
        _delivered.Add(item);
        return _accept;
    }

    private int Refresh()
    {
        _delivered.Clear();
        // The stop event starts unset, so the refresh runs through all items; the list is cleared
        // first so the count covers this run only.
        _feeds.RefreshFeeds(Deliver, new ManualResetEvent(false), true);
        return _delivered.Count;
    }

    [Fact]
    public void NewItemsAreDeliveredOnce()
    {
        Assert.Equal(2, Refresh());
        FeedItem first = (FeedItem)_delivered[0];
        Assert.Equal("feed-1", first.FeedID);
        Assert.Equal(@"RSS Popper\News", first.DestinationFolder);
        Assert.Contains("<P>One <b>bold</b></P>", first.HtmlMessageBody);
        Assert.Contains("Media link (audio/mpeg, 5 bytes)", first.HtmlMessageBody);
        Assert.Equal(Path.Combine(Feed.FeedCachePath, "feed-1.history"), _feed.GetFeedDataFiles()[0]);

        // The second run still fetches the feed, two requests in total, but delivers nothing
        // because both items were recorded in the history file.
        Assert.Equal(0, Refresh());
        Assert.Equal(2, _server.Requests);
    }

    [Theory]
    [InlineData("\"v1\"", null)]
    [InlineData(null, "Tue, 15 Nov 1994 12:45:26 GMT")]
    public void UnchangedFeedAnswersNotModifiedAndIsIgnored(string eTag, string lastModified)
    {
        _server.ETag = eTag;
        _server.LastModified = lastModified;
        Assert.Equal(2, Refresh());
        // Even a feed past the error timeout sends no error item for a 304.
        _feed.LastSuccessfullRefreshTime = DateTime.Now.AddMinutes(-30);
        Assert.Equal(0, Refresh());
        // Exactly one request was answered with 304, whether the validator was the ETag or the
        // Last-Modified date.
        Assert.Equal(1, _server.NotModifiedAnswers);
    }

    [Fact]
    public void RejectedItemsAreOfferedAgainWithoutTheCache()
    {
        _server.ETag = "\"v1\"";
        _accept = false;
        Assert.Equal(2, Refresh());
        _accept = true;
        // Rejected items were not recorded, so both are delivered again, and the second request
        // drew no 304 despite the unchanged ETag.
        Assert.Equal(2, Refresh());
        Assert.Equal(0, _server.NotModifiedAnswers);
    }

    [Fact]
    public void GzipAnswerWithLeadingNewlinesIsRead()
    {
        _server.Gzip = true;
        _server.Body = "\r\n" + _server.Body;
        Assert.Equal(2, Refresh());
    }

    [Fact]
    public void StopEventEndsRefreshBeforeTheNextItem()
    {
        // An already signalled stop event ends the refresh before any item is delivered, and the
        // next refresh shows nothing was marked as seen.
        _feeds.RefreshFeeds(Deliver, new ManualResetEvent(true), true);
        Assert.Empty(_delivered);
        Assert.Equal(2, Refresh());
    }

    [Fact]
    public void FailingFeedSendsOneErrorItemAfterTheTimeout()
    {
        _server.Status = 500;
        Assert.Equal(0, Refresh());

        _feed.LastSuccessfullRefreshTime = DateTime.Now.AddMinutes(-Feeds.FeedErrorTimeoutMin - 1);
        Assert.Equal(1, Refresh());
        FeedItem error = (FeedItem)_delivered[0];
        Assert.Equal("Error reading feed: News", error.Title);
        Assert.Null(error.DestinationFolder);
        Assert.Equal("feed-1", error.FeedID);

        // Only one error item is sent for the same failure; the next refresh delivers nothing.
        Assert.Equal(0, Refresh());
    }

    [Fact]
    public void EnclosuresAreDownloadedWhenAsked()
    {
        _feed.DownloadEnclosures = true;
        Assert.Equal(2, Refresh());
        Attachment attachment = (Attachment)((FeedItem)_delivered[0]).Attachments[0];
        Assert.Equal("a.mp3", Path.GetFileName(attachment.FileName));
        Assert.Equal(_server.Enclosure, File.ReadAllBytes(attachment.FileName));
        // The second item has no enclosure, so it gets no attachment.
        Assert.Empty(((FeedItem)_delivered[1]).Attachments);
    }
}
