/*
 * Serves a fixed set of in-memory pages over HttpListener on a background thread, for tests to
 * fetch or post to. Start must run before any request, and only its first call creates the
 * listener. The serving loop stores each POST body in LastPost and answers unknown paths with 404
 * and a "not found" body. WaitFor polls a condition until it holds or time runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

// a small web site served on 127.0.0.1 port 80 (its pages' absolute links name no port)
static class TestSite
{
    public const string Root = "http://127.0.0.1/";
    /// <summary>
    /// Keys are matched against the request's AbsolutePath, so a query string doesn't change the
    /// lookup: "/sub/d.html?p=1&amp;q=2" serves "/sub/d.html".
    /// </summary>
    public static readonly Dictionary<string, string> Pages = new Dictionary<string, string>
    {
        { "/", "<html><head><title>Test &amp; Site</title><meta name=\"description\" content=\"A site to crawl\"></head><body>" +
            "<a href=\"a.html\">A</a> <a href='/b.html'>B</a> <a href=\"http://127.0.0.1/a.html#top\">A</a> <a href=\"http://example.org/out.html\">out</a>" +
            " <a href=\"missing.html\">dead</a> <a href=\"mailto:me@example.org\">mail</a> <a href=\"#top\">top</a> <a href=\"/\">home</a></body></html>" },
        { "/a.html", "<html><head><title>Page A</title></head><body><a href=\"/\">home</a> <a href=\"b.html\">B</a> <a href=\"sub/c.html\">C</a></body></html>" },
        { "/sub/c.html", "<title>Page C</title><a href=\"d.html?p=1&q=2\">D</a>" },
        { "/sub/d.html", "<title>Café &lt;D&gt;</title>" },
        { "/links.html", "<title>Links</title><a href=\"a.html\">1</a><A HREF=/b.html>2</a><a href=\"http://127.0.0.1/c.html\">3</a>" +
            "<a href=\"http://example.org/x.html\">4</a><a href=\"https://127.0.0.1/s.html\">5</a><a href=\"mailto:me@example.org\">6</a>" +
            "<a href=\"javascript:void(0)\">7</a><a href=\"ftp://127.0.0.1/f\">8</a><a href=\"#top\">9</a><a href=\"a.html\">10</a><a href=\"e.html#part\">11</a>" },
        { "/b.html", "<html><head><title>Page B</title></head>\n<body>b</body></html>" },
        { "/form", "thanks" },
    };
    /// <summary>
    /// Replaced by each new POST and set on the serving thread.
    /// </summary>
    public static string LastPost;
    private static HttpListener listener;

    public static void Start()
    {
        // Locking serializes concurrent Start calls, so one listener and one serving thread exist.
        lock (Pages)
        {
            if (listener != null)
                return;
            listener = new HttpListener();
            listener.Prefixes.Add(Root);
            listener.Start();
            // A background thread keeps the endless loop from holding the process open.
            new Thread(Serve) { IsBackground = true }.Start();
        }
    }

    private static void Serve()
    {
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            string page;
            if (ctx.Request.HttpMethod == "POST")
                LastPost = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            // The method is not checked, so a POST to "/form" gets "thanks".
            if (!Pages.TryGetValue(ctx.Request.Url.AbsolutePath, out page))
                ctx.Response.StatusCode = 404;
            byte[] body = Encoding.UTF8.GetBytes(page ?? "not found");
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }

    /// <summary>
    /// done is checked before the deadline, so a condition already true returns true even with
    /// seconds 0; otherwise it is retried every 100 ms.
    /// </summary>
    public static bool WaitFor(Func<bool> done, int seconds = 30)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.Now > end)
                return false;
            Thread.Sleep(100);
        }
        return true;
    }
}
