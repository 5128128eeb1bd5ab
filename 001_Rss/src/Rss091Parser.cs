/*
 * Turns an RSS document rooted at /rss/channel into a list of FeedItem objects. GetNewsItems reads
 * the channel title and language once, then fills each item's fields, trying alternative element
 * names in a fixed order of preference. GetChildEnclosure pulls the first enclosure element into
 * an Enclosure, which is stored under the "enclosure" key of the item's ExtraProperties.
 */
using System;
using System.Xml;
using System.Collections;
using System.Globalization;
using Rss.Helper;

namespace Rss
{
	/// <summary>
	/// A parser for RSS feeds.
	/// </summary>
	public class Rss091Parser : NewsParser
	{

		internal static Enclosure GetChildEnclosure(XmlNode node)
		{
			XmlNode nd = XmlHelper.SelectSingleNode(node, "enclosure");
			// Returns null when there is no enclosure element or when its url attribute is empty.
			// An enclosure with no url attribute at all is still returned, with Url left unset.
			if(nd == null) return null;
			Enclosure enc = new Enclosure();

			if(nd.Attributes["url"] != null)
			{
				enc.Url = nd.Attributes["url"].Value;
				if(enc.Url == null || enc.Url == "")
					return null;
			}
			if(nd.Attributes["type"] != null)
			{
				enc.Type = nd.Attributes["type"].Value;
			}
			if(nd.Attributes["length"] != null)
			{
				try
				{
					// Any parse failure sets the length to 0. This includes values such as "12MB"
					// and numbers above int.MaxValue such as "3000000000".
					enc.Length = int.Parse(nd.Attributes["length"].Value);
				}
				catch
				{
					enc.Length = 0;
				}
			}
			return enc;
		}


		public override ArrayList GetNewsItems(XmlDocument doc)
		{
			XmlNode childNode;
			ArrayList itemList = new ArrayList();
			CultureInfo cultureInfo = null;

			string channelTitle = "";
			childNode = doc.SelectSingleNode("/rss/channel/title");
			if(childNode != null)
			{
				channelTitle = childNode.InnerText.Trim();
			}

			childNode = doc.SelectSingleNode("/rss/channel/language");
			if(childNode != null)
			{
				try
				{
					cultureInfo = new CultureInfo(childNode.InnerText.Trim());
				}
				catch(Exception ex)
				{
					log.Error("Failed to load culture for feed. Exception: " + ex.ToString());
				}
			}

			XmlNodeList itemNodes = doc.SelectNodes("/rss/channel/item");
			foreach (XmlNode item in itemNodes)
			{

				FeedItem feedItem = new FeedItem();

				feedItem.Author = GetChildString(item, "author");
				// Each fallback runs only when the previous lookup gave null: author, then
				// dc:creator, then the channel title.
				if(feedItem.Author == null)
				{
					feedItem.Author = GetChildString(item, "dc:creator");
				}
				if(feedItem.Author == null)
				{
					feedItem.Author = channelTitle;
				}
				feedItem.Title = GetChildString(item, "title");
				feedItem.Link = GetChildString(item, "link");
				feedItem.Guid = GetChildString(item, "guid");

				// Get the description.
				// Check the alternative fields in order of preference.
				feedItem.Description = GetChildXmlString(item, "body");
				if(feedItem.Description == null)
				{
					feedItem.Description = GetChildString(item, "content:encoded");
				}
				if(feedItem.Description == null)
				{
					feedItem.Description = GetChildString(item, "description");
				}

				// When the language is missing or invalid, Culture is left at the FeedItem
				// default.
				if(cultureInfo != null)
				{
					feedItem.Culture = cultureInfo;
				}

				// Convert date to DateTime.
				string dateString = GetChildString(item, "pubDate");
				// "pubDate" is preferred, and "dc:date" is used only when it is null.
				if(dateString == null)
				{
					dateString = GetChildString(item, "dc:date");
				}
				DateTime dtPublication = DateHelper.Parse(dateString);
				feedItem.PublicationDate = dtPublication;


				// Find media enclosures.
				Enclosure enclosure = GetChildEnclosure(item);
				if(enclosure != null)
				{
					feedItem.ExtraProperties.Add("enclosure", enclosure);
				}

				itemList.Add(feedItem);
			}

			return itemList;
		}


		public override string GetTitle(XmlDocument doc)
		{
			XmlNode node = doc.SelectSingleNode("/rss/channel/title");
			if(node != null)
			{
				// Uses the same channel title path as GetNewsItems and returns "" when it is
				// absent.
				return node.InnerText.Trim();
			}
			return "";
		}

	}
}
