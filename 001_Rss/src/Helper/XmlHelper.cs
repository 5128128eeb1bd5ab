/*
 * Small XML toolkit for the settings classes. It offers a slash-separated child-name lookup in
 * place of XPath, reading and writing of child element text, and trimming of junk before a
 * downloaded XML document. It also creates documents with a declaration and a root carrying xsd
 * and xsi namespace declarations.
 */
#region using

using System;
using System.Collections;
using System.Xml;

#endregion

namespace Rss.Helper
{
	/// <summary>
	/// Summary description for XmlHelper.
	/// </summary>
	public class XmlHelper
	{
		public static XmlNode SelectSingleNode(XmlNode node, string path)
		{
			XmlNode[] all = SelectNodes(node, path);
			if (all == null)
			{
				return null;
			}

			if (all.Length == 0)
			{
				return null;
			}

			return all[0];
		}

		/// <summary>
		/// Walks one name per path step, collecting every child of the current set whose Name
		/// matches exactly, with no wildcards, attributes or predicates. From a root, "Proxy/Port"
		/// returns all Port children of all Proxy children in document order. A null or empty path
		/// gives null, and a path that matches nothing gives an empty array.
		/// </summary>
		public static XmlNode[] SelectNodes(XmlNode node, string path)
		{
			if (path == null || path == "")
			{
				return null;
			}

			ArrayList all = new ArrayList();
			if (path.StartsWith("/"))
			{
				path = path.Substring(1);
			}

			ArrayList newAll;
			string[] parts = path.Split('/');
			all.Add(node);

			for (int ind = 0; ind < parts.Length; ind ++)
			{
				// list of children
				newAll = new ArrayList();

				foreach (XmlNode n in all)
				{
					for (XmlNode child = n.FirstChild; child != null; child = child.NextSibling)
					{
						if (child.Name == parts[ind])
						{
							newAll.Add(child);
						}
					}
				}

				all = newAll;
			}

			XmlNode[] children = new XmlNode[all.Count];
			for (int ind = 0; ind < all.Count; ind ++)
			{
				children[ind] = (XmlNode) all[ind];
			}

			return children;
		}

		public static string FixXml(string original)
		{
			int ind = original.IndexOf("<");
			// A single character before the first '<' is dropped.
			if (ind == 1)
			{
				original = original.Substring(1);
			}

			// Skips '<' characters that start a declaration. At the first other '<', the text
			// before it loses its line breaks and is cut to start at its first '<'. So "junk<?xml
			// version='1.0'?>" followed by a line break and "<rss>" becomes "<?xml
			// version='1.0'?><rss>".
			while (ind >= 0 && ind != original.Length - 1)
			{
				if (original.Substring(ind + 1, 1) != "?")
				{
					// this is not the xml declaration, so remove
					// illegal data found before xml begin
					string before = original.Substring(0, ind);
					string after = original.Substring(ind);

					before = before.Replace("\n", "");
					before = before.Replace("\r", "");

					ind = before.IndexOf("<");
					if (ind > 0)
					{
						before = before.Substring(ind);
					}

					return before + after;
				}

				ind = original.IndexOf("<", ind + 1);
			}

			return original;
		}

		/// <summary>
		/// Checks whether the text looks like xml
		/// </summary>
		/// <param name="xml">xml text</param>
		/// <returns>whether the text is valid xml</returns>
		public static bool IsValidXml(string xml)
		{
			// some xml that does not start with '<' is also legal, but we leave it out because
			// of simplicity
			if (!xml.StartsWith("<"))
			{
				return false;
			}

			return true;
		}

		public static string GetChildString(XmlNode node, string tag)
		{
			XmlNode childNode = SelectSingleNode(node, tag);
			if (childNode == null)
			{
				return null;
			}

			// Callers read null as a missing element, while an empty element gives an empty
			// string.
			return childNode.InnerText;
		}

		public static XmlNode CreateXmlElement(XmlDocument doc, string tag, object val)
		{
			XmlNode node = doc.CreateElement(tag);

			if (val == null)
			{
				return node;
			}

			if (val is bool)
			{
				// bool.ToString gives "True", so it is lowercased to "true" to match XML boolean
				// text.
				node.InnerText = val.ToString().ToLower();
			}
			else
			{
				node.InnerText = val.ToString();
			}

			return node;
		}

		/// <summary>
		/// Creates xml declration, so that the resulted xml is well formatted
		/// and can be easily viewed in IE.
		/// </summary>
		/// <returns></returns>
		public static XmlDocument CreateXmlDocument()
		{
			XmlDocument doc = new XmlDocument();

			XmlNode node = doc.CreateXmlDeclaration("1.0", "utf-8", null);
			doc.AppendChild(node);

			return doc;
		}

		public static XmlElement CreateRootElement(XmlDocument doc, string tag)
		{
			XmlElement root = doc.CreateElement(tag);

			XmlAttribute schemaNs = doc.CreateAttribute("xmlns", "xsd", "http://www.w3.org/2000/xmlns/");
			schemaNs.InnerText = "http://www.w3.org/2001/XMLSchema";
			root.Attributes.Append(schemaNs);

			XmlAttribute schemaNsInstance = doc.CreateAttribute("xmlns", "xsi", "http://www.w3.org/2000/xmlns/");
			schemaNsInstance.InnerText = "http://www.w3.org/2001/XMLSchema-instance";
			root.Attributes.Append(schemaNsInstance);

			// The root is returned unattached, so the caller has to append it to doc.
			return root;
		}
	}
}
