using System;
using System.Collections;
using System.Globalization;
using System.Net;

namespace Rss {
    /**
     * Keeps, per feed ID, the Last-Modified and ETag of the last answer, and sends
     * them back so that an unchanged feed answers 304 (Not Modified).
     */
    public class FeedsWebCacheHandler {
        private class CacheEntry {
            public string LastModified;
            public string ETag;
        }

        private static FeedsWebCacheHandler _instance=new FeedsWebCacheHandler();
        private Hashtable _entries=new Hashtable();

        public static FeedsWebCacheHandler Instance {
            get {
                return _instance;
            }
        }

        /**
         * Add If-Modified-Since / If-None-Match of the feed's last answer to the request.
         */
        public void PrepareRequest(string feedID, HttpWebRequest request) {
            CacheEntry entry;
            lock(_entries) {
                entry=(CacheEntry)_entries[feedID];
            }
            if (entry==null)
                return;
            if (entry.LastModified!=null)
                request.IfModifiedSince=DateTime.Parse(entry.LastModified, CultureInfo.InvariantCulture);
            if (entry.ETag!=null)
                request.Headers.Set("If-None-Match", entry.ETag);
        }

        /**
         * Remember the validators of an answer that was fully handled.
         */
        public void StoreCacheEntry(string feedID, string lastModified, string eTag) {
            CacheEntry entry=new CacheEntry();
            entry.LastModified=lastModified;
            entry.ETag=eTag;
            lock(_entries) {
                if (lastModified==null && eTag==null)
                    _entries.Remove(feedID);
                else
                    _entries[feedID]=entry;
            }
        }

        public string[] ListCacheEntries() {
            lock(_entries) {
                string[] ids=new string[_entries.Count];
                _entries.Keys.CopyTo(ids, 0);
                return ids;
            }
        }

        public void RemoveCacheEntry(string feedID) {
            lock(_entries) {
                _entries.Remove(feedID);
            }
        }
    }
}
