/*
 * Picks a concrete parser from the root element name and its version attribute. Subclasses
 * implement item and title extraction with the child-lookup helpers shared below.
 */
using System;
using System.Xml;
using System.Collections;
using Rss.Helper;

namespace Rss
{
    public abstract class NewsParser
    {
        public static NewsParser GetNewsParser(XmlDocument doc)
        {
            log.Debug("Entering GetNewsParser");
            
            XmlElement feed = doc.DocumentElement;
            // The root is matched by its qualified name, so an RDF root must use exactly the "rdf"
            // prefix. "feed" is accepted only with version 0.3, so an Atom root without a version
            // attribute gets "" and throws.
            switch (feed.Name)
            {
                case "rss":
                    return GetRssNewsParser(feed);
                case "feed":
                    return GetAtomNewsParser(feed);
                case "rdf:RDF":
                    return GetRdfNewsParser(feed);
                default:
                    throw new Exception("Unsupported feed type: " + feed.Name);
            }
        }

        protected static NewsParser GetAtomNewsParser(XmlNode node)
        {
            log.Debug("Parsing ATOM feed");
            XmlNode versionNode = node.Attributes.GetNamedItem("version");
            string version = versionNode == null ? "" : versionNode.InnerText;

            switch (version)
            {
                case "0.3":
                    return new Atom03Parser();
                default:
                    throw new Exception("Unsupported RSS version: " + version);
            }
        }

        protected static NewsParser GetRdfNewsParser(XmlNode node)
        {
            log.Debug("Parsing RDF feed");
            return new RdfParser();
        }

        protected static NewsParser GetRssNewsParser(XmlNode node)
        {
            log.Debug("Parsing as RSS feed");
            
            XmlNode versionNode = node.Attributes.GetNamedItem("version");
            string version = versionNode == null ? "" : versionNode.InnerText;
			// Every accepted RSS version uses the same parser, and a missing version attribute
			// gives "" and throws.
			switch (version) {
				case "0.91":
				case "0.92":
				case "2.0":
				case "2":
				case "2.0.1":
					return new Rss091Parser();
				default:
                    throw new Exception("Unsupported RSS version: " + version);
            }
        }

        /// <summary>
        /// Keeps the child's inner markup, whereas GetChildString returns text only. Both return
        /// null when the child is missing and a trimmed string otherwise, so an empty element gives
        /// "".
        /// </summary>
        protected static string GetChildXmlString(XmlNode node, string tag)
        {
            XmlNode childNode = XmlHelper.SelectSingleNode(node, tag);
            if (childNode == null)
            {
                return null;
            }

    		string result=childNode.InnerXml.Trim();
    		return(result);
        }

        protected static string GetChildString(XmlNode node, string tag)
        {
            XmlNode childNode = XmlHelper.SelectSingleNode(node, tag);
            if (childNode == null)
            {
                return null;
            }

    		string result=childNode.InnerText.Trim();
    		return(result);
        }

        public abstract ArrayList GetNewsItems(XmlDocument doc);
	    public abstract string GetTitle(XmlDocument doc);
	    
        protected static ILog log = new ILog("NewsParser");
    }
}
