using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Rss;
using Rss.Helper;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace RssPopper.Engine
{
    /// <summary>
    /// Keeps the feeds, refreshes them on a thread of its own and delivers their new items as
    /// posts in Outlook.
    /// </summary>
    public class Controller : IDisposable
    {
        private const int CHECK_INTERVAL_MS = 60 * 1000;
        private const string FEEDS_FILE = "Feeds.xml";
        public const string NO_FEED_ADDRESS = "No feed address was given";

        private static ILog _log = LogManager.GetLogger("Controller");

        private Outlook.Application _application;
        private AppSettings _settings;
        private Feeds _feeds;
        private object _lock = new object();

        private Thread _refreshThread;
        private ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private AutoResetEvent _refreshEvent = new AutoResetEvent(false);
        private bool _forceRefreshAllFeeds = false;

        public Controller(Outlook.Application application)
        {
            _application = application;
            _settings = AppSettings.Load();
            ConfigureLog(_settings);
            _feeds = LoadFeeds();
            _feeds.UpdateGlobalProxyAndAuthentication(_settings.Proxy, _settings.Authentication);

            _refreshThread = new Thread(new ThreadStart(this.Run));
            _refreshThread.IsBackground = true;
            _refreshThread.Start();
        }

        private static void ConfigureLog(AppSettings settings)
        {
            LogManager.Instance.Configure(settings.LogLevel, 1024 * 1024, 5, AppSettings.FeedsFilePath, "RSSPopper.log");
        }

        /// <summary>
        /// Points the feed library at the data folder and loads the saved feeds.
        /// </summary>
        private static Feeds LoadFeeds()
        {
            Feeds.FeedsFilePath = AppSettings.FeedsFilePath;
            Feeds.FeedsFileName = Path.Combine(Feeds.FeedsFilePath, FEEDS_FILE);
            Feed.FeedCachePath = Path.Combine(Feeds.FeedsFilePath, "Cache");
            Directory.CreateDirectory(Feed.FeedCachePath);
            return Feeds.Load(null);
        }

        /// <summary>
        /// Subscribes while no controller runs: loads the saved list, adds the feed and saves.
        /// </summary>
        public static string StaticSubscribe(string url)
        {
            AppSettings settings = AppSettings.Load();
            ConfigureLog(settings);
            return AddSubscription(LoadFeeds(), settings, url);
        }

        public string Subscribe(string url)
        {
            lock (_lock)
            {
                return AddSubscription(_feeds, _settings, url);
            }
        }

        /// <summary>
        /// Fetches the feed once for its title, adds it under the default folder and saves the
        /// list; returns what happened.
        /// </summary>
        private static string AddSubscription(Feeds feeds, AppSettings settings, string url)
        {
            if (url == null || url.Trim() == "")
            {
                return NO_FEED_ADDRESS;
            }
            string link = NetHelper.FixUrl(url);
            Feed existing = feeds.GetFeedByLink(link);
            if (existing != null)
            {
                return "Already subscribed to " + existing.Title;
            }

            Feed feed = new Feed(Guid.NewGuid().ToString(), link, link, settings.DefaultDestinationFolder, true, 0, new Authentication(), false);
            feed.SetWebProxy(settings.Proxy.GetProxy(settings.Authentication));
            try
            {
                string title = feed.FetchTitle();
                if (title != "")
                {
                    feed.Title = title;
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to subscribe to " + link + ": " + e.ToString());
                return "Failed to subscribe to " + link + ": " + e.Message;
            }
            feed.DestinationFolder = settings.DefaultDestinationFolder + @"\" + StringHelper.ToValidFileName(feed.Title);
            feeds.Add(feed);
            feeds.Save();
            return "Subscribed to " + feed.Title;
        }

        /// <summary>
        /// Wakes the refresh thread; with forceRefreshAllFeeds every enabled feed is refreshed,
        /// else only the due ones.
        /// </summary>
        public void RefreshFeeds(bool forceRefreshAllFeeds)
        {
            if (forceRefreshAllFeeds)
            {
                _forceRefreshAllFeeds = true;
            }
            _refreshEvent.Set();
        }

        private void Run()
        {
            WaitHandle[] events = new WaitHandle[] { _stopEvent, _refreshEvent };
            while (WaitHandle.WaitAny(events, CHECK_INTERVAL_MS, false) != 0)
            {
                bool forceRefreshAllFeeds = _forceRefreshAllFeeds;
                _forceRefreshAllFeeds = false;
                try
                {
                    RefreshDueFeeds(forceRefreshAllFeeds);
                }
                catch (Exception e)
                {
                    _log.Error("Refresh failed: " + e.ToString());
                }
            }
        }

        private void RefreshDueFeeds(bool forceRefreshAllFeeds)
        {
            Feeds dueFeeds;
            lock (_lock)
            {
                dueFeeds = _feeds.RefreshClone(forceRefreshAllFeeds, _settings.RefreshInterval);
            }
            if (dueFeeds.FeedsCount == 0)
            {
                return;
            }

            dueFeeds.RefreshFeeds(new Feeds.OnNewFeedItemArrived(PostFeedItem), _stopEvent, true);

            lock (_lock)
            {
                foreach (Feed refreshed in dueFeeds._feeds)
                {
                    Feed kept = _feeds.GetFeedByID(refreshed.FeedID);
                    if (kept != null)
                    {
                        kept.LastSuccessfullRefreshTime = refreshed.LastSuccessfullRefreshTime;
                        kept.LastErrorMessageTime = refreshed.LastErrorMessageTime;
                    }
                }
                _feeds.Save();
            }
        }

        /// <summary>
        /// Posts the item in the folder its DestinationFolder names; an item with no folder goes
        /// to the default folder.
        /// </summary>
        private bool PostFeedItem(FeedItem item)
        {
            try
            {
                Outlook.MAPIFolder folder = GetFolder(item.DestinationFolder != null ? item.DestinationFolder : _settings.DefaultDestinationFolder);
                Outlook.PostItem post = (Outlook.PostItem)folder.Items.Add(Outlook.OlItemType.olPostItem);
                post.Subject = item.GetCleanTitle();
                post.HTMLBody = item.HtmlMessageBody;
                foreach (Attachment attachment in item.Attachments)
                {
                    post.Attachments.Add(attachment.FileName);
                }
                post.Post();
                return true;
            }
            catch (Exception e)
            {
                _log.Error("Failed to post item " + item.Link + ": " + e.ToString());
                return false;
            }
            finally
            {
                // Each enclosure was downloaded into a folder of its own.
                foreach (Attachment attachment in item.Attachments)
                {
                    try
                    {
                        Directory.Delete(Path.GetDirectoryName(attachment.FileName), true);
                    }
                    catch (Exception e)
                    {
                        _log.Warn("Failed to delete " + attachment.FileName + ": " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the \-separated folder path from the default store's root, creating what is
        /// missing.
        /// </summary>
        private Outlook.MAPIFolder GetFolder(string path)
        {
            Outlook.MAPIFolder folder = (Outlook.MAPIFolder)_application.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Parent;
            foreach (string name in path.Split('\\'))
            {
                Outlook.MAPIFolder child = null;
                foreach (Outlook.MAPIFolder subFolder in folder.Folders)
                {
                    if (subFolder.Name == name)
                    {
                        child = subFolder;
                        break;
                    }
                }
                folder = child != null ? child : folder.Folders.Add(name);
            }
            return folder;
        }

        /// <summary>
        /// Opens the feeds window on a copy of the feeds; OK keeps and saves the copy.
        /// </summary>
        public void ModifyFeeds()
        {
            Feeds feeds;
            lock (_lock)
            {
                feeds = (Feeds)_feeds.Clone();
            }
            using (FeedsWindow window = new FeedsWindow(feeds, _settings.DefaultDestinationFolder))
            {
                if (window.ShowDialog() == DialogResult.OK)
                {
                    lock (_lock)
                    {
                        feeds.UpdateGlobalProxyAndAuthentication(_settings.Proxy, _settings.Authentication);
                        _feeds = feeds;
                        _feeds.Save();
                    }
                }
            }
        }

        public void SettingsWindows()
        {
            using (SettingsWindow window = new SettingsWindow(_settings))
            {
                if (window.ShowDialog() == DialogResult.OK)
                {
                    ApplySettings(window.Settings, window.MoveFeeds);
                }
            }
        }

        /// <summary>
        /// Saves the new settings and applies them; with moveFeeds, the feeds under the old
        /// default folder move to the new one.
        /// </summary>
        public void ApplySettings(AppSettings settings, bool moveFeeds)
        {
            lock (_lock)
            {
                if (moveFeeds)
                {
                    _feeds.MoveFeedsBaseFolder(_settings.DefaultDestinationFolder, settings.DefaultDestinationFolder);
                }
                _settings = settings;
                _settings.Save();
                ConfigureLog(_settings);
                _feeds.UpdateGlobalProxyAndAuthentication(_settings.Proxy, _settings.Authentication);
                _feeds.Save();
            }
        }

        public void AboutWindow()
        {
            GuiHelper.MessageBox("RSS Popper " + typeof(Controller).Assembly.GetName().Version);
        }

        /// <summary>
        /// Stops the refresh thread, ending a refresh under way, and saves the feeds.
        /// </summary>
        public void Dispose()
        {
            _stopEvent.Set();
            _refreshThread.Join();
            lock (_lock)
            {
                _feeds.Save();
            }
        }
    }
}
