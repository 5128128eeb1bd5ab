/*
 * An HTTP server the tests control. It picks a free loopback port by briefly starting a
 * TcpListener on port 0, then starts an HttpListener on that URL. A background thread answers
 * requests one at a time until Dispose closes the listener, which makes GetContext throw and ends
 * the loop. Answer reads the public fields on each request, so a test can change Body, Status,
 * ETag or Gzip between requests. The Requests and NotModifiedAnswers counters are raised with
 * Interlocked, because they change on the server thread while tests read them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// A small HTTP server on 127.0.0.1 for the tests: "/feed" answers Body (with ETag, Last-Modified and
/// gzip when set), "/a.mp3" answers Enclosure, anything else 404.
/// </summary>
public class FeedServer : IDisposable
{
    private HttpListener _listener = new HttpListener();
    public string Url;
    public string Body;
    public string ETag;
    public string LastModified;
    public bool Gzip;
    public int Status = 200;
    public byte[] Enclosure = Encoding.ASCII.GetBytes("media");
    public int Requests;
    public int NotModifiedAnswers;

    public FeedServer(string body)
    {
        Body = body;
        // Port 0 lets the system choose an unused port; the probe is stopped so that HttpListener
        // can take that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        // A background thread does not keep the test process alive after the tests end.
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        try
        {
            while (true)
            {
                Answer(_listener.GetContext());
            }
        }
        catch (Exception)
        {
            // The listener was stopped.
        }
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        byte[] data = new byte[0];
        if (context.Request.Url.AbsolutePath == "/a.mp3")
        {
            data = Enclosure;
        }
        else if (context.Request.Url.AbsolutePath != "/feed")
        {
            response.StatusCode = 404;
        }
        else if ((ETag != null && context.Request.Headers["If-None-Match"] == ETag)
            || (LastModified != null && context.Request.Headers["If-Modified-Since"] == LastModified))
        {
            response.StatusCode = 304;
            Interlocked.Increment(ref NotModifiedAnswers);
        }
        else
        {
            // Status goes with the normal body, so Status 500 still sends Body.
            response.StatusCode = Status;
            data = Encoding.UTF8.GetBytes(Body);
            if (ETag != null)
            {
                response.Headers["ETag"] = ETag;
            }
            if (LastModified != null)
            {
                response.Headers["Last-Modified"] = LastModified;
            }
            // The body is compressed only when Gzip is set and the client lists gzip in
            // Accept-Encoding.
            if (Gzip && context.Request.Headers["Accept-Encoding"].Contains("gzip"))
            {
                MemoryStream packed = new MemoryStream();
                // The GZipStream is disposed before ToArray so that its final block is flushed
                // into the memory stream.
                using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                data = packed.ToArray();
                response.Headers["Content-Encoding"] = "gzip";
            }
        }
        response.ContentLength64 = data.Length;
        response.OutputStream.Write(data, 0, data.Length);
        response.Close();
        // The count is raised after the response is closed, so a count a test observes means that
        // answer was already sent. 404s and 304s are counted too.
        Interlocked.Increment(ref Requests);
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
