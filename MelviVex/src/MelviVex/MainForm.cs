/*
 * Takes a website address, hands the crawl to the shared Parser and shows what it finds in the
 * grid. It then writes the checked grid rows out as either a Google-style XML urlset or an RSS 2.0
 * channel, saved to a file the user picks. The last site typed and the last save directory are
 * kept in settings.ini through Ini. Start and Stop call the Parser, which enables the two export
 * buttons when a crawl completes or is stopped.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Security;
using FendeNor.Utils;

namespace MelviVex
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		/// <summary>
		/// Public because Parser shows and hides it, and starts it through Invoke from the worker
		/// thread.
		/// </summary>
		public System.Windows.Forms.BusyBar.BlockFadeBusyBar busyBar;

		/// <summary>
		/// Parser binds its DataTable here. The layout string defines the url, title, date and freq
		/// columns plus a selector column, and only the checked rows are exported.
		/// </summary>
		public Janus.Windows.GridEX.GridEX gridEX1;
		private System.Windows.Forms.GroupBox groupBox1;
		public System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItem3;
		public System.Windows.Forms.TextBox txtWebsite;
		public System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.Button btnToG;
		private System.Windows.Forms.GroupBox groupBox2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public System.Windows.Forms.Button btnToY;
		public System.Windows.Forms.Button btnStop;
		
		
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			Janus.Windows.GridEX.GridEXLayout gridEX1Layout = new Janus.Windows.GridEX.GridEXLayout();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.gridEX1 = new Janus.Windows.GridEX.GridEX();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnStop = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.btnStart = new System.Windows.Forms.Button();
			this.txtWebsite = new System.Windows.Forms.TextBox();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.btnToG = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btnToY = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.busyBar = new System.Windows.Forms.BusyBar.BlockFadeBusyBar();
			((System.ComponentModel.ISupportInitialize)(this.gridEX1)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// gridEX1
			// 
			this.gridEX1.ColumnAutoResize = true;
			gridEX1Layout.LayoutString = "<GridEXLayoutData><RootTable><AllowGroup>False</AllowGroup><Columns Collection=\"t" +
				"rue\"><Column0 ID=\"url\"><Caption>URL</Caption><DataMember>url</DataMember><Key>url<" +
				"/Key><Position>0</Position><Width>301</Width></Column0><Column1 ID=\"title\"><Captio" +
				"n>Title</Caption><DataMember>title</DataMember><Key>title</Key><Position>1</Posit" +
				"ion><Width>230</Width></Column1><Column2 ID=\"date\"><Caption>Modification Date</Capti" +
				"on><DataMember>date</DataMember><EditType>CalendarCombo</EditType><Key>date</Key>" +
				"<Position>2</Position><Width>115</Width></Column2><Column3 ID=\"freq\"><Caption>Frequ" +
				"ency</Caption><DataMember>freq</DataMember><EditType>DropDownList</EditType><Key>" +
				"freq</Key><Position>3</Position><Width>78</Width></Column3><Column4 ID=\"Selector" +
				"\"><Key>Selector</Key><Position>4</Position><Width>21</Width><ActAsSelector>True</A" +
				"ctAsSelector></Column4></Columns><GroupCondition ID=\"\" /></RootTable></GridEXLay" +
				"outData>";
			this.gridEX1.DesignTimeLayout = gridEX1Layout;
			this.gridEX1.GroupByBoxVisible = false;
			this.gridEX1.Location = new System.Drawing.Point(0, 128);
			this.gridEX1.Name = "gridEX1";
			this.gridEX1.Size = new System.Drawing.Size(747, 360);
			this.gridEX1.TabIndex = 0;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnStop);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.btnStart);
			this.groupBox1.Controls.Add(this.txtWebsite);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.groupBox1.Location = new System.Drawing.Point(8, 24);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(424, 96);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Your website address";
			// 
			// btnStop
			// 
			this.btnStop.Enabled = false;
			this.btnStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
			this.btnStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnStop.Location = new System.Drawing.Point(248, 64);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(152, 23);
			this.btnStop.TabIndex = 3;
			this.btnStop.Text = "Stop";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 23);
			this.label1.TabIndex = 2;
			this.label1.Text = "http://";
			// 
			// btnStart
			// 
			this.btnStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnStart.Image = ((System.Drawing.Image)(resources.GetObject("btnStart.Image")));
			this.btnStart.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnStart.Location = new System.Drawing.Point(248, 32);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(152, 23);
			this.btnStart.TabIndex = 1;
			this.btnStart.Text = "Start Parsing";
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// txtWebsite
			// 
			this.txtWebsite.AcceptsReturn = true;
			this.txtWebsite.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtWebsite.Location = new System.Drawing.Point(64, 32);
			this.txtWebsite.Name = "txtWebsite";
			this.txtWebsite.Size = new System.Drawing.Size(168, 22);
			this.txtWebsite.TabIndex = 1;
			this.txtWebsite.Text = "www.";
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 489);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(747, 22);
			this.statusBar1.TabIndex = 3;
			this.statusBar1.Text = "Ready";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem3});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemExit});
			this.menuItem1.Text = "File";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 0;
			this.menuItemExit.Text = "Exit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "About";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// btnToG
			// 
			this.btnToG.Enabled = false;
			this.btnToG.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnToG.Location = new System.Drawing.Point(16, 24);
			this.btnToG.Name = "btnToG";
			this.btnToG.Size = new System.Drawing.Size(112, 23);
			this.btnToG.TabIndex = 4;
			this.btnToG.Text = "Google sitemap";
			this.btnToG.Click += new System.EventHandler(this.btnToG_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.btnToY);
			this.groupBox2.Controls.Add(this.btnToG);
			this.groupBox2.Location = new System.Drawing.Point(472, 64);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(264, 56);
			this.groupBox2.TabIndex = 5;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Save as";
			// 
			// btnToY
			// 
			this.btnToY.Enabled = false;
			this.btnToY.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnToY.Location = new System.Drawing.Point(144, 24);
			this.btnToY.Name = "btnToY";
			this.btnToY.Size = new System.Drawing.Size(104, 23);
			this.btnToY.TabIndex = 5;
			this.btnToY.Text = "Yahoo sitemap";
			this.btnToY.Click += new System.EventHandler(this.btnToY_Click);
			// 
			// busyBar
			// 
			this.busyBar.BackColor = System.Drawing.SystemColors.Control;
			this.busyBar.BlockWidth = 30;
			this.busyBar.BorderColor = System.Drawing.Color.Black;
			this.busyBar.CurrentFillColor = System.Drawing.SystemColors.HighlightText;
			this.busyBar.ForeColor = System.Drawing.SystemColors.Highlight;
			this.busyBar.Location = new System.Drawing.Point(472, 32);
			this.busyBar.Name = "busyBar";
			this.busyBar.RandomMode = false;
			this.busyBar.Size = new System.Drawing.Size(264, 24);
			this.busyBar.StepSize = 1;
			this.busyBar.StepTimeout = 250;
			this.busyBar.TabIndex = 6;
			this.busyBar.Visible = false;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(747, 511);
			this.Controls.Add(this.busyBar);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.gridEX1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = "GY Sitemapper";
			this.Load += new System.EventHandler(this.MainForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.gridEX1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Write-only. Its value goes, escaped, into the RSS channel title and is empty until
		/// something sets it.
		/// </summary>
		private string m_SiteTitle = "";
		public string SiteTitle{
			set { m_SiteTitle = value; }
		}
		
		private string m_SiteDescr = "";
		public string SiteDescr{
			set { m_SiteDescr = value; }
		}

		/// <summary>
		/// Each read builds a new IniFile on settings.ini in the application path and creates that
		/// directory first if it is missing, so callers can read or write without any setup.
		/// </summary>
		public static IniFile Ini{
			get{
				string appPath = BaseUtils.GetAppPath();
				if(!Directory.Exists(appPath))
					Directory.CreateDirectory(appPath);
				string iniPath = appPath + "\\settings.ini";
				IniFile ini = new IniFile(iniPath);
				return ini;
			}
		}

		#region Main

		/// <summary>
		/// Shows the splash asynchronously, then sleeps 2500 ms on the startup thread before
		/// closing it. The main form is therefore created only after that delay, and DoEvents lets
		/// the splash paint before the sleep.
		/// </summary>
		static void showSplash()
		{
			int displayMins = 2000;
			double initialOpacity = 0.05;
			int finalOpacity = 35;
			ZenbeDor.SplashScreenForm.ShowAsyncSplash(displayMins,
				initialOpacity, finalOpacity);

			Application.DoEvents();
			ZenbeDor.SplashScreenForm.StatusText = "Loading...";
			System.Threading.Thread.Sleep(2500);
			ZenbeDor.SplashScreenForm.CloseAsyncSplash();
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment for dialogs such as SaveFileDialog.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			showSplash();
			Application.Run(new MainForm());
		}

		#endregion

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			ZenbeDor.AboutForm frm = new ZenbeDor.AboutForm();
			frm.ShowDialog(this);
		}

		private void btnStart_Click(object sender, System.EventArgs e)
		{
			MainForm form = this;
			// Only the first Instance call binds the Parser to a form; later calls return the same
			// object.
			Parser parser = Parser.Instance(ref form);
			parser.StartSearchAction();
			// Saved right after the crawl is launched in the background, not after it finishes.
			Ini.IniWriteValue("common", "site", this.txtWebsite.Text.Trim());
		}

		private void btnStop_Click(object sender, System.EventArgs e)
		{
			MainForm form = this;
			Parser parser = Parser.Instance(ref form);
			parser.StopSearchAction();
		}

		private void btnToG_Click(object sender, System.EventArgs e)
		{
			ExportSitemap(true, false);
		}

		/// <summary>
		/// The google flag alone picks the format. With no checked rows nothing is built and no
		/// dialog opens. Otherwise the whole document is built in memory under a wait cursor, which
		/// the finally block restores even if building throws.
		/// </summary>
		private void ExportSitemap(bool google, bool xml)
		{
			StringBuilder sb = new StringBuilder();
			if(gridEX1.GetCheckedRows().Length > 0){
				Cursor oldCursor = this.Cursor;
				try{
					this.Cursor = Cursors.WaitCursor;
					if(google){
						sb.Append(
							"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\"\r\n" +
							"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n" +
							"xsi:schemaLocation=\"http://www.google.com/schemas/sitemap/0.84\r\n" +
							"http://www.google.com/schemas/sitemap/0.84/sitemap.xsd\">");
					}
					else{
						// {4:r} gives RFC1123 text of the current UTC time, and the language is
						// the installed UI culture name such as "en-US". SecurityElement.Escape
						// turns & < > " ' into XML entities.
						sb.Append(String.Format(
							"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
							"<rss version=\"2.0\">\r\n" +
							"<channel>\r\n" +
							"<title>{0}</title>\r\n" +
							"<link>http://{1}/site.rss</link>\r\n" +
							"<description>{2}</description>\r\n" +
							"<language>{3}</language>\r\n" +
							"<pubDate>{4:r}</pubDate>\r\n" +
							"<ttl>5</ttl>",
							SecurityElement.Escape(m_SiteTitle), SecurityElement.Escape(txtWebsite.Text), SecurityElement.Escape(m_SiteDescr),
							System.Globalization.CultureInfo.InstalledUICulture.Name, DateTime.UtcNow));
					}

					foreach(Janus.Windows.GridEX.GridEXRow row in gridEX1.GetCheckedRows()){
						string url, title;
						DateTime d;
						string f, descr;
						url = row.Cells["url"].Value as string;
						title = row.Cells["title"].Value as string;
						// Unboxing needs a DateTime in the cell; null or DBNull throws here, and
						// only the cursor is restored. Parser fills this column with DateTime.Now.
						d = (DateTime)row.Cells["date"].Value;
						f = row.Cells["freq"].Value as string;
						descr = "";
						if(google){
							AppendItemGoogle(url, title, d, f, ref sb);
						}
						else{
							AppendItemYahoo(url, title, d, f, descr, ref sb);
						}
					}
					if(google){
						sb.Append("\r\n</urlset>");
					}
					else{
						sb.Append("\r\n</channel>\r\n</rss>");
					}
				}
				finally{
					this.Cursor = oldCursor;
				}

				saveFileDialog.Title = "Save " + (google ? "Google sitemap" : "Yahoo sitemap");

				//save dir
				string currentDir = Ini.IniReadValue("other", "currentDir");
				// When no directory has been stored, the dialog keeps its default.
				if(BaseUtils.isNotEmpty(currentDir))
					saveFileDialog.InitialDirectory = currentDir;
				saveFileDialog.RestoreDirectory = false;
				saveFileDialog.AddExtension = true;
				saveFileDialog.DefaultExt = (google ? ".xml" : ".rss");
				saveFileDialog.FileName = (google ? "sitemap.xml" : "sitemap.rss");
				try{
					DialogResult result = saveFileDialog.ShowDialog();

					if (result == DialogResult.OK){
						string fileName = saveFileDialog.FileName;
						// Stored before the write, so the directory is remembered even if writing
						// fails.
						Ini.IniWriteValue("other", "currentDir", Path.GetDirectoryName(fileName));
						StreamWriter s = null;
						try{
							s = new StreamWriter(fileName);
							s.Write(sb.ToString());
						}
						finally{
							if(s != null) s.Close();
						}
						try{
							// Opens the saved file with its shell-associated program; a failure is
							// only logged to the console.
							System.Diagnostics.Process.Start(fileName);
						}
						catch(Exception ex){
							Console.Write(ex);
						}
					}
				}
				catch(Exception ex){
					Console.Write(ex);
					MessageBox.Show(ex.Message);
				}
			}
		}

		/// <summary>
		/// The "r" format does not convert time zones, so the date is converted to UTC first,
		/// making the "GMT" suffix true.
		/// </summary>
		private void AppendItemYahoo(string url, string title, DateTime d,
			string freq, string descr, ref StringBuilder sb)
		{
			sb.Append(String.Format("\r\n" +
				"<item>\r\n" +
				"<title>{0}</title>\r\n" +
				"<link>{1}</link>\r\n" +
				"<description>{2}</description>\r\n" +
				"<pubDate>{3:r}</pubDate>\r\n" +
				"</item>", SecurityElement.Escape(title), SecurityElement.Escape(url), SecurityElement.Escape(descr), d.ToUniversalTime()));
		}

		/// <summary>
		/// {1:s} writes the local date as yyyy-MM-ddTHH:mm:ss with no zone. freq is inserted
		/// unescaped, and priority is always 0.5.
		/// </summary>
		private void AppendItemGoogle(string url, string title, DateTime d,
			string freq, ref StringBuilder sb)
		{
			sb.Append(String.Format(
				"<url>\r\n" +
				"    <loc>{0}</loc>\r\n" +
				"    <lastmod>{1:s}</lastmod>\r\n" +
				"    <changefreq>{2}</changefreq>\r\n" +
				"    <priority>0.5</priority>\r\n" +
				"  </url>", SecurityElement.Escape(url), d, freq));
		}

		private void btnToY_Click(object sender, System.EventArgs e)
		{
			ExportSitemap(false, true);
		}

 		private void MainForm_Load(object sender, System.EventArgs e)
		{
			Activate();
			Janus.Windows.GridEX.GridEXColumn col = gridEX1.RootTable.Columns["freq"];
			col.HasValueList = true;
			Janus.Windows.GridEX.GridEXValueListItemCollection items = col.ValueList;
			items.Add(new Janus.Windows.GridEX.GridEXValueListItem("always", "Always"));
			items.Add(new Janus.Windows.GridEX.GridEXValueListItem("hourly", "Hourly"));
			items.Add(new Janus.Windows.GridEX.GridEXValueListItem("daily", "Daily"));
			items.Add(new Janus.Windows.GridEX.GridEXValueListItem("weekly", "Weekly"));
			items.Add(new Janus.Windows.GridEX.GridEXValueListItem("monthly", "Monthly"));
			items.Add(new Janus.Windows.GridEX.GridEXValueListItem("yearly", "Yearly"));
			items.Add(new Janus.Windows.GridEX.GridEXValueListItem("never", "Never"));
			gridEX1.CheckAllRecords();
			string website = Ini.IniReadValue("common", "site");
			if(BaseUtils.isEmpty(website))
				txtWebsite.Text = "www.";
			else
				txtWebsite.Text = website;
			txtWebsite.Focus();
		}

	}
}
