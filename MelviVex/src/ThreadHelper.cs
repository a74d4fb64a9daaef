using MelviVex;

namespace ThreadHelper {
	// hands one crawled page to Parser on the form's thread (SiteCrawler invokes it through form.Invoke)
	public delegate void DelegateParse(ParseResult res);
}
