using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using ThreadHelper;
using FendeNor.Utils;
using Spider;

namespace MelviVex {
	public struct ParseResult {
		private string _url;
		private string _title;
		private string _descr;
		public string Url {
			get { return _url; }
			set { _url = value; }
		}
		public string Title {
			get { return _title; }
			set { _title = value; }
		}
		public string Descr {
			get { return _descr; }
			set { _descr = value; }
		}
	}

	public class Parser {
		public DelegateParse delegateParse;
		private BackgroundWorker bw;
		private DataTable table;
		private MainForm form;
		private SiteCrawler linkCollector;
		private static Parser sParser = null;
		private Spider.Spider spider;

		public static Parser Instance(ref MainForm form) {
			if(sParser == null) {
				sParser = new Parser(ref form);
			}
			return sParser;

		}

		/// <summary>
		/// Column order must match the array in ParseResult; date is typed DateTime so the export's
		/// unboxing cast succeeds.
		/// </summary>
		private Parser(ref MainForm form) {
			this.form = form;
			this.table = new DataTable("ResultGrid");
			table.Columns.AddRange(new DataColumn[]{
				new DataColumn("url"),
				new DataColumn("title"),
				new DataColumn("date", System.Type.GetType("System.DateTime")),
				new DataColumn("freq"),
				new DataColumn("descr"),
			});

			delegateParse = new DelegateParse(this.ParseResult);

			bw = new BackgroundWorker();
			bw.WorkerReportsProgress = true;
			bw.WorkerSupportsCancellation = true;
			bw.DoWork += new DoWorkEventHandler(bw_DoWork);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
			bw.ProgressChanged += new ProgressChangedEventHandler(OnProgress);
		}

		/// <summary>
		/// The date is when the row was recorded, and freq always starts as "weekly". The whole
		/// table is rebound after each row.
		/// </summary>
		private void ParseResult(ParseResult res) {
			object[] arr = new object[]{res.Url, res.Title, DateTime.Now, "weekly",
								  res.Descr};
			table.Rows.Add(arr);
			form.gridEX1.SetDataBinding(table, "");
		}

		public void StartSearchAction() {
			// The table is created once and never cleared, so rows from earlier runs stay.
			linkCollector = new SiteCrawler(ref form, this);
			status("Status: Connecting...");
			// RunWorkerAsync throws if the worker is still busy, which is why Start is disabled
			// here.
			bw.RunWorkerAsync(form.txtWebsite.Text.Trim());

			form.btnStop.Enabled = true;
			form.btnStart.Enabled = false;
			form.btnToG.Enabled = false;
			form.btnToY.Enabled = false;
			form.busyBar.Visible = true;
		}

		private void bw_DoWork(object sender, DoWorkEventArgs e) {
			BackgroundWorker worker = sender as BackgroundWorker;
			e.Result = null;
			SpiderThread(ref worker, ref e);
		}

		public void SpiderThread(ref BackgroundWorker backgroundWorker, ref DoWorkEventArgs doWorkArgs)
		{
			string websiteUrl = string.Format("http://{0}", doWorkArgs.Argument);
			// DoWork runs off the UI thread, so the busy bar is started through Invoke.
			form.Invoke(new MethodInvoker(form.busyBar.Start));
			spider = new Spider.Spider(ref backgroundWorker, ref doWorkArgs);
			int expires = 40;
			try{
				spider.Start(new Uri(websiteUrl), expires, ref form, this);
			}
			catch(UriFormatException ex){
				MessageBox.Show(ex.Message);
				return;
			}

			// Cancellation is checked only after Start returns.
			if(backgroundWorker.CancellationPending == true){
				doWorkArgs.Cancel = true;
				spider.Quit = true;
			}
		}

		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (e.Cancelled == true) {
				status("Status: Stopped");
			} else {
				status("Status: Completed");
			}
			form.btnStop.Enabled = false;
			form.btnStart.Enabled = true;
			form.busyBar.Visible = false;
			ShowExportButtons();
		}

		private void ShowExportButtons() {
			form.btnToG.Enabled = true;
			form.btnToY.Enabled = true;
			form.gridEX1.CheckAllRecords();
		}
		
		public void OnProgress(object sender, ProgressChangedEventArgs e) {
		}

		/// <summary>
		/// Requests cancellation without waiting; Start stays disabled while the worker is still
		/// busy, and export is enabled at once.
		/// </summary>
		public void StopSearchAction() {
			bw.CancelAsync();
			form.btnStop.Enabled = false;
			form.btnStart.Enabled = !bw.IsBusy;
			form.busyBar.Stop();
			status("Stopping.. Please wait.");
			ShowExportButtons();
		}

		public void status(string message) {
			form.statusBar1.Text = message;
		}

	}
}
