/*
 * Holds proxy settings, round-trips them through XML and turns them into an IWebProxy for
 * requests. GetProxy takes the Authentication used to log on to the proxy and asks it for
 * credentials keyed by the proxy address. UseGlobalSetting mode defers to the object set by
 * SetGlobalProxy and falls back to no proxy when none was set.
 */
#region using

using System.Xml;
using System.Net;
using System;

#endregion

namespace Rss.Helper
{
	/// <summary>
	/// Summary: Hold network proxy information
	/// </summary>
	public class Proxy : ICloneable
	{
		/// <summary>
		/// Target of UseGlobalSetting mode; Clone copies this reference, so clones share it.
		/// </summary>
		private Proxy _globalProxy;

		private EProxyMode _proxyMode;
		private string _proxyAddress;

		private int _proxyPort;

		private bool _proxyBypassForLocalAddresses;

		public EProxyMode Mode
		{
			get {return _proxyMode;}
			set {_proxyMode = value;}
		}
		public string Address
		{
			get {return _proxyAddress;}
			set {_proxyAddress = value;}
		}
		public int Port
		{
			get {return _proxyPort;}
			set {_proxyPort = value;}
		}
		public bool BypassForLocalAddresses
		{
			get {return _proxyBypassForLocalAddresses;}
			set {_proxyBypassForLocalAddresses = value;}
		}

		public static Proxy FromXml(XmlNode node)
		{
			if (node == null)
			{
				return null;
			}

			Proxy proxy = new Proxy();
			proxy.Mode = (EProxyMode) Enum.Parse(typeof(EProxyMode), XmlHelper.GetChildString(node, "Mode"));
			proxy.Address = XmlHelper.GetChildString(node, "Address");
			
			// Port and BypassForLocalAddresses are optional and keep 0 and false when missing;
			// text that is present but malformed makes Parse throw.
			if (XmlHelper.GetChildString(node, "Port") != null)
			{
				proxy.Port = int.Parse(XmlHelper.GetChildString(node, "Port"));
			}

			if (XmlHelper.GetChildString(node, "BypassForLocalAddresses") != null)
			{
				proxy.BypassForLocalAddresses = bool.Parse(XmlHelper.GetChildString(node, "BypassForLocalAddresses"));
			}

			return proxy;
		}

		public XmlNode ToXml(XmlDocument parentXml)
		{
			XmlNode node = parentXml.CreateElement("Proxy");

			node.AppendChild(XmlHelper.CreateXmlElement(parentXml, "Mode", Mode));

			if (Address != null)
			{
				node.AppendChild(XmlHelper.CreateXmlElement(parentXml, "Address", Address));
			}

			// Port and the bypass flag are always written, and bool values come out as lowercase
			// text, which bool.Parse reads back.
			node.AppendChild(XmlHelper.CreateXmlElement(parentXml, "Port", Port));
			node.AppendChild(XmlHelper.CreateXmlElement(parentXml, "BypassForLocalAddresses", BypassForLocalAddresses));
			return node;
		}

		public Proxy()
			:
			this(EProxyMode.None)
		{
		}

		public Proxy(EProxyMode mode)
			:
			this(mode, null, 0, false)
		{
		}

		public Proxy(EProxyMode mode, string address, int port, bool bypassForLocalAddresses)
		{
			_proxyMode = mode;
			_proxyAddress = address;
			_proxyPort = port;
			_proxyBypassForLocalAddresses = bypassForLocalAddresses;
		}

		/// <summary>
		/// Gets the current system proxy
		/// </summary>
		/// <returns></returns>
		public IWebProxy GetProxy(Authentication authentication)
		{
			switch (Mode)
			{
				case EProxyMode.None:
					// An empty proxy means a direct connection.
					return GlobalProxySelection.GetEmptyWebProxy();
				case EProxyMode.UseGlobalSetting:
					return _globalProxy == null ? GlobalProxySelection.GetEmptyWebProxy() : _globalProxy.GetProxy(authentication);
				case EProxyMode.Default:
					WebProxy defaultWebProxy = WebProxy.GetDefaultProxy();
					if (defaultWebProxy == null)
					{
						return GlobalProxySelection.GetEmptyWebProxy();
					}

					// When the default proxy has no address, credentials are keyed to this
					// loopback URL instead.
					string addr = "http://127.0.0.1";
					if (defaultWebProxy.Address != null)
					{
						addr = defaultWebProxy.Address.ToString();
					}

					// authentication must be non-null in Default and Custom modes, since it is
					// called here.
					defaultWebProxy.Credentials = authentication.GetCredential(addr);
					return defaultWebProxy;
				case EProxyMode.Custom:
					WebProxy proxy = new WebProxy(Address, Port);
					proxy.BypassProxyOnLocal = BypassForLocalAddresses;

					string customAddr = "http://127.0.0.1";
					if (proxy.Address != null)
					{
						customAddr = proxy.Address.ToString();
					}

					proxy.Credentials = authentication.GetCredential(customAddr);
					return proxy;
				default:
					throw new System.Exception("Unhandled proxy mode");
			}
		}

		public void SetGlobalProxy(Proxy globalProxy)
		{
			_globalProxy = globalProxy;
		}

		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
