/*
 * Prepares HTTP requests for feed downloads, with the given proxy and credentials and a fixed set
 * of headers, and normalizes user-typed addresses to http or https URLs. Each BuildWebRequest call
 * also installs a process-wide certificate policy that rejects any certificate with a reported
 * problem, so it affects every later request in the process.
 */
#region using

using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Text;

#endregion

namespace Rss.Helper
{
	/// <summary>
	/// Summary Perform network operations
	/// </summary>
	public class NetHelper
	{
		/// <summary>
		/// Gets HttpWebRequest with all the needed initializations and custom headers
		/// </summary>
		/// <returns></returns>
		public static HttpWebRequest BuildWebRequest(string link, IWebProxy webProxy, ICredentials credentials)
		{
			// accept only certificates without problems
			ServicePointManager.CertificatePolicy =
				new ValidCertificatePolicy();

			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(link);
			request.Proxy = webProxy;
			request.Credentials = credentials;
			request.ProtocolVersion = HttpVersion.Version11;

			request.Accept = "*/*";
			// With KeepAlive off, the connection closes after each request.
			request.KeepAlive = false;
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)";
			request.AllowAutoRedirect = true;
			request.MaximumAutomaticRedirections = 30;
			request.Headers.Add("Cache-Control", "no-cache");
			// Servers may answer with gzip- or deflate-compressed bodies, and nothing here turns
			// on automatic decompression.
			request.Headers.Set("Accept-Encoding", "gzip, deflate");//(gzip , deflate)

			return request;
		}

		/// <summary>
		/// Changes address to be valid. Trims and adds http:// if needed.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static string FixUrl(string url)
		{
			if (url == null)
			{
				return "";
			}
			url = url.Trim();

			if (!url.ToLower().StartsWith("http://") && !url.ToLower().StartsWith("https://"))
			{
				int protPos = url.IndexOf("://");
				if (protPos < 0)
				{
					url = "http://" + url;
				}
				else if (url.Length >= protPos + 3)
				{
					string loc = url.Substring(protPos + 3, url.Length - protPos - 3);
					url = "http://" + loc;
				}
			}

			return url;
		}
	}

	internal class ValidCertificatePolicy : ICertificatePolicy
	{
		public ValidCertificatePolicy()
		{
		}

		public bool CheckValidationResult(
			ServicePoint sPoint,
			System.Security.Cryptography.X509Certificates.X509Certificate cert,
			WebRequest wRequest,
			int certProb)
		{
			// accept only when no certificate problem was reported
			return certProb == 0;
		}
	}
}
