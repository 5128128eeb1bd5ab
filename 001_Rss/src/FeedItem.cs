/*
 * Holds one news entry's fields, an open-ended property table and an attachment list, and renders
 * them into an HTML message body. Parsers set the plain properties. BuildHtmlMessageBody must run
 * after Description, Link, Culture and an "enclosure" entry are in place, because HtmlMessageBody
 * stays null until it or SetHtmlMessageBody is called. GetUUID gives the identity of the entry,
 * and GetCleanTitle gives a markup-free title.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Net;

namespace Rss {
    public class FeedItem {
        public string Author {
            get {
                return _author;
            }
            set {
                _author = value;
            }
        }

        public DateTime PublicationDate {
            get {
                return _publicationDate;
            }
            set {
                _publicationDate = value;
            }
        }

        public string Title {
            get {
                return _title;
            }
            set {
                _title = value;
            }
        }

        public string Description {
            get {
                return _description;
            }
            set {
                _description = value;
            }
        }

        public string Link {
            get {
                return _link;
            }
            set {
                _link = value;
            }
        }

        public CultureInfo Culture {
            get {
                return _culture;
            }
            set {
                _culture = value;
            }
        }

        public string FeedID {
            get {
                return _feedID;
            }
            set {
                _feedID = value;
            }
        }

        public string Guid {
            get {
                return _guid;
            }

            set {
                _guid=value;
            }
        }

        /// <summary>
        /// The table is created with the item and cannot be replaced, only filled;
        /// BuildHtmlMessageBody reads only its "enclosure" key.
        /// </summary>
        public Hashtable ExtraProperties {
            get {
                return _extraProperties;
            }
        }

        public ArrayList Attachments {
            get {
                return _attachments;
            }
        }

        private string _author;
        private DateTime _publicationDate;
        private string _title;
        private string _description;
        private string _link;
        private string _destinationFolder;
        private string _feedID;
        /// <summary>
        /// A null guid makes GetUUID fall back to the link and title.
        /// </summary>
        private string _guid=null;
        private Hashtable _extraProperties = new Hashtable();
        private ArrayList _attachments;

        /// <summary>
        /// Every item starts as en-US; setting Culture to null makes BuildHtmlMessageBody skip the
        /// right-to-left check.
        /// </summary>
        private CultureInfo _culture=new CultureInfo("en-US");
        
        public FeedItem() {
            _attachments=new ArrayList();
        }

        public void AddAttachment(Attachment attach) {
            _attachments.Add(attach);
        }

        /**
         * The Old UUID (used for "views" build before 
         * GUID was an option).
         */
        public string GetOldUUID() {
            // This is the same value GetUUID falls back to when neither guid nor title is set.
            return _link;
        }

        /**
         * Returns a UUID. Try to find one from RSS support, 
         * otherwise thru it away...
         */
        public string GetUUID() {
            // The order is guid, then link plus title, then link alone. For example, link "L" with
            // title "T" gives "L#T". A null link with title "T" gives "#T", because concatenation
            // treats null as empty.
            if (_guid != null)
                return _guid;

            if (_title != null)
                return _link+"#"+_title;

            return _link;
        }

        /**
         * The destination folder name. 
         */
        public string DestinationFolder {
            get {
                return(_destinationFolder);
            }
            set {
                _destinationFolder=value;
            }
        }

        public static string CRLF="\r\n";
        
        [XmlIgnore]
        private string _htmlMessageBody=null;
        
        [XmlIgnore]
        public string HtmlMessageBody {
            get {
                return _htmlMessageBody;
            }
        }
        
        internal void BuildHtmlMessageBody() {
            StringBuilder msg=new StringBuilder();
            msg.Append("<HTML><BODY>");

            // Arabic and Hebrew descriptions are wrapped in a right-to-left span; the closing
            // check below must use the same condition so the tags stay balanced.
            if (this.Culture!=null) {
                if (this.Culture.ThreeLetterWindowsLanguageName=="ARA" || this.Culture.ThreeLetterWindowsLanguageName=="HEB") {
                    msg.Append("<SPAN DIR=\"RTL\">");
                }
            }

            msg.Append("<P>");
            // Description is appended without encoding, so markup it carries is rendered; a null
            // description gives an empty paragraph.
            string descr=this.Description;
            if (descr==null)
                descr="";
            msg.Append(descr);
            msg.Append("</P>");

            if (this.Culture!=null) {
                if (this.Culture.ThreeLetterWindowsLanguageName=="ARA" || this.Culture.ThreeLetterWindowsLanguageName=="HEB") {
                    msg.Append("</SPAN>");
                }
            }

            msg.Append("<P ALIGN=\"LEFT\">");
            if (this.Link!=null) {
                msg.Append("<A HREF=\""+WebUtility.HtmlEncode(this.Link)+"\">Read more</A><BR /><BR />");
            }
            
            // Both checks are needed so that a value of another type stored under "enclosure" is
            // skipped instead of failing the cast.
            if (this.ExtraProperties.Contains("enclosure") && (this.ExtraProperties["enclosure"] is Enclosure)) {
                Enclosure content=(Enclosure)this.ExtraProperties["enclosure"];
                string contentEl=String.Format("<A HREF=\"{0}\">Media link {1}</A><BR /><BR />",WebUtility.HtmlEncode(Convert.ToString(content.Url)),WebUtility.HtmlEncode(content.ToString()));
                msg.Append(contentEl);
            }

            msg.Append("</P>");
            msg.Append("</BODY></HTML>");    
            _htmlMessageBody=msg.ToString();
        }

        internal void SetHtmlMessageBody(string str) {
            _htmlMessageBody=str;
        }

        /// <summary>
        /// Strips markup by parsing the title as XML and taking its text. A title that doesn't
        /// start with "&lt;" is wrapped in &lt;A&gt; so it has a single root. For example, " Hi
        /// &lt;b&gt;x&lt;/b&gt; &amp;amp; y" becomes "Hi x &amp; y". When parsing fails, such as "a
        /// &lt; b" or two sibling root tags, the trimmed raw title is returned. A null title throws
        /// inside the try and yields "".
        /// </summary>
        public string GetCleanTitle() {
            string title;
            try {
                title=_title.Trim();

                if (!title.StartsWith("<")) 
                    title="<A>"+title+"</A>";

                XmlDocument doc=new XmlDocument();
                doc.LoadXml(title);
                title=doc.InnerText;
            } catch {
                title=(_title ?? "").Trim();
            }

            return title;
        }
    }
}
