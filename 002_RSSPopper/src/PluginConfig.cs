/*
 * Holds a toolbar's placement (bar position, left, top, row index and visibility) and turns it
 * into, or reads it from, an XML document with a PluginConfig root and one child element per
 * field. ToXml and FromXml form the IXmlSerialize pair that Load and Save pass to SerializeHelper.
 * Equals compares all five fields.
 */
using System;
using Rss.Helper;
using System.Xml;
using Microsoft.Office.Core;

namespace RSSPopper
{
    public class PluginConfig:IXmlSerialize
    {
        public MsoBarPosition Position;
        public int Left;
        public bool Visible;
        public int RowIndex;
        public int Top;


        public XmlDocument ToXml()
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument();
            XmlNode root = XmlHelper.CreateRootElement(doc, "PluginConfig");
            doc.AppendChild(root);

            // Each child name written here must match the name FromXml reads back.
            root.AppendChild(XmlHelper.CreateXmlElement(doc, "Position", Position));
            root.AppendChild(XmlHelper.CreateXmlElement(doc, "Left", Left));
            root.AppendChild(XmlHelper.CreateXmlElement(doc, "Visible", Visible));
            root.AppendChild(XmlHelper.CreateXmlElement(doc, "RowIndex", RowIndex));
            root.AppendChild(XmlHelper.CreateXmlElement(doc, "Top", Top));

            return doc;
        }
        public void FromXml(XmlDocument doc)
        {
            XmlNode root = doc.DocumentElement;
            // Fields are assigned in order, so a value that fails to parse throws partway and
            // leaves the earlier fields already overwritten.
            this.Position = (MsoBarPosition)Enum.Parse(typeof(MsoBarPosition),XmlHelper.GetChildString(root, "Position"));
            this.Left = int.Parse(XmlHelper.GetChildString(root, "Left"));
            this.Visible = bool.Parse(XmlHelper.GetChildString(root, "Visible"));
            this.RowIndex = int.Parse(XmlHelper.GetChildString(root, "RowIndex"));
            this.Top = int.Parse(XmlHelper.GetChildString(root, "Top"));
        }

        static private ILog _log = LogManager.GetLogger("PluginConfig");
        public static PluginConfig Load(string fileName)
        {
            // A fresh instance goes to SerializeHelper.Load, and the object it returns is cast
            // back to PluginConfig.
            return (PluginConfig)SerializeHelper.Load(fileName, new PluginConfig());
        }

        public void Save(string fileName)
        {
            SerializeHelper.Store(fileName, this);
        }

        public override bool Equals(object obj)
        {
            // A null or any other type fails this test and returns false.
            if (obj is PluginConfig)
            {
                PluginConfig temp = (PluginConfig)obj;
                if (temp.Left == this.Left && temp.Top == this.Top && temp.Visible == this.Visible && temp.RowIndex == this.RowIndex && temp.Position == this.Position)
                    return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
