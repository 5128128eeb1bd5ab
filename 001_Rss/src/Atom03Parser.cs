/*
 * Turns an Atom 0.3 feed document into a list of FeedItem objects. GetNewsItems reads the feed
 * title and the feed's xml:lang culture once, then walks each /feed/entry and fills in author, id,
 * title, alternate link, description and publication date. GetContent supplies the description by
 * decoding the entry's content element according to its mode attribute, and the entry's summary is
 * used instead when there is no content element. GetTitle provides both the feed title and the
 * fallback author for entries that have none.
 */
using System;
using System.Xml;
using System.Collections;
using System.Globalization;
using Rss.Helper;

namespace Rss
{
	/// <summary>
	/// An parser for Atom 0.3 files.
	/// http://purl.org/atom/ns#
	/// </summary>
	public class Atom03Parser : NewsParser
	{


		public static string GetContent(XmlNode node)
		{
			XmlNode contentNode = XmlHelper.SelectSingleNode(node, "content");
			if(contentNode == null)
				return null;

			//<content mode="xml" type="text/html"><div
			//	xmlns="http://www.w3.org/1999/xhtml">cool</div></content>
			//<content mode="escaped" type="text/html" />
			//<content mode="base64" type="audio/mpeg" />

			string mode = "xml";
			// An element without a mode attribute keeps the default "xml" mode.
			foreach (XmlAttribute attribute in contentNode.Attributes)
			{
				if(attribute.Name == "mode")
				{
					mode = attribute.Value;
				}
			}

			switch (mode)
			{
				case "xml":
					// Trimming and then removing newlines puts the markup on one line, e.g.
					// "\n<div>\ncool</div>\n" becomes "<div>cool</div>".
					string xml = contentNode.InnerXml.Trim();
					xml = xml.Replace("\n", "");
					return xml;
				case "escaped":
					return contentNode.InnerText.Trim();
				case "base64":
					// The decoded bytes are read as UTF-8 text whatever the type attribute says; a
					// FormatException from malformed base64 is not caught here and leaves
					// GetNewsItems.
					return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(contentNode.InnerText));
			}

			// Handle default.
			string unknown = contentNode.InnerXml.Trim();
			unknown = unknown.Replace("\n", "");
			return unknown;
		}

		public override ArrayList GetNewsItems(XmlDocument doc)
		{
			//	<title>Example Feed</title>
			//	<summary>affulsumm</summary>
			//	<link
			//		rel="alternate"
			//		type="text/html"
			//		href="http://example.org/"
			//	/>
			//	<modified>2003-12-13T18:30:02Z</modified>
			//	<entry xml:lang="en-us">
			//		<title>Atom-Powered Robots Run Amok</title>
			//		<link
			//			rel="alternate"
			//			type="text/html"
			//			href="http://example.org/2003/12/13/atom03"
			//		/>
			//		<author><name>Atom Author</name></author>
			//		<modified>2003-12-13T08:29:29-04:00</modified>
			//		<issued>2003-12-13T09:17:19-05:00</issued>
			//		<content>affulent</content>
			//	</entry>
			ArrayList itemList = new ArrayList();


			string feedTitle = GetTitle(doc);
			CultureInfo cultureInfo = null;
			XmlNode feedNode = XmlHelper.SelectSingleNode(doc, "feed");
			XmlAttribute langAttr = feedNode.Attributes["xml:lang"];
			if(langAttr != null)
			{
				try
				{
					// If the language tag is not a valid culture name, the error is logged and
					// cultureInfo stays null, so every entry gets a null Culture.
					cultureInfo = new CultureInfo(langAttr.Value.Trim());
				}
				catch(Exception ex)
				{
					log.Error("Failed to load culture for feed. Exception: " + ex.ToString());
				}
			}

			XmlNode[] entries = XmlHelper.SelectNodes(doc, "/feed/entry");
			foreach (XmlNode item in entries)
			{

				FeedItem feedItem = new FeedItem();

				//Author
				XmlNode authorNode = XmlHelper.SelectSingleNode(item, "author/name");
				if(authorNode != null)
				{
					feedItem.Author = authorNode.InnerText;
				}
				// A missing or empty author/name falls back to the feed title.
				if(feedItem.Author == null || feedItem.Author == "")
				{
					feedItem.Author = feedTitle;
				}

				feedItem.Culture = cultureInfo;

				//GUID = id
				feedItem.Guid = GetChildString(item, "id");

				//Title
				feedItem.Title = GetChildString(item, "title");

				//Url
				XmlNode[] links = XmlHelper.SelectNodes(item, "link");
				// When several links have rel="alternate", the last one wins.
				foreach(XmlNode nd in links)
				{
					if(nd.Attributes["rel"] != null && nd.Attributes["rel"].Value == "alternate")
					{
						feedItem.Link = nd.Attributes["href"].Value;
					}
				}

				feedItem.Description = GetContent(item);
				// Only a null result, meaning no content element, falls back to summary; an empty
				// content element yields "" and is kept.
				if(feedItem.Description == null)
				{
					feedItem.Description = GetChildString(item, "summary");
				}

				// Convert date like "2003-12-13T08:29:29-04:00" to Date,
				// the appropriate format for both Atom 0.3 and RSS 2.0.
				string dateString = GetChildString(item, "created");
				// The "created" date is preferred, and "issued" is used only when it is missing or
				// empty; "modified" is never consulted.
				if(dateString == null || dateString == "")
				{
					dateString = GetChildString(item, "issued");
				}
				DateTime dtPublication = DateHelper.Parse(dateString);
				feedItem.PublicationDate = dtPublication;

				itemList.Add(feedItem);
			}

			return itemList;
		}


		public override string GetTitle(XmlDocument doc)
		{
			XmlNode node = XmlHelper.SelectSingleNode(doc, "/feed/title");
			if(node != null)
			{
				return node.InnerText.Trim();
			}
			// Returns an empty string rather than null when the feed has no title.
			return "";
		}


	}
}
