using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using FendeNor.Utils;
using MelviVex;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// runs the tests of a class in the order they are written
public class InOrder : ITestCaseOrderer
{
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase
    {
        return cases.OrderBy(c => ((IReflectionMethodInfo)c.TestMethod.Method).MethodInfo.MetadataToken);
    }
}

// one UI thread and one main window for the program's tests, as Main gives them
public class ProgramUnderTest
{
    public readonly Thread UiThread;
    public MainForm Form;
    private Control marshal;

    public ProgramUnderTest()
    {
        TestSite.Start();
        MainForm.Ini.IniWriteValue("common", "site", "127.0.0.1");
        ManualResetEvent ready = new ManualResetEvent(false);
        UiThread = new Thread(() =>
        {
            marshal = new Control();
            marshal.CreateControl();
            ready.Set();
            Application.Run();
        });
        UiThread.IsBackground = true;
        UiThread.SetApartmentState(ApartmentState.STA);
        UiThread.Start();
        ready.WaitOne();
        Form = Do(() => { MainForm f = new MainForm(); f.Show(); return f; });
    }

    public T Do<T>(Func<T> f)
    {
        return (T)marshal.Invoke(f);
    }

    // what may open a modal window goes on without waiting for it
    public void Post(Action action)
    {
        marshal.BeginInvoke(action);
    }

    public void Click(Func<MainForm, Button> button)
    {
        Post(() => button(Form).PerformClick());
    }

    public bool WaitStatus(string status)
    {
        return TestSite.WaitFor(() => Do(() => Form.statusBar1.Text) == status);
    }

    public Form WaitForm(Func<Form, bool> which)
    {
        Form found = null;
        Assert.True(TestSite.WaitFor(() => (found = Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(which))) != null, 10));
        return found;
    }

    public string[] Checked(string key)
    {
        return Do(() => Form.gridEX1.GetCheckedRows().Select(r => (string)r.Cells[key].Value).ToArray());
    }

    // answers the save dialog with a file in a folder of its own
    public string Save(Func<MainForm, Button> button, string title)
    {
        string file = Path.Combine(Path.GetTempPath(), "gy-save-" + Guid.NewGuid().ToString("N"), "map");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        Click(button);
        Form dialog = WaitForm(f => f.Text == title);
        Do(() =>
        {
            ComboBox name = Descendants(dialog).OfType<ComboBox>().First(c => c.Text.StartsWith("sitemap"));
            name.Text = file + Path.GetExtension(name.Text);
            ((Button)dialog.AcceptButton).PerformClick();
            return 0;
        });
        Assert.True(TestSite.WaitFor(() => Directory.GetFiles(Path.GetDirectoryName(file)).Length > 0, 10));
        Thread.Sleep(500);
        return Directory.GetFiles(Path.GetDirectoryName(file))[0];
    }

    private static IEnumerable<Control> Descendants(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
    }
}

[TestCaseOrderer("InOrder", "Tests")]
public class ProgramTests : IClassFixture<ProgramUnderTest>
{
    private readonly ProgramUnderTest app;
    private static readonly string[] SitePages = { "http://127.0.0.1", "http://127.0.0.1/a.html", "http://127.0.0.1/b.html",
        "http://127.0.0.1/sub/c.html", "http://127.0.0.1/sub/d.html?p=1&q=2" };

    public ProgramTests(ProgramUnderTest app)
    {
        this.app = app;
    }

    [Fact]
    public void Load_fills_the_address_from_the_settings()
    {
        Assert.Equal("127.0.0.1", app.Do(() => app.Form.txtWebsite.Text));
    }

    [Fact]
    public void About_opens_from_the_menu_and_closes()
    {
        app.Post(() => app.Form.Menu.MenuItems[1].PerformClick());
        Form about = app.WaitForm(f => f is ZenbeDor.AboutForm);
        app.Do(() => { ((Button)about.AcceptButton).PerformClick(); return 0; });
        Assert.True(TestSite.WaitFor(() => app.Do(() => !about.Visible), 10));
    }

    [Fact]
    public void Empty_address_shows_the_address_error()
    {
        app.Do(() => app.Form.txtWebsite.Text = "");
        app.Click(f => f.btnStart);
        Form box = app.WaitForm(f => f.GetType().Name == "MessageBoxForm");
        string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        Assert.Contains("URI", text);
        box.Invoke((Action)box.Close);
        Assert.True(app.WaitStatus("Status: Completed"));
        Assert.Empty(app.Checked("url"));
        app.Do(() => app.Form.txtWebsite.Text = "127.0.0.1");
    }

    [Fact]
    public void Crawl_lists_each_page_of_the_site_once()
    {
        // the crawl's worker thread may reach the window's controls only through Invoke
        Control.CheckForIllegalCrossThreadCalls = true;
        app.Click(f => f.btnStart);
        Assert.Equal("Status: Connecting...", app.Do(() => app.Form.statusBar1.Text));
        Assert.True(app.Do(() => app.Form.busyBar.Visible));
        Assert.True(app.WaitStatus("Status: Completed"));
        Control.CheckForIllegalCrossThreadCalls = false;
        Assert.Equal(SitePages, app.Checked("url"));
        Assert.Equal(new[] { "Test & Site", "Page A", "Page B", "Page C", "Café <D>" }, app.Checked("title"));
        Assert.True(app.Do(() => app.Form.btnToG.Enabled && app.Form.btnToY.Enabled && app.Form.btnStart.Enabled));
        Assert.Equal("127.0.0.1", MainForm.Ini.IniReadValue("common", "site"));
    }

    [Fact]
    public void Google_sitemap_holds_the_checked_rows_as_picked()
    {
        DateTime date = new DateTime(2020, 5, 17, 8, 30, 0);
        app.Do(() =>
        {
            DataGridViewRowCollection rows = app.Form.gridEX1.Rows;
            rows[1].Cells["Selector"].Value = false;
            rows[2].Cells["freq"].Value = "daily";
            rows[2].Cells["date"].Value = date;
            return 0;
        });
        Assert.Equal(new[] { SitePages[0], SitePages[2], SitePages[3], SitePages[4] }, app.Checked("url"));
        string file = app.Save(f => f.btnToG, "Save Google sitemap");
        string xml = File.ReadAllText(file);
        new XmlDocument().Load(file);
        Assert.Contains("<loc>http://127.0.0.1/sub/d.html?p=1&amp;q=2</loc>", xml);
        Assert.StartsWith("<?xml", xml);
        Assert.Contains("<loc>http://127.0.0.1/b.html</loc>\r\n    <lastmod>2020-05-17T08:30:00</lastmod>\r\n    <changefreq>daily</changefreq>", xml);
        Assert.Contains("<loc>http://127.0.0.1</loc>", xml);
        Assert.DoesNotContain("a.html", xml);
        Assert.Equal(Path.GetDirectoryName(file), MainForm.Ini.IniReadValue("other", "currentDir"));
    }

    [Fact]
    public void Yahoo_sitemap_is_rss_with_the_site_title()
    {
        string file = app.Save(f => f.btnToY, "Save Yahoo sitemap");
        string rss = File.ReadAllText(file);
        Assert.Contains("<rss version=\"2.0\">\r\n<channel>\r\n<title>Test &amp; Site</title>\r\n<link>http://127.0.0.1/site.rss</link>\r\n<description>A site to crawl</description>", rss);
        Assert.Contains("<item>\r\n<title>Page B</title>\r\n<link>http://127.0.0.1/b.html</link>", rss);
        Assert.DoesNotContain("Page A", rss);
        XmlDocument doc = new XmlDocument();
        doc.Load(file);
        Assert.Equal(new[] { "Test & Site", "Page B", "Page C", "Café <D>" }, doc.SelectNodes("//item/title").Cast<XmlNode>().Select(n => n.InnerText));
    }

    [Fact]
    public void Stop_ends_the_crawl_with_every_row_checked()
    {
        int before = app.Do(() => app.Form.gridEX1.Rows.Count);
        app.Click(f => f.btnStart);
        Assert.True(TestSite.WaitFor(() => app.Do(() => app.Form.gridEX1.Rows.Count) > before));
        // Start pressed again at once, while the crawl is still winding down
        app.Do(() => { app.Form.btnStop.PerformClick(); app.Form.btnStart.PerformClick(); return 0; });
        Assert.Contains(app.Do(() => app.Form.statusBar1.Text), new[] { "Stopping.. Please wait.", "Status: Stopped" });
        Assert.True(app.WaitStatus("Status: Stopped"));
        Assert.True(app.Do(() => app.Form.gridEX1.Rows.Count) < before + SitePages.Length);
        Assert.Equal(app.Do(() => app.Form.gridEX1.Rows.Count), app.Checked("url").Length);
        Assert.True(app.Do(() => app.Form.btnToG.Enabled && app.Form.btnToY.Enabled && app.Form.btnStart.Enabled));
    }

    [Fact]
    public void Exit_closes_the_program()
    {
        app.Post(() => app.Form.Menu.MenuItems[0].MenuItems[0].PerformClick());
        Assert.True(app.UiThread.Join(10000));
        Assert.True(app.Form.IsDisposed || !app.Form.Visible);
    }
}

public class TargetPageParserTests
{
    [Fact]
    public void Keeps_each_link_on_the_same_site_once()
    {
        TestSite.Start();
        TargetPageParser page = new TargetPageParser(TestSite.Root + "links.html");
        Assert.True(TestSite.WaitFor(() => page.Finished, 10));
        Assert.False(page.Stopped);
        Assert.Equal("Links", page.MetaTitle);
        Assert.Equal(new object[] { "a.html", "/b.html", "http://127.0.0.1/c.html", "e.html" }, page.Cleanlinks.ToArray());
    }
}
