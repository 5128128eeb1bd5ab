using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Rss.Helper;

namespace Rss
{
    /**
     * One subscribed feed: where it is read from, where its items go, and how
     * it is refreshed.
     */
    public class Feed : ICloneable
    {
        /**
         * Folder of the feeds' history files.
         */
        public static string FeedCachePath;

        private string _feedID;
        private string _link;
        private string _title;
        private string _destinationFolder;
        private bool _enabled;
        private int _refreshInterval;
        private Authentication _authentication;
        private bool _downloadEnclosures;
        private DateTime _lastRefresh=DateTime.MinValue;
        private DateTime _lastSuccessfullRefreshTime;
        private DateTime _lastErrorMessageTime=DateTime.MinValue;
        private IWebProxy _webProxy;

        private static ILog _log = new ILog("Rss.Feed");

        /**
         * @param refreshInterval       Seconds between refreshes, 0 for the global interval.
         * @param downloadEnclosures    Whether the items' enclosures are downloaded and attached.
         */
        public Feed(string feedID, string link, string title, string destinationFolder, bool enabled,
            int refreshInterval, Authentication authentication, bool downloadEnclosures)
        {
            _feedID=feedID;
            _link=link;
            _title=title;
            _destinationFolder=destinationFolder;
            _enabled=enabled;
            _refreshInterval=refreshInterval;
            _authentication=authentication;
            _downloadEnclosures=downloadEnclosures;
            // A new feed counts as refreshed at its creation, so a feed that never works
            // still gets its error message after the timeout.
            _lastSuccessfullRefreshTime=DateTime.Now;
        }

        public string FeedID { get { return _feedID; } }
        public string Link { get { return _link; } set { _link=value; } }
        public string Title { get { return _title; } set { _title=value; } }
        public string DestinationFolder { get { return _destinationFolder; } set { _destinationFolder=value; } }
        public bool Enabled { get { return _enabled; } set { _enabled=value; } }
        public int RefreshInterval { get { return _refreshInterval; } set { _refreshInterval=value; } }
        public Authentication Authentication { get { return _authentication; } set { _authentication=value; } }
        public bool DownloadEnclosures { get { return _downloadEnclosures; } set { _downloadEnclosures=value; } }
        public DateTime LastRefresh { get { return _lastRefresh; } set { _lastRefresh=value; } }
        public DateTime LastSuccessfullRefreshTime { get { return _lastSuccessfullRefreshTime; } set { _lastSuccessfullRefreshTime=value; } }
        public DateTime LastErrorMessageTime { get { return _lastErrorMessageTime; } set { _lastErrorMessageTime=value; } }

        public void SetWebProxy(IWebProxy webProxy)
        {
            _webProxy=webProxy;
        }

        public object Clone()
        {
            Feed feed=(Feed)this.MemberwiseClone();
            if (_authentication!=null)
                feed._authentication=(Authentication)_authentication.Clone();
            return feed;
        }

        public string[] GetDestinationFolderParts()
        {
            return _destinationFolder.Split('\\');
        }

        /**
         * Full paths of this feed's history files.
         */
        public StringCollection GetFeedDataFiles()
        {
            StringCollection files=new StringCollection();
            files.Add(HistoryFileName);
            return files;
        }

        private string HistoryFileName
        {
            get { return Path.Combine(FeedCachePath, _feedID+".history"); }
        }

        /**
         * Download the feed and hand each item not seen before to the callback.
         * Items the callback accepts are remembered in the history file.
         */
        public void RefreshFeed(Feeds.OnNewFeedItemArrived onNewFeedItemArrived, ManualResetEvent stopRefreshEvent)
        {
            string lastModified, eTag;
            XmlDocument doc=DownloadFeed(out lastModified, out eTag);
            ArrayList items=NewsParser.GetNewsParser(doc).GetNewsItems(doc);

            StringCollection seen=new StringCollection();
            if (File.Exists(HistoryFileName))
                seen.AddRange(File.ReadAllLines(HistoryFileName));
            StringCollection current=new StringCollection();
            bool complete=true;

            foreach (FeedItem item in items) {
                if (stopRefreshEvent!=null && stopRefreshEvent.WaitOne(0, false)) {
                    complete=false;
                    break;
                }
                // The history keeps one item a line.
                string uuid=Convert.ToString(item.GetUUID()).Replace('\r', ' ').Replace('\n', ' ');
                current.Add(uuid);
                if (seen.Contains(uuid))
                    continue;

                item.FeedID=_feedID;
                item.DestinationFolder=_destinationFolder;
                if (_downloadEnclosures)
                    DownloadEnclosure(item);
                item.BuildHtmlMessageBody();
                if (onNewFeedItemArrived(item))
                    seen.Add(uuid);
                else
                    complete=false;
            }

            // Once every item is delivered, the history needs only the items the feed still has.
            StringCollection history=complete ? current : seen;
            string[] lines=new string[history.Count];
            history.CopyTo(lines, 0);
            File.WriteAllLines(HistoryFileName, lines);

            if (complete)
                FeedsWebCacheHandler.Instance.StoreCacheEntry(_feedID, lastModified, eTag);
        }

        /**
         * Download the feed once and return its title.
         */
        public string FetchTitle()
        {
            string lastModified, eTag;
            XmlDocument doc=DownloadFeed(out lastModified, out eTag);
            return NewsParser.GetNewsParser(doc).GetTitle(doc);
        }

        private XmlDocument DownloadFeed(out string lastModified, out string eTag)
        {
            HttpWebRequest request=BuildRequest(_link);
            FeedsWebCacheHandler.Instance.PrepareRequest(_feedID, request);
            byte[] data;
            using (HttpWebResponse response=(HttpWebResponse)request.GetResponse()) {
                lastModified=response.Headers["Last-Modified"];
                eTag=response.Headers["ETag"];
                data=ReadResponse(response);
            }

            string xml=Encoding.UTF8.GetString(data);
            Match declared=Regex.Match(xml, "^\\W*<\\?xml[^>]*encoding=[\"']([^\"']+)[\"']");
            if (declared.Success && String.Compare(declared.Groups[1].Value, "utf-8", true)!=0)
                xml=Encoding.GetEncoding(declared.Groups[1].Value).GetString(data);

            XmlDocument doc=new XmlDocument();
            doc.XmlResolver=null;
            doc.LoadXml(XmlHelper.FixXml(xml));
            return doc;
        }

        private HttpWebRequest BuildRequest(string link)
        {
            ICredentials credentials=null;
            if (_authentication!=null)
                credentials=_authentication.GetCredential(link);
            return NetHelper.BuildWebRequest(link, _webProxy, credentials);
        }

        /**
         * Read the answer, undoing the gzip/deflate the request asked for.
         */
        private static byte[] ReadResponse(HttpWebResponse response)
        {
            Stream stream=response.GetResponseStream();
            string encoding=(response.ContentEncoding==null) ? "" : response.ContentEncoding.ToLower();
            if (encoding.IndexOf("gzip")>=0)
                stream=new GZipStream(stream, CompressionMode.Decompress);
            else if (encoding.IndexOf("deflate")>=0)
                stream=new DeflateStream(stream, CompressionMode.Decompress);
            using (stream) {
                return IOHelper.ReadStreamToEnd(stream);
            }
        }

        /**
         * Download the item's enclosure to a file of its own and attach it.
         */
        private void DownloadEnclosure(FeedItem item)
        {
            Enclosure enclosure=item.ExtraProperties["enclosure"] as Enclosure;
            if (enclosure==null)
                return;
            try {
                HttpWebRequest request=BuildRequest(enclosure.Url);
                string name=StringHelper.ToValidFileName(Path.GetFileName(request.RequestUri.LocalPath));
                if (name=="")
                    name="enclosure";
                string dir=Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                string fileName=Path.Combine(dir, name);
                using (HttpWebResponse response=(HttpWebResponse)request.GetResponse()) {
                    File.WriteAllBytes(fileName, ReadResponse(response));
                }
                item.AddAttachment(new Attachment(fileName));
            } catch (Exception e) {
                _log.Warn("Failed to download enclosure "+enclosure.Url+": "+e.Message);
            }
        }

        public static DataTable BuildDataTableSkeleton()
        {
            DataTable dataTable=new DataTable("Feeds");
            dataTable.Columns.Add("ID", typeof(string));
            dataTable.Columns.Add("Title", typeof(string));
            dataTable.Columns.Add("Link", typeof(string));
            dataTable.Columns.Add("Folder", typeof(string));
            dataTable.Columns.Add("Refresh Interval (s)", typeof(int));
            dataTable.Columns.Add("Enabled", typeof(bool));
            dataTable.Columns.Add("Last Refresh", typeof(DateTime));
            return dataTable;
        }

        public object[] ToArray()
        {
            return new object[] {_feedID, _title, _link, _destinationFolder, _refreshInterval, _enabled, _lastRefresh};
        }

        public XmlNode ToXml(XmlDocument doc)
        {
            XmlNode node=doc.CreateElement("feed");
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "FeedID", _feedID));
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "Link", _link));
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "Title", _title));
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "DestinationFolder", _destinationFolder));
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "Enabled", _enabled));
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "RefreshInterval", _refreshInterval));
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "DownloadEnclosures", _downloadEnclosures));
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "LastRefresh", _lastRefresh.ToString("o")));
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "LastSuccessfullRefreshTime", _lastSuccessfullRefreshTime.ToString("o")));
            node.AppendChild(XmlHelper.CreateXmlElement(doc, "LastErrorMessageTime", _lastErrorMessageTime.ToString("o")));
            if (_authentication!=null)
                node.AppendChild(_authentication.ToXml(doc));
            return node;
        }

        public static Feed FromXml(XmlNode node)
        {
            Feed feed=new Feed(
                XmlHelper.GetChildString(node, "FeedID"),
                XmlHelper.GetChildString(node, "Link"),
                XmlHelper.GetChildString(node, "Title"),
                XmlHelper.GetChildString(node, "DestinationFolder"),
                bool.Parse(XmlHelper.GetChildString(node, "Enabled")),
                int.Parse(XmlHelper.GetChildString(node, "RefreshInterval")),
                Authentication.FromXml(XmlHelper.SelectSingleNode(node, "Authentication")),
                bool.Parse(XmlHelper.GetChildString(node, "DownloadEnclosures")));
            feed._lastRefresh=ParseTime(node, "LastRefresh", feed._lastRefresh);
            feed._lastSuccessfullRefreshTime=ParseTime(node, "LastSuccessfullRefreshTime", feed._lastSuccessfullRefreshTime);
            feed._lastErrorMessageTime=ParseTime(node, "LastErrorMessageTime", feed._lastErrorMessageTime);
            return feed;
        }

        private static DateTime ParseTime(XmlNode node, string tag, DateTime defaultTime)
        {
            string text=XmlHelper.GetChildString(node, tag);
            if (text==null)
                return defaultTime;
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
