/*
 * Supplies a fixed RSS 2.0 document whose enclosure URL base is filled in per test, fresh
 * temporary folders and a polling helper.
 */
using System;
using System.IO;
using System.Threading;

/// <summary>Small feed documents and temporary folders for the tests.</summary>
public static class TestData
{
    /// <summary>
    /// The {0} placeholder takes the enclosure's base URL; the second item lacks guid and author
    /// and has a newline in its title, which the fallback tests rely on.
    /// </summary>
    public const string Rss20 =
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<rss version=\"2.0\"><channel><title>News: A/B</title><language>en-us</language>" +
        "<item><title>First</title><link>http://news.example/1</link><guid>1</guid><author>Ann</author>" +
        "<description>One &lt;b&gt;bold&lt;/b&gt;</description><pubDate>Mon, 10 Jun 2002 21:12:01 GMT</pubDate>" +
        "<enclosure url=\"{0}a.mp3\" type=\"audio/mpeg\" length=\"5\"/></item>" +
        "<item><title>Second\nline</title><link>http://news.example/2</link><description>Two</description></item>" +
        "</channel></rss>";

    /// <summary>The RSS 2.0 document, its enclosure served by the given server.</summary>
    public static string Rss(FeedServer server)
    {
        return Rss20.Replace("{0}", server.Url);
    }

    public static string NewFolder()
    {
        // The GUID in N format makes every folder name unique, so tests never share a folder.
        string path = Path.Combine(Path.GetTempPath(), "rsspopper-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public static bool WaitFor(Func<bool> condition)
    {
        // Polls up to 200 times at 50 ms, about ten seconds, then returns one last check of the
        // condition.
        for (int n = 0; n < 200 && !condition(); n++)
        {
            Thread.Sleep(50);
        }
        return condition();
    }
}
