using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using FendeNor.Utils;
using FendeNor.Utils.Patterns;
using Xunit;

public class LibraryTests
{
    private static string TempFile(string name)
    {
        string dir = Path.Combine(Path.GetTempPath(), "gy-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, name);
    }

    [Fact]
    public void UnixTime_converts_both_ways()
    {
        DateTime billennium = new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc);
        Assert.Equal(1000000000L, BaseUtils.ConvertToUnixDate(billennium));
        Assert.Equal(billennium, BaseUtils.ConvertFromUnixDate(1000000000).ToUniversalTime());
    }

    [Fact]
    public void AppPath_is_the_library_folder()
    {
        string folder = Path.GetDirectoryName(typeof(BaseUtils).Assembly.Location);
        Assert.Equal(folder, BaseUtils.GetAppPath());
        Assert.StartsWith("file:", BaseUtils.GetAppPathURI());
    }

    [Fact]
    public void GetPage_downloads_a_page_and_throws_for_a_missing_one()
    {
        TestSite.Start();
        Assert.Equal("<html><head><title>Page B</title></head><body>b</body></html>", BaseUtils.GetPage(TestSite.Root + "b.html"));
        Assert.Throws<WebException>(() => BaseUtils.GetPage(TestSite.Root + "missing.html"));
    }

    [Fact]
    public void SendPostReq_posts_the_fields()
    {
        TestSite.Start();
        TestSite.LastPost = null;
        BaseUtils.SendPostReq(TestSite.Root + "form", "name=gy&site=www.example.com");
        Assert.True(TestSite.WaitFor(() => TestSite.LastPost != null, 10));
        Assert.Equal("name=gy&site=www.example.com", TestSite.LastPost);
    }

    [Fact]
    public void CheckConnection_is_connected()
    {
        Assert.True(BaseUtils.CheckConnection());
    }

    [Fact]
    public void String_checks()
    {
        Assert.True(BaseUtils.IsNumeric(" 42 "));
        Assert.False(BaseUtils.IsNumeric("forty"));
        Assert.True(BaseUtils.IsFloat("2.5"));
        Assert.False(BaseUtils.IsFloat("x2"));
        Assert.True(BaseUtils.IsEmail("jo.doe@mail.example.com"));
        Assert.False(BaseUtils.IsEmail("jo@localhost"));
        Assert.True(BaseUtils.IsFullEmail("John Smith <john@mail.com>"));
        Assert.False(BaseUtils.IsFullEmail("John Smith"));
        Assert.True(BaseUtils.isUrl("http://www.example.com/a/b.html"));
        Assert.False(BaseUtils.isUrl("www.example.com"));
        Assert.True(BaseUtils.isEmpty("  "));
        Assert.True(BaseUtils.isEmpty(null));
        Assert.False(BaseUtils.isNotEmpty(""));
        Assert.True(BaseUtils.isNotEmpty("x"));
    }

    [Fact]
    public void Url_and_html_text()
    {
        Assert.Equal("www.example.com", BaseUtils.GetHost("http://www.example.com:8080/dir/page.html?a=1"));
        Assert.Equal("bold text", BaseUtils.StripHTML("<b>bold</b> <i\n>text</i>"));
        Assert.Equal("a%20b%26c", BaseUtils.EncodeUrl("a b&c"));
        Assert.Equal("a b&c", BaseUtils.DecodeUrl("a%20b%26c"));
        Assert.Equal("<Tom & Jerry>", BaseUtils.DecodeHtml("&lt;Tom &amp; Jerry&gt;"));
    }

    [Fact]
    public void Base64_encodes_and_decodes_every_padding()
    {
        for (int n = 0; n <= 5; n++)
        {
            byte[] data = Encoding.ASCII.GetBytes("abcde".Substring(0, n));
            string encoded = BaseUtils.Base64EncodeBytes(data);
            Assert.Equal(Convert.ToBase64String(data), encoded);
            Assert.Equal(data, BaseUtils.Base64DecodeString(encoded));
        }
    }

    [Fact]
    public void Objects_are_saved_and_restored()
    {
        string file = TempFile("obj.bin");
        BaseUtils.SaveObj(file, new ArrayList { "one", 2 });
        Assert.Equal(new ArrayList { "one", 2 }, (ArrayList)BaseUtils.RestoreObj(file));
    }

    [Fact]
    public void Collection_to_delimited_string()
    {
        Assert.Equal("a;b;3", BaseUtils.ConvertCollectionToDelStr(new object[] { "a", "b", 3 }, ';'));
        Assert.Equal("", BaseUtils.ConvertCollectionToDelStr(null, ';'));
    }

    [Fact]
    public void RegSvr_runs_regsvr32_on_the_dll()
    {
        string dll = TempFile("server.dll");
        File.WriteAllText(dll, "");
        Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        string registry = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".regsvr32");
        BaseUtils.RegSvr(dll);
        Assert.True(TestSite.WaitFor(() => File.Exists(registry) && File.ReadAllText(registry).Contains(dll), 10));
    }

    [Fact]
    public void DataProtection_round_trips_in_both_stores_and_refuses_foreign_data()
    {
        foreach (DataProtection.Store store in new[] { DataProtection.Store.User, DataProtection.Store.Machine })
        {
            string secret = DataProtection.Encrypt("pàss wörd", store);
            Assert.NotEqual("", secret);
            Assert.DoesNotContain("pàss wörd", Encoding.UTF8.GetString(Convert.FromBase64String(secret)));
            Assert.Equal("pàss wörd", DataProtection.Decrypt(secret, store));
        }
        Assert.Equal("", DataProtection.Decrypt(Convert.ToBase64String(Encoding.ASCII.GetBytes("not made by Encrypt")), DataProtection.Store.User));
    }

    [Fact]
    public void Files_are_written_and_read()
    {
        string file = TempFile("data.txt");
        IOUtils.WriteToFile(file, "first\nsecond");
        Assert.Equal("first\nsecond" + Environment.NewLine, IOUtils.ReadAllData(file));
        Assert.Equal(new ArrayList { "first", "second" }, (ArrayList)IOUtils.ReadFileByLines(file));
        Assert.Equal((int)'f', IOUtils.ReadFileAsBytes(file)[0]);
        Assert.Equal(12 + Environment.NewLine.Length, IOUtils.ReadFileAsBytes(file).Count);
        File.WriteAllBytes(file, new byte[] { 0xC3, 0xA9, 0xFF, 0 });
        Assert.Equal(new ArrayList { 0xC3, 0xA9, 0xFF, 0 }, (ArrayList)IOUtils.ReadFileAsBytes(file));
        using (FileStream stream = IOUtils.CreateFileStream(file))
            Assert.Equal(0, stream.Length);
        string missing = TempFile("missing.txt");
        Assert.Throws<FileNotFoundException>(() => IOUtils.ReadAllData(missing));
        Assert.False(File.Exists(missing));
    }

    private class EnableWatcher : Commander
    {
        public bool? Seen;
        public EnableWatcher(Command command) : base(command) { }
        protected override void HandleEnableChangedEvent(object sender, Command.EnableChangedEventArgs e) { Seen = e.IsEnabled; }
    }

    [Fact]
    public void Command_executes_and_tells_its_commanders_when_enabled_changes()
    {
        int runs = 0;
        Command command = new Command(() => runs++);
        EnableWatcher watcher = new EnableWatcher(command);
        command.Execute();
        Assert.Equal(1, runs);
        command.IsEnabled = true;
        Assert.Null(watcher.Seen);
        command.IsEnabled = false;
        Assert.False(watcher.Seen);
    }

    [Fact]
    public void IniFile_reads_back_what_it_writes()
    {
        string file = TempFile("settings.ini");
        IniFile ini = new IniFile(file);
        Assert.Equal("", ini.IniReadValue("common", "site"));
        ini.IniWriteValue("common", "site", "www.one.com");
        ini.IniWriteValue("other", "site", "/tmp");
        ini.IniWriteValue("common", "lang", "en");
        ini.IniWriteValue("common", "site", "www.two.com");
        Assert.Equal("www.two.com", ini.IniReadValue("common", "site"));
        Assert.Equal("en", ini.IniReadValue("common", "lang"));
        Assert.Equal("/tmp", new IniFile(file).IniReadValue("other", "site"));
        Assert.Equal("", ini.IniReadValue("other", "lang"));
        Assert.Equal("", ini.IniReadValue("missing", "site"));
    }
}
