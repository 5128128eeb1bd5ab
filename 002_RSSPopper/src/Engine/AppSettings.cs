using System;
using System.IO;
using System.Xml;
using Rss.Helper;

namespace RssPopper.Engine
{
    /// <summary>
    /// The add-in's settings, kept as XML in the application-data folder.
    /// </summary>
    public class AppSettings : IXmlSerialize
    {
        private const string SETTINGS_FILE = "AppSettings.xml";

        /// <summary>Seconds between refreshes of feeds that use the global interval.</summary>
        public int RefreshInterval = 3600;
        public string DefaultDestinationFolder = "RSS Popper";
        public Proxy Proxy = new Proxy();
        public Authentication Authentication = new Authentication();
        public LogLevel LogLevel = LogLevel.Error;

        /// <summary>
        /// The folder of the settings, the feed list, the history files and the log; created when
        /// missing.
        /// </summary>
        public static string FeedsFilePath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RSSPopper");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public XmlDocument ToXml()
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument();
            XmlNode root = XmlHelper.CreateRootElement(doc, "AppSettings");
            doc.AppendChild(root);

            root.AppendChild(XmlHelper.CreateXmlElement(doc, "RefreshInterval", RefreshInterval));
            root.AppendChild(XmlHelper.CreateXmlElement(doc, "DefaultDestinationFolder", DefaultDestinationFolder));
            root.AppendChild(Proxy.ToXml(doc));
            root.AppendChild(Authentication.ToXml(doc));
            root.AppendChild(XmlHelper.CreateXmlElement(doc, "LogLevel", LogLevel));
            return doc;
        }

        public void FromXml(XmlDocument doc)
        {
            XmlNode root = doc.DocumentElement;
            RefreshInterval = int.Parse(XmlHelper.GetChildString(root, "RefreshInterval"));
            DefaultDestinationFolder = XmlHelper.GetChildString(root, "DefaultDestinationFolder");
            Proxy = Proxy.FromXml(XmlHelper.SelectSingleNode(root, "Proxy"));
            Authentication = Authentication.FromXml(XmlHelper.SelectSingleNode(root, "Authentication"));
            LogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), XmlHelper.GetChildString(root, "LogLevel"));
        }

        /// <summary>
        /// The saved settings, or the defaults when none could be read.
        /// </summary>
        public static AppSettings Load()
        {
            AppSettings settings = (AppSettings)SerializeHelper.Load(Path.Combine(FeedsFilePath, SETTINGS_FILE), new AppSettings());
            return settings != null ? settings : new AppSettings();
        }

        public void Save()
        {
            SerializeHelper.Store(Path.Combine(FeedsFilePath, SETTINGS_FILE), this);
        }
    }
}
