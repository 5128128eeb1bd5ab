/*
 * Tests of the add-in as a whole, hosted by the Outlook types under stubs. The constructor makes a
 * temporary folder and starts a FeedServer that serves the TestData feed. It then points the
 * add-in's config and the store into that folder through environment variables, and loads the
 * add-in once. Load can be called again in the same test to start a new Application and Connect on
 * the same data. The Outlook property always returns the most recently loaded application, so
 * Toolbar and Press act on it. Posts counts the .html files that PostItem.Post writes in a store
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Extensibility;
using Rss;
using Rss.Helper;
using RSSPopper;
using RssPopper.Engine;
using Xunit;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

/// <summary>
/// The add-in loaded by the stand-in Outlook, as the example host loads it, with its data folder
/// and the store in a temporary folder.
/// </summary>
public class AddinTests : IDisposable
{
    private string _folder = TestData.NewFolder();
    private FeedServer _server = new FeedServer("");
    private List<Outlook.Application> _applications = new List<Outlook.Application>();
    private Connect _connect;

    public AddinTests()
    {
        _server.Body = TestData.Rss(_server);
        // Both variables must be set before Load, because the Application constructor reads
        // OUTLOOK_STORE.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_folder, "config"));
        Environment.SetEnvironmentVariable("OUTLOOK_STORE", Path.Combine(_folder, "store"));
        _connect = Load();
    }

    public void Dispose()
    {
        foreach (Outlook.Application application in _applications)
        {
            // An explorer that a test already closed gives null here, so it is skipped rather than
            // closed twice.
            if (application.ActiveExplorer() != null)
            {
                application.ActiveExplorer().Close();
            }
        }
        _server.Dispose();
        // Deleted recursively, after the server stops.
        Directory.Delete(_folder, true);
    }

    private Connect Load()
    {
        Outlook.Application application = new Outlook.Application();
        _applications.Add(application);
        application.COMAddIns.Add("RSSPopper.Connect");
        Connect connect = new Connect();
        Array custom = new object[0];
        // Unlike the example host, this does not call OnStartupComplete; the tests depend only on
        // what OnConnection builds.
        connect.OnConnection(application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
        return connect;
    }

    private Outlook.Application Outlook
    {
        // The last application added, so after a second Load the toolbar and buttons come from the
        // new instance.
        get { return _applications[_applications.Count - 1]; }
    }

    private Office.CommandBar Toolbar()
    {
        // Returns null when no bar is named "RSS Popper". After the explorer is closed,
        // ActiveExplorer is null and this throws.
        foreach (Office.CommandBar bar in Outlook.ActiveExplorer().CommandBars)
        {
            if (bar.Name == "RSS Popper")
            {
                return bar;
            }
        }
        return null;
    }

    private void Press(string caption)
    {
        Office.CommandBarButton button = (Office.CommandBarButton)FindControl(Toolbar().Controls, caption);
        button.Execute();
    }

    /// <summary>
    /// The search is depth-first in control order. A control whose own caption matches is returned
    /// before its popup children are searched, so "RSS Popper" finds the popup itself.
    /// </summary>
    private static Office.CommandBarControl FindControl(Office.CommandBarControls controls, string caption)
    {
        foreach (Office.CommandBarControl control in controls)
        {
            if (control.Caption == caption)
            {
                return control;
            }
            if (control is Office.CommandBarPopup)
            {
                Office.CommandBarControl found = FindControl(((Office.CommandBarPopup)control).Controls, caption);
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }

    private string[] Posts(string folder)
    {
        string path = Path.Combine(_folder, "store", folder);
        // Returns an empty array until the folder exists, so WaitFor can poll before the first
        // post is written without failing.
        return Directory.Exists(path) ? Directory.GetFiles(path, "*.html") : new string[0];
    }

    [Fact]
    public void LoadingBuildsTheToolbar()
    {
        object progId = "RSSPopper.Connect";
        Assert.Same(_connect, Outlook.COMAddIns.Item(ref progId).Object);
        Office.CommandBar toolbar = Toolbar();
        Assert.True(toolbar.Visible);
        Assert.Equal(Office.MsoBarPosition.msoBarTop, toolbar.Position);
        Assert.IsType<Office.CommandBarButton>(FindControl(toolbar.Controls, "Refresh Feeds"));
        Office.CommandBarPopup popup = (Office.CommandBarPopup)FindControl(toolbar.Controls, "RSS Popper");
        foreach (string caption in new string[] { "Feeds...", "Settings...", "About..." })
        {
            Assert.IsType<Office.CommandBarButton>(FindControl(popup.Controls, caption));
        }
    }

    [Fact]
    public void SubscribedFeedIsDeliveredOnceAsPosts()
    {
        // RSS 2.0 allows an item with no title.
        _server.Body = _server.Body.Replace("</channel>", "<item><link>http://news.example/3</link><guid>3</guid><description>Untitled</description></item></channel>");
        string address = _server.Url.Substring("http://".Length) + "feed";
        Assert.Equal("RSS Popper - Subscribed to News: A/B", _connect.Subscribe(address));
        Assert.Equal("RSS Popper - Already subscribed to News: A/B", _connect.Subscribe("http://" + address));

        Press("Refresh Feeds");
        // Refresh runs in the background, hence the polling. The test expects the folder named
        // after the title "News: A/B" to be "News AB", with ':' and '/' dropped.
        Assert.True(TestData.WaitFor(() => Posts(@"RSS Popper/News AB").Length == 3));
        string post = string.Join("", Array.ConvertAll(Posts(@"RSS Popper/News AB"), File.ReadAllText));
        Assert.Contains("<h1>First</h1>", post);
        Assert.Contains("One <b>bold</b>", post);
        // The untitled item gives an empty heading, because its Subject is empty, and its
        // description is wrapped in the HTML body the test expects.
        Assert.Contains("<h1></h1>\r\n<HTML><BODY><P>Untitled</P>", post);

        Press("Refresh Feeds");
        // The test waits for the third request to reach the server, then sleeps so that any late
        // posts would be written before counting. Still three posts means already-delivered items
        // are not posted again.
        Assert.True(TestData.WaitFor(() => _server.Requests == 3));
        Thread.Sleep(500);
        Assert.Equal(3, Posts(@"RSS Popper/News AB").Length);
    }

    [Fact]
    public void SubscribeSaysWhatWentWrong()
    {
        Assert.Equal("RSS Popper - No feed address was given", _connect.Subscribe(" "));
        // "/nofeed" gets a 404 from FeedServer, and the message starts with the link as it was
        // given.
        Assert.StartsWith("RSS Popper - Failed to subscribe to " + _server.Url + "nofeed: ", _connect.Subscribe(_server.Url + "nofeed"));
    }

    [Fact]
    public void FailingFeedsErrorItemGoesToTheDefaultFolder()
    {
        // The first instance's explorer is closed before the feed list is written directly; the
        // following Load starts a new instance that reads it.
        Outlook.ActiveExplorer().Close();
        _server.Status = 500;
        Feeds feeds = Feeds.Load(null);
        Feed feed = new Feed("f", _server.Url + "feed", "Broken", @"RSS Popper\Broken", true, 0, new Authentication(), false);
        feed.LastSuccessfullRefreshTime = DateTime.Now.AddHours(-1);
        feeds.Add(feed);
        feeds.Save();

        Load();
        Press("Refresh Feeds");
        // The error post goes to the base "RSS Popper" folder, not to the feed's own folder.
        Assert.True(TestData.WaitFor(() => Posts("RSS Popper").Length == 1));
        Assert.Contains("Error reading feed: Broken", File.ReadAllText(Posts("RSS Popper")[0]));
    }

    [Fact]
    public void AfterCloseSubscribeIsStaticAndPlacementIsRestored()
    {
        Office.CommandBar toolbar = Toolbar();
        // Each new Application has empty command bars, so placement values seen after the second
        // Load can only come from data the add-in saved.
        toolbar.Position = Office.MsoBarPosition.msoBarLeft;
        toolbar.Left = 42;
        toolbar.Top = 7;
        toolbar.RowIndex = 3;
        Outlook.ActiveExplorer().Close();

        // Subscribe still works and writes the feed list after the explorer is closed.
        Assert.Equal("RSS Popper - Subscribed to News: A/B", _connect.Subscribe(_server.Url + "feed"));
        Assert.NotNull(Feeds.Load(null).GetFeedByLink(_server.Url + "feed"));

        Connect again = Load();
        toolbar = Toolbar();
        Assert.Equal(Office.MsoBarPosition.msoBarLeft, toolbar.Position);
        Assert.Equal(42, toolbar.Left);
        Assert.Equal(7, toolbar.Top);
        Assert.Equal(3, toolbar.RowIndex);
        Assert.Equal("RSS Popper - Already subscribed to News: A/B", again.Subscribe(_server.Url + "feed"));
    }

    [Fact]
    public void FreshBuildIsNotExpired()
    {
        Assert.False(VersionExpired.IsVersionExpired());
        AssemblyMetadataAttribute stamp = (AssemblyMetadataAttribute)Attribute.GetCustomAttribute(typeof(VersionExpired).Assembly, typeof(AssemblyMetadataAttribute));
        Assert.Equal("BuildDate", stamp.Key);
        // The BuildDate metadata must parse and lie within one day before now, so a build older
        // than a day fails this test.
        Assert.InRange(DateTime.UtcNow - DateTime.Parse(stamp.Value), TimeSpan.Zero, TimeSpan.FromDays(1));
    }

    [Fact]
    public void RefreshIntervalIsCheckedAsWholeMinutesInRange()
    {
        int minutes;
        Assert.Equal(StringHelper.GetResourceString(StringHelper.REFRESH_INTERVAL_MUST_BE_INTEGER), SettingsWindow.CheckRefreshInterval("1.5", 1, 1440, out minutes));
        // The range message is formatted with min and max, so 1 and 1440 give "Refresh interval
        // must be 1..1440".
        Assert.Equal("Refresh interval must be 1..1440", SettingsWindow.CheckRefreshInterval("0", 1, 1440, out minutes));
        Assert.Null(SettingsWindow.CheckRefreshInterval(" 30 ", 1, 1440, out minutes));
        Assert.Equal(30, minutes);
    }

    [Fact]
    public void FeedDialogRefusesAnEmptyLink()
    {
        Assert.Equal("No feed address was given", FeedDialog.CheckLink(" "));
        // A link without a scheme is accepted.
        Assert.Null(FeedDialog.CheckLink("news.example/feed"));
    }

    [Fact]
    public void NewDefaultFolderIsSavedAndFeedsMoveToIt()
    {
        _connect.Subscribe(_server.Url + "feed");
        Outlook.ActiveExplorer().Close();

        using (Controller controller = new Controller(Outlook))
        {
            AppSettings settings = AppSettings.Load();
            settings.DefaultDestinationFolder = "News";
            // Passing true moves the feeds: the feed subscribed under "RSS Popper\News AB" ends up
            // under "News\News AB".
            controller.ApplySettings(settings, true);
        }

        Assert.Equal("News", AppSettings.Load().DefaultDestinationFolder);
        Assert.Equal(@"News\News AB", Feeds.Load(null).GetFeedByLink(_server.Url + "feed").DestinationFolder);
    }
}
