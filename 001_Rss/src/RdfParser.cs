/*
 * Turns the items of an RSS 1.0 (RDF) document into FeedItem objects, filling author, text,
 * culture and date from Dublin Core and content elements.
 */
using System;
using System.Xml;
using System.Collections;
using Rss.Helper;

namespace Rss
{
    public class RdfParser : NewsParser
    {
        public override ArrayList GetNewsItems(XmlDocument doc)
        {
            ArrayList items = new ArrayList();

	        string parentTitle=GetTitle(doc);

            XmlNode[] itemNodes = XmlHelper.SelectNodes(doc, "/rdf:RDF/item");
            foreach (XmlNode itemNode in itemNodes)
            {
                FeedItem i = new FeedItem();
		        i.Author=GetChildString(itemNode, "dc:creator");
		        // A missing or empty dc:creator falls back to the channel title, which may itself
		        // be "".
		        if (i.Author==null || i.Author=="")
			        i.Author=parentTitle;

                i.Title = GetChildString(itemNode, "title");
                i.Link = GetChildString(itemNode, "link");
                i.Guid= GetChildString(itemNode, "guid");
                i.Description = GetChildString(itemNode, "content:encoded");
                // description is used only when content:encoded is absent; an empty
                // content:encoded is kept.
                if (i.Description == null) {
                    i.Description = GetChildString(itemNode, "description");
			    }

			    string culture=GetChildString(itemNode, "dc:language");
			    if (culture!=null) {
				    // An unknown culture name is logged, and the item keeps its en-US default.
				    try {
					    i.Culture=new System.Globalization.CultureInfo(culture);
				    } catch (Exception ex) {
					    log.Error("Failed to load culture for item. Exception: " + ex.ToString());
				    }
			    }

			    string date=GetChildString(itemNode, "dc:date");
			    DateTime utcDate=DateHelper.Parse(date);
			    i.PublicationDate=utcDate;

                items.Add(i);
            }

            return items;
        }

	    /// <summary>
	    /// Returns "" rather than null when there is no channel title, so callers can always use
	    /// the result as text.
	    /// </summary>
	    public override string GetTitle(XmlDocument doc) {
		    // RSS 1.0 supports channel/title
		    XmlNode xRoot=XmlHelper.SelectSingleNode(doc, "/rdf:RDF/channel/title");
		    if (xRoot!=null) {
			    return(xRoot.InnerText.Trim());
		    }
		
		    return("");
	    }
    }
}
