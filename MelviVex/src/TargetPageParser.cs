using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;
using FendeNor.Utils;

// reads one page off the caller's thread: its title, its meta description and its links on the same site
internal class TargetPageParser {
	private static readonly Regex titleRe = new Regex(@"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
	private static readonly Regex metaRe = new Regex(@"<meta\s[^>]*>", RegexOptions.IgnoreCase);
	// an attribute's value, in double quotes, single quotes or none
	private const string valuePattern = @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))";
	private static readonly Regex hrefRe = new Regex(@"<a\s[^>]*?href" + valuePattern, RegexOptions.IgnoreCase);
	private static readonly Regex schemeRe = new Regex(@"^[a-zA-Z][a-zA-Z0-9+.\-]*:");

	private string link;
	private volatile bool finished = false;
	private bool stopped = false;
	private string metaTitle = "";
	private string metaDescription = "";
	private ArrayList cleanlinks = new ArrayList();

	public TargetPageParser(string link) {
		this.link = link;
		Thread thread = new Thread(new ThreadStart(Read));
		thread.IsBackground = true;
		thread.Start();
	}

	public bool Finished { get { return finished; } }
	public bool Stopped { get { return stopped; } }
	public string MetaTitle { get { return metaTitle; } }
	public string MetaDescription { get { return metaDescription; } }
	public ArrayList Cleanlinks { get { return cleanlinks; } }

	private void Read() {
		try {
			Parse(BaseUtils.GetPage(link));
		}
		catch(Exception e) {
			Console.WriteLine("Can't read " + link + ": " + e.Message);
			stopped = true;
		}
		finished = true;
	}

	private void Parse(string html) {
		Match title = titleRe.Match(html);
		if(title.Success)
			metaTitle = title.Groups[1].Value.Trim();
		foreach(Match meta in metaRe.Matches(html)) {
			if(Attribute(meta.Value, "name").ToLower() == "description")
				metaDescription = Attribute(meta.Value, "content").Trim();
		}
		string host = BaseUtils.GetHost(link);
		foreach(Match a in hrefRe.Matches(html)) {
			string href = ValueOf(a).Trim();
			int anchor = href.IndexOf('#');
			if(anchor >= 0)
				href = href.Substring(0, anchor);
			if(href.Length == 0 || href.StartsWith("//") || cleanlinks.Contains(href))
				continue;
			if(schemeRe.IsMatch(href) && !(href.ToLower().StartsWith("http://")
				&& String.Equals(BaseUtils.GetHost(href), host, StringComparison.OrdinalIgnoreCase)))
				continue;
			cleanlinks.Add(href);
		}
	}

	private static string Attribute(string tag, string name) {
		return ValueOf(Regex.Match(tag, @"\s" + name + valuePattern, RegexOptions.IgnoreCase));
	}

	private static string ValueOf(Match m) {
		return m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value;
	}
}
