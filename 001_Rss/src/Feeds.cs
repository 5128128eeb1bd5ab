/*
 * Keeps the configured feed list, saves and loads it, and drives refreshing. Load reads the file
 * through SerializeHelper or falls back to defaults, then deletes cache files that no feed claims.
 * Most members lock the _feeds list, and nested locks from the same thread are allowed.
 * RefreshClone picks the feeds that are due and returns clones of them, which RefreshFeeds or
 * FeedRefreshThread then refresh. A failure becomes a synthetic FeedItem passed to the same
 * callback through SendErrorMessage. OPML import and export map outline nesting to
 * backslash-separated destination folders.
 */
using System;
using Rss.Helper;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using System.Data;
using System.Globalization;
using System.IO;

namespace Rss
{
    [XmlRoot("feeds")]
    [XmlInclude(typeof(Feed))]
    public class Feeds : ICloneable,IXmlSerialize
    {
	    /// <summary>
	    /// This is the number of minutes that must pass after a feed's last successful refresh
	    /// before a failure may produce an error item.
	    /// </summary>
	    [XmlIgnore]
	    public const int FeedErrorTimeoutMin=15;

        /// <summary>
        /// The list is public so XmlSerializer writes each entry as a &lt;feed&gt; element; it is
        /// also the object the members below lock on.
        /// </summary>
        [XmlElement("feed")]
        public ArrayList _feeds = new ArrayList();

        /// <summary>
        /// Load and Save use these static names, so they must be set before either is called.
        /// </summary>
        [XmlIgnore]
        public static string FeedsFileName;
        [XmlIgnore]
        public static string FeedsFilePath;

        public Feeds()
        {
        }

        /// <summary>
        /// When SerializeHelper returns null, the defaults are added through Add, which drops
        /// entries that are null or have an empty link. Cache pruning runs in either case.
        /// </summary>
        public static Feeds Load(ArrayList defaultFeeds)
        {
            _log.Debug("Starting feeds load");        
            Feeds feeds = (Feeds)SerializeHelper.Load(FeedsFileName, new Feeds());

            if (feeds == null)
            {
                feeds = new Feeds();
                if (defaultFeeds != null)
                {
                    foreach (Feed f in defaultFeeds)
                    {
                        feeds.Add(f);
                    }
                }
            }

            RemoveObsoleteCacheFiles(feeds);

            return feeds;
        }

        /**
         * Remove obsolete cache files.
         */
        private static void RemoveObsoleteCacheFiles(Feeds feeds) {
            // Get a valid cache file list
            StringCollection validFeedCaches = new StringCollection();           
            // The names of every feed's data files are collected here. Cache files are later
            // matched against them as exact strings in the form Directory.GetFiles returns, so a
            // file named any other way is deleted.
            foreach (Feed f in feeds._feeds) {
                StringCollection files=f.GetFeedDataFiles();
                foreach (string name in files)
	                validFeedCaches.Add(name);
            }

            string[] cachedFiles=null;
            try {
                cachedFiles=Directory.GetFiles(Feed.FeedCachePath,"*.*");
            } catch (Exception e) {
                _log.Warn("Failed to get history data files. "+e.Message);
                _log.Debug(e.ToString());
                // If the cache directory can't be listed, nothing is deleted.
                return;
            }

            // Delete obsolete cache
            foreach (string cachedFile in cachedFiles) {
                int pos=validFeedCaches.IndexOf(cachedFile);
                if (pos<0) {
                    _log.Info("Delete old history file: "+cachedFile);
                    IOHelper.ForceDelete(cachedFile);
                }
            }
        }

        public void Save()
        {
            lock (_feeds)
            {
                // A failed store throws before any web cache entry is removed. After that, every
                // cache entry whose ID no longer matches a FeedID is dropped.
                if (SerializeHelper.Store(FeedsFileName, this) == false)
                {
                    throw new Exception(String.Format("Failed to save file {0}, Check log.", FeedsFileName));
                }

                // Also remove old feed data files

                string[] validCacheIds=FeedsWebCacheHandler.Instance.ListCacheEntries();
                if (validCacheIds!=null) {
                    foreach (string cachedId in validCacheIds) {
                        if (GetFeedByID(cachedId)==null) {
                            FeedsWebCacheHandler.Instance.RemoveCacheEntry(cachedId);
                        }
                    }
                }
            }
        }

	    // Public interface

		/**
		 * Add feed to the config list.
		 */
        public bool Add(Feed feed)
		{
			// Only null feeds and feeds with an empty link are refused; a duplicate link or ID is
			// still added.
			lock(_feeds) {
				if (feed==null)
					return(false);
				if (feed.Link==null || feed.Link=="")
					return(false);

				_feeds.Add(feed);
				return(true);
			}
		}

	    /**
	     * Remove feed.
	     */
	    public bool RemoveByID(string feedID) {
			lock(_feeds) {
				if (feedID==null)
					return(false);
		
				// Only the first feed with a matching ID is removed.
				for (int n=0;n<_feeds.Count;n++) {
					if (((Feed)_feeds[n]).FeedID==feedID) {
						_feeds.RemoveAt(n);
						return(true);
					}
				}
				return(false);
			}
	    }

	    /**
	     * Get feed entity by link.
	     */
	    public Feed GetFeedByLink(string link) {
			lock(_feeds) {
				// The link comparison is an exact, case-sensitive string match, and the first
				// match wins.
				foreach (Feed f in _feeds) {
					if (f.Link==link)
						return(f);
				}
				return(null);
			}
	    }

	    /**
	     * Get feed entity by ID. 
	     */
        public Feed GetFeedByID(string feedID)
        {
			lock(_feeds) {
				foreach (Feed f in _feeds) {
					if (f.FeedID==feedID)
						return(f);
				}
				return(null);
			}
        }

	    /**
	     * Update feed with global proxy and authentication
	     */
	    public void UpdateGlobalProxyAndAuthentication(Proxy globalProxy, Authentication globalAuthentication) {
		    // globalProxy.GetProxy is called once for each feed.
		    foreach (Feed f in _feeds) {
			    f.SetWebProxy(globalProxy.GetProxy(globalAuthentication));
		    }
	    }

	    /**
	     * Go thru each enabled feed and refresh it.
	     * 
	     * @param   onNewFeedItemArrived    Callback when new news is found.
	     */
	    public void RefreshFeeds(OnNewFeedItemArrived onNewFeedItemArrived, ManualResetEvent stopRefreshEvent, bool sendErrorEmails)
	    {
			// Feeds are refreshed one after another while the list stays locked, so other locking
			// members wait until all feeds finish. The success time is set only when RefreshFeed
			// returns normally.
			lock(_feeds) {
				foreach (Feed f in _feeds) {
                    try {
					    if (f.Enabled) {
					        f.RefreshFeed(onNewFeedItemArrived, stopRefreshEvent);
					        f.LastSuccessfullRefreshTime=DateTime.Now;
					    }
					} catch (Exception e) {
					    // Catch WebExceptions that inform of not modified resource
					    bool isNotModified=false;
					    // An HTTP 304 response arrives as a WebException. It counts as "no news",
					    // so it isn't logged or reported, and it doesn't update the success time
					    // either.
					    if (e is WebException) {
					        WebException w=(WebException)e;
					        if (w.Response is HttpWebResponse) {
					            HttpWebResponse httpResponse=(HttpWebResponse)w.Response;
					            if (httpResponse!=null && httpResponse.StatusCode==HttpStatusCode.NotModified) {
					                isNotModified=true;
					            }
					        }
					    }
					    if (!isNotModified) {
                            // We ignore exception with NotModified, log error otherwise
                            string errMsg=String.Format("Failed to refresh feed {0}, got exception {1}",f.Link,e.ToString());
                            _log.Error(errMsg);

                            // An error item needs both a callback and sendErrorEmails; otherwise
                            // the failure is only logged.
                            if (onNewFeedItemArrived!=null) {
                                if (sendErrorEmails) {
                                    SendErrorMessage(f, e, onNewFeedItemArrived);
                                }
                            }
                        }
                    }
				}
			}
	    }
        /// <summary>
        /// Blocks until at most threadsLimit threads remain in the list. Each pass first removes
        /// the threads whose ThreadDone is already set, then waits on all remaining handles until
        /// any one is set, and loops to remove it. For example, with 5 running threads and a limit
        /// of 4, the loop exits once one of them finishes.
        /// </summary>
        private void WaitForRefreshThreads(ArrayList refreshThreads, int threadsLimit) {
            if (refreshThreads.Count==0)
                return;

	        while (refreshThreads.Count>threadsLimit) {
	            for (int n=0;n<refreshThreads.Count;n++) {
		            if (((FeedRefreshThread)refreshThreads[n]).ThreadDone.WaitOne(0,true)) {
			            // remove
			            refreshThreads.RemoveAt(n);
			            // Stepping back keeps the next element, which RemoveAt shifted into slot
			            // n, from being skipped.
			            n--;
		            }
	            }

	            if (refreshThreads.Count<=threadsLimit) {
		            // We have found at least one completed thread...just go on
		            break;
	            }

	            // Wait for any thread
	            WaitHandle[] mres=new WaitHandle[refreshThreads.Count];
	            for (int n=0;n<refreshThreads.Count;n++) {
		            mres[n]=((FeedRefreshThread)refreshThreads[n]).ThreadDone;
	            }
	            WaitHandle.WaitAny(mres);
            }	        
        }

        internal static void SendErrorMessage(Feed feed, Exception exception, OnNewFeedItemArrived onNewFeedItemArrived)
        {
	        try {
		        // Send a notification about the failure, as specified in [FeedErrorTimeoutMin] interval
		        bool doNotifyUser=false;
		        // An error item is sent only when failures have lasted more than
		        // FeedErrorTimeoutMin since the last success and none was sent since that success.
		        // For example, with a success at 10:00 and a failure at 10:20, an item is sent and
		        // stamped 10:20. A failure at 10:30 sends nothing, because 10:20 is not earlier
		        // than 10:00, until a new success resets it.
		        if (feed.LastSuccessfullRefreshTime.AddMinutes(FeedErrorTimeoutMin)<DateTime.Now) {
			        if (feed.LastErrorMessageTime<feed.LastSuccessfullRefreshTime) {
				        doNotifyUser=true;
			        }
		        }

		        if (doNotifyUser) {
			        FeedItem errorItem=new FeedItem();
			        errorItem.Culture=new CultureInfo("en-US");
			        errorItem.Author="RSS Popper";
			        errorItem.Description="Failed while reading feed: "+WebUtility.HtmlEncode(feed.Title)+"<BR><BR> Message: "+WebUtility.HtmlEncode(exception.Message);
			        errorItem.DestinationFolder=null;
			        errorItem.FeedID=feed.FeedID;
			        errorItem.Link="http://www.newsmailer.example";
			        errorItem.PublicationDate=DateTime.Now;
			        errorItem.Title="Error reading feed: "+feed.Title;
			        // The body must be built before the callback, since HtmlMessageBody is null
			        // until then.
			        errorItem.BuildHtmlMessageBody();
			        
			        // Notify
			        onNewFeedItemArrived(errorItem);

			        // The callback's return value is ignored. If the callback throws, this stamp
			        // is skipped, so the next failure tries again.
			        feed.LastErrorMessageTime=DateTime.Now;
		        }
	        } catch (Exception e) {
		        // Every exception is swallowed so that a failed notification never escapes into a
		        // refresh loop.
		        _log.Fatal("Failed to send error message to the user: "+e.ToString());
	        }
	    }


        public object Clone()
        {
            // Each Feed is cloned, so changes to the copy's entries don't reach this list.
            Feeds feeds = new Feeds();
            feeds._feeds = new ArrayList();
			lock(_feeds) {
				foreach (Feed f in _feeds)
					feeds._feeds.Add(f.Clone());
			}
            return feeds;
        }

	    /**
	     * Move feeds files structure to new destination.
	     */
	    public void MoveFeedsBaseFolder(string oldBaseFolder, string newBaseFolder) {
		    foreach (Feed f in _feeds) {
			    // A trailing backslash is added to both sides so that only whole folder components
			    // match. With old "A\News", the folder "A\News\Tech" becomes new+"\Tech", while
			    // "A\NewsOld" is untouched because "A\NewsOld\" doesn't start with "A\News\".
			    if ((f.DestinationFolder+@"\").StartsWith(oldBaseFolder+@"\")) {
				    if (f.DestinationFolder!=oldBaseFolder) {
					    f.DestinationFolder=newBaseFolder+f.DestinationFolder.Substring(oldBaseFolder.Length);
				    } else {
					    f.DestinationFolder=newBaseFolder;
				    }
			    }
		    }
	    }

        public Feeds RefreshClone(bool forceRefreshAllFeeds, int globalRefreshInterval)
        {
	        Feeds feeds=new Feeds();
			feeds._feeds = new ArrayList();
			lock(_feeds) {
				foreach (Feed f in _feeds)
				{
			        if (f.Enabled)
			        {
			            // RefreshInterval is in seconds, and 0 means the global interval is used.
			            // A negative interval is never due unless forced. For example, interval
			            // 300 with LastRefresh at 10:00:00 is due from 10:05:00.
			            if ((f.RefreshInterval>0 && f.LastRefresh.AddSeconds(f.RefreshInterval)<=DateTime.Now)
			                || (f.RefreshInterval==0 && f.LastRefresh.AddSeconds(globalRefreshInterval)<=DateTime.Now)
			                || forceRefreshAllFeeds)
			            {
			                // LastRefresh on the original is stamped before cloning, so the next
			                // call skips this feed even if the cloned refresh fails.
			                f.LastRefresh=DateTime.Now;
			                feeds._feeds.Add(f.Clone());
			            }
			        }
				}
			}

	        return(feeds);
	    }

		public int FeedsCount {
			get {
				return(_feeds.Count);
			} 
		}

		public DataTable ToDataTable() {
			DataTable dataTable = Feed.BuildDataTableSkeleton();
			// Rows follow list order, and each ToArray must match the columns of the skeleton.
			foreach (Feed f in _feeds) {
				dataTable.Rows.Add(f.ToArray());
			}

			return(dataTable);
		}

		private string OpmlGetTitleFromNode(XmlNode node) {
			// The title attribute is preferred over text, and null means neither exists.
			if (node.Attributes["title"]!=null) {
				return(node.Attributes["title"].Value);
			}
			if (node.Attributes["text"]!=null) {
				return(node.Attributes["text"].Value);
			}
			return(null);
		}

		/**
		 * Import OPML into feeds.
		 */
		public int ImportOpml(Stream stream, string baseDestinationFolder, bool createSeparateFolderPerFeed) {
			// Returns -1 on any failure, and feeds added before the failure stay in the list. With
			// XmlResolver set to null, external resources are not fetched while loading.
			int importedFeedCount=0;
			lock(_feeds) {
				try {
					XmlDocument xDoc=new XmlDocument();
					xDoc.XmlResolver=null;
					xDoc.Load(stream);

					// Outlines at any depth are visited; those without xmlUrl act only as folders.
					XmlNodeList outlines=xDoc.SelectNodes("/descendant::outline");
					foreach (XmlNode outline in outlines) {
						if (outline.Attributes["xmlUrl"]!=null) {
							// outline attributes
							// xmlUrl
							// title
							// text							
							string destinationFolder="";
							// Walks up through the enclosing outlines and prepends each titled
							// one; untitled levels are skipped. For example, with base "B" and
							// ancestors "Tech" > "Blogs", the result is "B\Tech\Blogs".
							for (XmlNode p=outline.ParentNode;p.Name=="outline";p=p.ParentNode) {
								if (OpmlGetTitleFromNode(p)!=null) {
									if (destinationFolder!="") {
										destinationFolder=OpmlGetTitleFromNode(p)+@"\"+destinationFolder;
									} else {
										destinationFolder=OpmlGetTitleFromNode(p);
									}
								}
							}
							if (destinationFolder!="") {
								destinationFolder=baseDestinationFolder+@"\"+destinationFolder;
							} else {
								destinationFolder=baseDestinationFolder;
							}

							string link=outline.Attributes["xmlUrl"].Value;
							string title="Dummy Title";
							if (OpmlGetTitleFromNode(outline)!=null) {
							    title=OpmlGetTitleFromNode(outline);
							    // An empty feed title adds no extra folder level.
							    if (createSeparateFolderPerFeed && title!="") {
								    destinationFolder=destinationFolder+@"\"+title;
							    }
							}

							// Links already present are skipped, including ones added earlier from
							// the same file.
							if (GetFeedByLink(link)==null) {
								Authentication auth=new Authentication();
								auth.Mode=EAuthenticationMode.None;
								// The new feed gets a fresh GUID string as its ID and no
								// authentication.
								Feed f=new Feed(Guid.NewGuid().ToString(), link, title, destinationFolder, true, 0, auth, false);
								_feeds.Add(f);
								importedFeedCount++;
							}
						}
					}
				} catch (Exception e) {
					_log.Error("Failed to load OPML. Exception : "+e.ToString());
					return(-1);
				}
			}
			return(importedFeedCount);
		}

		/// <summary>
		/// Returns false on any failure and true once the document is written to the stream.
		/// </summary>
		public bool ExportOpml(Stream stream) {
			lock(_feeds) {
				try {
					XmlDocument xDoc=new XmlDocument();
					xDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><opml />");
					XmlAttribute attribute=xDoc.CreateAttribute("version");
					attribute.Value="1.0";
					xDoc.DocumentElement.Attributes.Append(attribute);

					XmlElement head=xDoc.CreateElement("head");
					xDoc.DocumentElement.AppendChild(head);

					XmlElement body=xDoc.CreateElement("body");
					xDoc.DocumentElement.AppendChild(body);

					// Foreach feed, build a tree structure
					foreach (Feed f in _feeds) {
						XmlElement feedOutline=xDoc.CreateElement("outline");
						attribute=xDoc.CreateAttribute("title");
						attribute.Value=f.Title;
						feedOutline.Attributes.Append(attribute);

						attribute=xDoc.CreateAttribute("xmlUrl");
						attribute.Value=f.Link;
						feedOutline.Attributes.Append(attribute);

						// Split folder
						string[] treeParts=f.GetDestinationFolderParts();

						// The walk starts at part index 1, so treeParts[0] never becomes an
						// outline level.
						ExportOpmlTree(body, treeParts, 1, feedOutline);
					}

					xDoc.Save(stream);
				} catch (Exception e) {
					_log.Error("Failed to write OPML : "+e.ToString());
					return(false);
				}
				return(true);
			}
		}

		/// <summary>
		/// Descends through the folder parts and reuses a child outline whose title equals the
		/// current part, or creates one. The feed outline is appended once the parts run out. For
		/// example, parts ["B","Tech","Blogs"] give body/Tech/Blogs/feed, and feeds sharing a
		/// folder end up under the same outline. The title lookup assumes every child carries a
		/// title, as the outlines built here do.
		/// </summary>
		private void ExportOpmlTree(XmlNode parent, string[] treeParts, int currentTreePart, XmlElement targetOutline) {
			if (treeParts.Length<=currentTreePart) {
				// This is it...
				parent.AppendChild(targetOutline);
				return;
			}

			string currentTreePartName=treeParts[currentTreePart];
			for (int n=0;n<parent.ChildNodes.Count;n++) {
				if (parent.ChildNodes[n].Attributes["title"].Value==currentTreePartName) {					
					// Go in
					ExportOpmlTree(parent.ChildNodes[n], treeParts, currentTreePart+1, targetOutline);
					return;
				}
			}
			
			// Create the missing part of the tree.
			XmlElement xNode=parent.OwnerDocument.CreateElement("outline");
			XmlAttribute attribute=parent.OwnerDocument.CreateAttribute("title");
			attribute.Value=currentTreePartName;
			xNode.Attributes.Append(attribute);
			parent.AppendChild(xNode);
			
			// Go in			
			ExportOpmlTree(xNode, treeParts, currentTreePart+1, targetOutline);
		}

        public XmlDocument ToXml()
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument();

            XmlNode node = XmlHelper.CreateRootElement(doc, "feeds");
            doc.AppendChild(node);

            foreach (Feed f in _feeds)
            {
                node.AppendChild(f.ToXml(doc));
            }

            return doc;
        }

        public void FromXml(XmlDocument doc)
        {
            // The list is replaced wholesale, not merged, with one Feed per /feeds/feed node.
            _feeds = new ArrayList();
            XmlNodeList nodeList = doc.SelectNodes("/feeds/feed");
            foreach (XmlNode node in nodeList)
            {
                _feeds.Add(Feed.FromXml(node));
            }
        }

        [XmlIgnore]
        private static ILog _log = new ILog("Rss.Feeds");
        
        /// <summary>
        /// Callers shown here ignore the returned bool.
        /// </summary>
        public delegate bool OnNewFeedItemArrived(FeedItem item);
    }
    
    /**
     * Class used to refresh a feed with members from a higher
     * scope.
     */
    internal class FeedRefreshThread
    {
        private Feed _feed;
        private ManualResetEvent _stopRefreshEvent;
	    private Feeds.OnNewFeedItemArrived _onNewFeedItemArrived;
	    private bool _sendErrorEmails;

	    private Thread _feedThread;
	    private ManualResetEvent _threadDone;
	    public ManualResetEvent ThreadDone {
		    get {
			    return(_threadDone);
		    }
	    }


	    private static ILog _log = new ILog("Rss.FeedRefresh");

        internal FeedRefreshThread(
	        Feed feed, 
	        Feeds.OnNewFeedItemArrived onNewFeedItemArrived,
	        ManualResetEvent stopRefreshEvent, 
	        bool sendErrorEmails) {

	        _feed=feed;
	        _stopRefreshEvent=stopRefreshEvent;
	        _onNewFeedItemArrived=onNewFeedItemArrived;
	        _sendErrorEmails=sendErrorEmails;

	        // ThreadDone is created unset before the thread starts, so waiters can use it at once.
	        _threadDone=new ManualResetEvent(false);

	        _feedThread=new Thread(new ThreadStart(this.Run));
	        _feedThread.Start();

        }

        /// <summary>
        /// The finally block sets ThreadDone even after a failure, so a waiter in
        /// WaitForRefreshThreads is always released. The inner catch swallows logging or
        /// notification errors, because an unhandled exception on a thread would end the process.
        /// </summary>
        internal void Run()
        {
	        _log.Debug("Starting refresh thread for feed: "+_feed.Title);
	        try {
		        if (_feed.Enabled) {
			        _feed.RefreshFeed(_onNewFeedItemArrived, _stopRefreshEvent);
			        _feed.LastSuccessfullRefreshTime=System.DateTime.Now;
		        }
	        } catch (Exception e) {
		        try {
			        // If the feed failed, send error msg item if time allows.
			        string errMsg=String.Format("Failed to refresh feed {0}, got exception {1}",_feed.Link,e.ToString());
			        _log.Error(errMsg);

			        if (_onNewFeedItemArrived!=null && _sendErrorEmails) {
				        Feeds.SendErrorMessage(_feed, e, _onNewFeedItemArrived);
			        }
		        } catch {
			        // Ignore...
		        }
	        } finally {
		        // Indicate finish event
		        _threadDone.Set();
	        }
	        _log.Debug("Leaving refresh thread for feed: "+_feed.Title);
        }
    }
}
