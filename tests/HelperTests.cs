/*
 * Exercises the helper settings objects through XML round trips and their conversion into .NET
 * networking objects, then checks log level filtering and file rotation on disk. Authentication
 * and Proxy each have a global-setting mode that yields nothing until a global instance is handed
 * over, after which calls go to that instance. The log test reconfigures the process-wide
 * LogManager singleton and ends with a silent configuration.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Rss.Helper;
using Xunit;

public class HelperTests
{
    [Fact]
    public void AuthenticationKeepsThePasswordEncrypted()
    {
        Authentication auth = new Authentication(EAuthenticationMode.Custom, @"DOM\ann", "secret");
        XmlNode node = auth.ToXml(new XmlDocument());
        // The stored Password child must differ from the plain text, while FromXml still recovers
        // the original value.
        Assert.NotEqual("secret", XmlHelper.GetChildString(node, "Password"));

        Authentication back = Authentication.FromXml(node);
        Assert.Equal("secret", back.PlainTextPassword);
        // A domain-qualified user name is split at the backslash: the part after it becomes
        // UserName and the part before it Domain.
        NetworkCredential credential = back.GetCredential("http://feeds.example/").GetCredential(new System.Uri("http://feeds.example/"), "Digest");
        Assert.Equal("ann", credential.UserName);
        Assert.Equal("DOM", credential.Domain);
        Authentication useGlobal = new Authentication(EAuthenticationMode.UseGlobalSetting);
        // Until SetGlobalAuthentication is called, global mode has no credential and returns null.
        Assert.Null(useGlobal.GetCredential("http://feeds.example/"));
        useGlobal.SetGlobalAuthentication(auth);
        Assert.Equal("ann", useGlobal.GetCredential("http://feeds.example/").GetCredential(new System.Uri("http://feeds.example/"), "Digest").UserName);
    }

    [Fact]
    public void CustomProxyCarriesAddressAndCredentials()
    {
        Proxy proxy = Proxy.FromXml(new Proxy(EProxyMode.Custom, "proxy.example", 8080, true).ToXml(new XmlDocument()));
        Authentication auth = new Authentication(EAuthenticationMode.Custom, "ann", "secret");

        WebProxy webProxy = (WebProxy)proxy.GetProxy(auth);
        Assert.Equal("http://proxy.example:8080/", webProxy.Address.ToString());
        Assert.NotNull(webProxy.Credentials);
        // The fourth constructor argument decides local bypass: with true a dotless intranet host
        // skips the proxy, with false it does not.
        Assert.True(webProxy.IsBypassed(new System.Uri("http://intranet/feed.xml")));
        Assert.False(new Proxy(EProxyMode.Custom, "proxy.example", 8080, false).GetProxy(auth).IsBypassed(new System.Uri("http://intranet/feed.xml")));
        Assert.IsNotType<WebProxy>(new Proxy(EProxyMode.None).GetProxy(auth));
        Proxy useGlobal = new Proxy(EProxyMode.UseGlobalSetting);
        useGlobal.SetGlobalProxy(proxy);
        Assert.Equal(webProxy.Address, ((WebProxy)useGlobal.GetProxy(auth)).Address);
    }

    [Fact]
    public void LogKeepsItsLevelAndRotatesFiles()
    {
        string folder = TestData.NewFolder();
        // A full log file is there already, so the first write rotates even where the logger
        // still holds a file open from an earlier configuration.
        File.WriteAllText(Path.Combine(folder, "test.log"), new string('o', 150));
        // Limit 100 with 2 kept files: every 150-character warning exceeds the limit, so each
        // write rotates, and only the current file and two older ones remain, hence three files.
        LogManager.Instance.Configure(LogLevel.Warn, 100, 2, folder, "test.log");
        ILog log = LogManager.GetLogger("Test");
        try
        {
            log.Info("hidden");
            for (int n = 0; n < 4; n++)
            {
                log.Warn(new string('w', 150));
                System.Threading.Thread.Sleep(1100);
            }
        }
        finally
        {
            LogManager.Instance.Configure(LogLevel.None, 200, 2, folder, "test.log");
        }

        string[] files = Directory.GetFiles(folder);
        Assert.Equal(3, files.Length);
        Assert.DoesNotContain(files, f => File.ReadAllText(f).Contains("hidden"));
        Assert.All(files, f => Assert.Contains("WARN Test - www", File.ReadAllText(f)));
        Directory.Delete(folder, true);
    }
}
