using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using MelviVex;
using FendeNor.Utils;
using ThreadHelper;

internal class SiteCrawler{

	private MainForm form;
	readonly private Parser parser;
	private string mainLink;
	private int count = 0;
	/// <summary>
	/// Holds the URLs already visited, compared by exact string.
	/// </summary>
	private ArrayList parsedItems = new ArrayList();

	public SiteCrawler(ref MainForm form, Parser p)
	{
		this.form = form;
		parser = p;
	}

	public void Crawl(ref BackgroundWorker bgWorker, ref DoWorkEventArgs workerEventArgs){
		mainLink = "http://" + workerEventArgs.Argument;
		try{
			// The busy bar is started through Invoke because Crawl runs on the worker thread.
			form.Invoke(new System.Windows.Forms.MethodInvoker(form.busyBar.Start));
			CollectLinks(mainLink, bgWorker, workerEventArgs);
		}
		catch(Exception e){
			Console.Write(e);
			bgWorker.CancelAsync();
			// The worker is asked to cancel, then the error is rethrown wrapped, with the caught
			// exception as its inner exception.
			throw new Exception(e.Message, e);
		}
	}

	private void CollectLinks(string webLink, BackgroundWorker bgWorker, DoWorkEventArgs workerEventArgs){
		// The URL is recorded before its page is parsed, so a page that links back to itself is
		// not visited again.
		if (Have(webLink) == false) {
			parsedItems.Add(webLink);
			Console.Out.WriteLine("PROCEED:" + webLink);

			if (bgWorker.CancellationPending == true) {
				workerEventArgs.Cancel = true;
				return;
			} else {
				count++;
				bgWorker.ReportProgress(count);
				TargetPageParser tp = new TargetPageParser(webLink);
				// Polls every 500 ms until the page parser reports that it has finished.
				while(!tp.Finished){
					Thread.Sleep(500);
				}
				if(!tp.Stopped){
					string message = "Parsing " + webLink + "...";
					form.Invoke(new Action<string>(parser.status), new object[]{message});
					ParseResult res = new ParseResult();
					res.Title = BaseUtils.DecodeHtml(tp.MetaTitle);
					res.Url = webLink;
					res.Descr = BaseUtils.DecodeHtml(tp.MetaDescription);
					// Only the start page sets the site-wide title and description.
					if(webLink == mainLink){
						form.SiteTitle = res.Title;
						form.SiteDescr = res.Descr;
					}
					Thread.Sleep(400);
					form.Invoke(parser.delegateParse, new object[]{res});
					ArrayList links = tp.Cleanlinks;
					for (int j = 0; j < links.Count; j++) {
						if (bgWorker.CancellationPending == true) {
							workerEventArgs.Cancel = true;
							return;
						}
						string link2 = (string)links[j];
						if (link2.IndexOf("http://") == -1) {
							Console.Out.WriteLine("link2_1=" + link2);
							link2 = new Uri(new Uri(webLink), link2).AbsoluteUri;
							Console.Out.WriteLine("link2=" + link2);
						}

						Console.Out.WriteLine("mainlink=" + mainLink);
						Console.Out.WriteLine("link2=" + link2);
						string cleanml = webLink;
						string cleanl2 = link2;
						if(cleanml.EndsWith("/"))
							cleanml = cleanml.Remove(cleanml.Length-1, 1);
						if(cleanl2.EndsWith("/"))
							cleanl2 = cleanl2.Remove(cleanl2.Length-1, 1);
						Console.Out.WriteLine("cleanml=" + cleanml);
						Console.Out.WriteLine("cleanl2=" + cleanl2);
						CollectLinks(cleanl2, bgWorker, workerEventArgs);
						if (bgWorker.CancellationPending == true) {
							workerEventArgs.Cancel = true;
							return;
						}
					}
				}
			}
		}

		// Checked again after the recursion, so a cancel seen deeper down also marks this level as
		// cancelled.
		if (bgWorker.CancellationPending == true) {
			workerEventArgs.Cancel = true;
		}
	}

	private bool Have(string url) {
		for(int i=0; i<parsedItems.Count; i++){
			string address = (string)parsedItems[i];
			Console.Out.WriteLine("item = {0}", address);
		}
		Console.Out.WriteLine("cleanl2=" + url);
		Console.Out.WriteLine("parsedItems.Contains(cleanl2)=" + parsedItems.Contains(url));
		return parsedItems.Contains(url);
	}

}
