/*
 * Holds one set of network credential settings (mode, user name, password) that can be read from
 * and written to XML and turned into ICredentials for a request. The password is kept as plain
 * text in memory. The Password property exposes and accepts SimpleCrypt ciphertext, so the XML
 * written by ToXml and read by FromXml never carries the plain value. In UseGlobalSetting mode
 * GetCredential defers to the instance passed to SetGlobalAuthentication, and returns null when
 * none was set.
 */
#region using

using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System;
using System.Security.Cryptography;

#endregion

namespace Rss.Helper
{
	/// <summary>
	/// Summary: Holds network authentication information
	/// </summary>
	public class Authentication : ICloneable
	{
		/// <summary>
		/// Target of UseGlobalSetting mode; Clone copies this reference, so a clone shares the same
		/// global object.
		/// </summary>
		private Authentication _globalAuthentication;

		private EAuthenticationMode _authMode;
		private string _authUsername;
		private string _authPassword;

		public EAuthenticationMode Mode
		{
			get {return _authMode;}
			set {_authMode = value;}
		}

		public string Username
		{
			get {return _authUsername;}
			set {_authUsername = value;}
		}

		[XmlIgnore]
		public string PlainTextPassword{get{return _authPassword;}}

		/// <summary>
		/// Reads and writes ciphertext: the getter encrypts the stored plain password and the
		/// setter decrypts its input, while null and empty values pass through unchanged. The key
		/// comes from the current Windows user name, so a stored value reads back only under the
		/// same name.
		/// </summary>
		public string Password
		{
			get
			{
				if (_authPassword == null || _authPassword == "")
				{
					return _authPassword;
				}

				SimpleCrypt crypt = new SimpleCrypt();
				return crypt.Encrypt(_authPassword);
			}
			
			set
			{
				if (value == null || value == "")
				{
					_authPassword = value;
					return;
				}

				SimpleCrypt crypt = new SimpleCrypt();
				_authPassword = crypt.Decrypt(value);
			}
		}

		public static Authentication FromXml(XmlNode node)
		{
			if (node == null)
			{
				return null;
			}

			Authentication auth = new Authentication();
			auth.Mode = (EAuthenticationMode) Enum.Parse(typeof(EAuthenticationMode),
				XmlHelper.GetChildString(node, "Mode"));
			auth.Username = XmlHelper.GetChildString(node, "Username");
			// Goes through the Password setter, so the XML text is decrypted here; Enum.Parse
			// above throws when Mode is missing or unknown.
			auth.Password = XmlHelper.GetChildString(node, "Password");
			return auth;
		}

		public XmlNode ToXml(XmlDocument parentXml)
		{
			XmlNode node = parentXml.CreateElement("Authentication");

			node.AppendChild(XmlHelper.CreateXmlElement(parentXml, "Mode", Mode));

			if (Username != null)
			{
				node.AppendChild(XmlHelper.CreateXmlElement(parentXml, "Username", Username));
			}

			if (Password != null)
			{
				node.AppendChild(XmlHelper.CreateXmlElement(parentXml, "Password", Password));
			}

			return node;
		}

		public Authentication()
			:
			this(EAuthenticationMode.None)
		{
		}

		public Authentication(EAuthenticationMode mode)
			:
			this(mode, null, null)
		{
		}

		public Authentication(EAuthenticationMode mode, string username, string password)
		{
			Mode = mode;
			Username = username;
			// Assigns the field directly, so this constructor takes the plain password, unlike
			// FromXml.
			_authPassword = password;
		}

		/// <summary>
		/// Breaks full username to username and domain
		/// </summary>
		/// <param name="fullUsername"></param>
		private static void SeparateUsernameDomain(
			string fullUsername, out string username, out string domain)
		{
			username = "";
			domain = "";

			if (fullUsername == null || fullUsername.Length <= 0)
			{
				return;
			}

			string[] users = fullUsername.Split("\\".ToCharArray());

			if (users.Length == 1)
			{
				username = fullUsername;
				return;
			}

			if (fullUsername.IndexOf("\\") > 0)
			{
				domain = users[0];
				username = users[1];
				return;
			}

			domain = users[1];
			username = users[0];
		}

		public ICredentials GetCredential(string uri)
		{
			switch (Mode)
			{
				case EAuthenticationMode.None:
					return null;
				case EAuthenticationMode.UseGlobalSetting:
					return _globalAuthentication == null ? null : _globalAuthentication.GetCredential(uri);
				case EAuthenticationMode.Default:
					return CredentialCache.DefaultCredentials;
				case EAuthenticationMode.Custom:
					string domain, username;
					SeparateUsernameDomain(
						Username, out username, out domain);
					CredentialCache cc = new CredentialCache();
					// The same credential is registered for Basic, Digest and Negotiate on this
					// URI, so the request can answer whichever scheme the server asks for. Basic
					// gets no domain, and new Uri throws on a malformed address.
					cc.Add(new Uri(uri), "Basic", new NetworkCredential(username, PlainTextPassword));
					cc.Add(new Uri(uri), "Digest", new NetworkCredential(username, PlainTextPassword, domain));
					cc.Add(new Uri(uri), "Negotiate", new NetworkCredential(username, PlainTextPassword, domain));
					return cc;
				default:
					throw new System.Exception("Unhandled authentication mode");
			}
		}

		public void SetGlobalAuthentication(Authentication globalAuthentication)
		{
			_globalAuthentication = globalAuthentication;
		}

		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
