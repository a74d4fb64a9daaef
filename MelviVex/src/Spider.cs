using System;
using System.ComponentModel;
using MelviVex;

namespace Spider {
	// runs a site's crawl on the worker it was given: the crawl itself is SiteCrawler's
	public class Spider {
		private BackgroundWorker worker;
		private DoWorkEventArgs workArgs;
		private bool quit = false;

		public Spider(ref BackgroundWorker worker, ref DoWorkEventArgs workArgs) {
			this.worker = worker;
			this.workArgs = workArgs;
		}

		public bool Quit {
			get { return quit; }
			set { quit = value; }
		}

		public void Start(Uri baseUri, int expires, ref MainForm form, Parser parser) {
			SiteCrawler crawler = new SiteCrawler(ref form, parser);
			crawler.Crawl(ref worker, ref workArgs);
		}
	}
}
