/*
 * Checks the start-up and window logic that runs without WPF: ShowUI argument handling, profile
 * creation and expiry, Firefox profile lookup, stored configuration, error events, result preview,
 * key checks, and how option setters fill option and label dictionaries. Several tests change
 * process-wide or shared state: XDG_CONFIG_HOME, the working directory, the private _profile
 * field, m.EventHandler and PropertyChanged. They restore it in finally blocks so later tests
 * start from the original values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Xunit;

/// <summary>
/// The non-WPF parts of the start and the windows (JOBS.md A1, A4, A10, A14, A16, J1, J2): the windows
/// themselves, the dialogs and the console branch need the WPF runtime and are not run here.
/// </summary>
public class StartTests
{
    /// <summary>
    /// The text ShowResult is expected to put in front of every result in the trial state.
    /// </summary>
    const string TrialNotice = "Only ~25% of data processed.Please Unlock to get fully functional app!\r\n";

    /// <summary>
    /// Replaces the manager's handler with one that records "id:" plus the message parts joined by
    /// "|" and answers "". Callers set EventHandler back to null themselves.
    /// </summary>
    static List<string> Listen(Manager m)
    {
        var events = new List<string>();
        m.EventHandler = (id, msg) => { events.Add(id + ":" + string.Join("|", msg)); return ""; };
        return events;
    }

    [Fact]
    public void ViewerShowUIAddsExistingFileArgumentsAndAlwaysOpensTheWindow()
    {
        var m = TestSetup.Init();
        var f = TestSetup.File("a.db", "x");
        // Only paths of existing files are added; the missing file and "--flag" are dropped.
        // ShowUI returns true even with no arguments, and an empty call leaves InputItems
        // unchanged.
        Assert.True(m.Ap.ShowUI(new[] { f, Path.Combine(TestSetup.Dir(), "missing.db"), "--flag" }));
        Assert.Equal(new[] { f }, m.InputItems);
        Assert.True(m.Ap.ShowUI(new string[0]));
        Assert.Equal(new[] { f }, m.InputItems);
    }

    [Fact]
    public void ProfileIsCreatedInTrialStateAndStoredByStorage()
    {
        var m = TestSetup.Init();
        var xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // Clearing the private cached field through reflection makes the next Profile read create
        // or load the profile again.
        var profile = typeof(Manager).GetField("_profile", BindingFlags.NonPublic | BindingFlags.Instance);
        try
        {
            // Storage keeps the profile under ApplicationData: a fresh one, so no settings file yet.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestSetup.Dir());
            profile.SetValue(m, null);
            var created = m.Profile;
            Assert.Equal(0, created.r);
            Assert.False(created.AgreementAccepted);
            Assert.InRange(DateTime.Now - created.StartedOn, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.True(File.Exists(Storage.SettingFileName));
            Assert.False(m.Expired);

            // Accepting the agreement saves the profile; the next start loads it back.
            created.AgreementAccepted = true;
            m.SaveProfile(created);
            profile.SetValue(m, null);
            var loaded = m.Profile;
            Assert.NotSame(created, loaded);
            Assert.Equal(0, loaded.r);
            Assert.True(loaded.AgreementAccepted);
            Assert.Equal(created.StartedOn, loaded.StartedOn);

            // A profile started six days back counts as expired, while a fresh one does not.
            loaded.StartedOn = DateTime.Now.AddDays(-6);
            Assert.True(m.Expired);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg);
            profile.SetValue(m, null);
        }
    }

    [Fact]
    public void FirefoxHistoryTakesTheDefaultProfileElseTheFirst()
    {
        var xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        try
        {
            var config = TestSetup.Dir();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            var root = Path.Combine(config, "Mozilla", "Firefox");
            Directory.CreateDirectory(root);
            var ini = Path.Combine(root, "profiles.ini");
            // Profile0 carries Default=1 and wins although listed second; its relative Path is
            // joined onto the Firefox folder.
            File.WriteAllText(ini, "[Profile1]\nName=old\nIsRelative=1\nPath=Profiles/old.default\n\n" +
                "[Profile0]\nName=new\nIsRelative=1\nPath=Profiles/new.default-release\nDefault=1\n\n[General]\nVersion=2\n");
            Assert.Equal(Path.Combine(root, "Profiles", "new.default-release"), new Gen().ReadFirefoxProfile());
            // With no default, the first section is taken, and IsRelative=0 returns Path
            // unchanged.
            File.WriteAllText(ini, "[Profile0]\nIsRelative=0\nPath=/p/a\n[Profile1]\nPath=/p/b\nIsRelative=0\n");
            Assert.Equal("/p/a", new Gen().ReadFirefoxProfile());
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg);
        }
    }

    [Fact]
    public void StoredConfigurationRoundTripsThroughStorage()
    {
        var m = TestSetup.Init();
        var cwd = Directory.GetCurrentDirectory();
        try
        {
            // "<AppName>.cnf" lives in the working folder.
            Directory.SetCurrentDirectory(TestSetup.Dir());
            // No .cnf exists yet, so the read gives an empty map. After two sets, clearing
            // StorableConf and reading again shows that both values, the empty one included, were
            // written to the file.
            m.ReadStorableConf();
            Assert.Empty(m.StorableConf);
            m.SetStorableConf("LastFolder", "c:\\data");
            m.SetStorableConf("Empty", "");
            m.StorableConf = null;
            m.ReadStorableConf();
            Assert.Equal(new Dictionary<string, string> { ["LastFolder"] = "c:\\data", ["Empty"] = "" }, m.StorableConf);
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
        }
    }

    [Fact]
    public void HandleExceptionTurnsErrorsIntoMessageEvents()
    {
        var m = TestSetup.Init();
        var events = Listen(m);
        try
        {
            // A thrown message with a URL yields two events, msg then OpenUrl. A missing file
            // yields a fixed message instead of the exception text, and RunSafe returns normally
            // both times.
            m.RunSafe(() => Assertions.ThrowWithUrl("Please unlock.", "http://buy.example/"));
            m.RunSafe(() => File.ReadAllText(Path.Combine(TestSetup.Dir(), "missing.db")));
        }
        finally
        {
            m.EventHandler = null;
        }
        Assert.Equal(new[] {
            "msg:Please unlock.",
            "OpenUrl:http://buy.example/",
            "msg:Cannot find incoming file.Please make sure incoming file exists." }, events);
    }

    [Fact]
    public void ShowResultAddsTheTrialNoticeCutsPast50KBAndTellsTheWindow()
    {
        var m = TestSetup.Init();
        // The OutFile filter text is quoted at the end of the cut-off note.
        m.Opzz["OutFile"] = "Csv File (*.csv)|*.csv";
        var changed = new List<string>();
        PropertyChangedEventHandler h = (s, e) => changed.Add(e.PropertyName);
        m.PropertyChanged += h;
        try
        {
            // Setting the result raises PropertyChanged exactly once, for "Result".
            m.ShowResult("abc");
            Assert.Equal(TrialNotice + "abc", m.Result);
            Assert.Equal(new[] { "Result" }, changed);

            // 51,200 characters plus "yz" is over the limit. The expected text keeps the 51,200
            // x's, drops "yz" and appends the note naming the save filter.
            var big = new string('x', 50 * 1024);
            m.ShowResult(big + "yz");
            Assert.Equal(TrialNotice + big + "\r\n...\r\n\r\n\r\n content is to big for preview... Click on Save button to store complete result Csv File (*.csv)|*.csv", m.Result);
        }
        finally
        {
            m.PropertyChanged -= h;
        }
    }

    [Fact]
    public void LicenceKeyCheckRejectsMalformedKeys()
    {
        var z = new Za4ita();
        // Covers null, empty, no dash, 10+4 and 9+5 parts, an extra part, and a 10+5 key, which is
        // rejected too, so shape alone does not pass the check.
        foreach (var key in new[] { null, "", "0123456789abcde", "0123456789-abcd", "012345678-abcde", "0123456789-abcde-x", "0123456789-abcde" })
        {
            Assert.False(z.p(key), key);
        }
    }

    [Fact]
    public void GenIOFillsFormatOptionsAndLabels()
    {
        var m = TestSetup.Init();
        var o = new Dictionary<string, object>();
        var h = new Dictionary<string, string>();
        // Input Db and output Csv give the open filter, extensions and step labels. The
        // constructor with true gives output only, so FileType is never set.
        var io = new GenIO(m, M.Forma.Db(), M.Forma.Csv());
        io.SetOps(o);
        io.SetHash(h);
        Assert.Equal("Paradox Db file (*.db)|*.db", o["FileType"]);
        Assert.Equal("db", o["InputExt"]);
        Assert.Equal("Csv File (*.csv)|*.csv", o["OutFile"]);
        Assert.Equal(".csv", o["OutFileExt"]);
        Assert.Equal("csv", o["OutputExt"]);
        Assert.Equal("Step 1: Select input Paradox Db file:", h["PickFile"]);
        Assert.Equal("Select existing Csv.", h["ExistingFileText"]);

        var outOnly = new Dictionary<string, object>();
        new GenIO(m, M.Forma.Csv(), true).SetOps(outOnly);
        Assert.False(outOnly.ContainsKey("FileType"));
        Assert.Equal(".csv", outOnly["OutFileExt"]);
    }

    [Fact]
    public void UniApFoldsEverySetterIntoOptionsAndLabels()
    {
        var m = TestSetup.Init();
        // UniAp merges the options and texts of all three setters into one pair of dictionaries.
        // GenIO's explicit option and text appear beside defaults from the other setters, such as
        // Val4ColumnName, MaxTrialRecordsCount and the Analyze label.
        var ap = new UniAp(m, "Csv tool", "http://help.example/", new IOptionSetter[] {
            new GenIO(m, M.Forma.Csv(), M.Forma.Db()).AddOp("FirstRowIsHeader", true).WithTexts("RunText", "Convert"),
            new AddColumn(m),
            new BaseSetter() });
        var ops = ap.GetOps();
        var hash = ap.GetHash();
        Assert.Equal("Csv file (*.csv)|*.csv", ops["FileType"]);
        Assert.Equal(true, ops["FirstRowIsHeader"]);
        Assert.Equal("NewColumn", ops["Val4ColumnName"]);
        Assert.Equal(1000, ops["MaxTrialRecordsCount"]);
        Assert.Equal("Convert", hash["RunText"]);
        Assert.Equal("Step 1: Select input Csv file:", hash["PickFile"]);
        Assert.Equal("Preview", hash["Analyze"]);
        Assert.Equal("http://help.example/", ap.HelpUrl);
    }

    [Fact]
    public void ChangeTableShowsTheChosenTable()
    {
        var m = TestSetup.Init();
        var ap = (ViewAp)m.Ap;
        // Two tables of different sizes, so the record count in the status event identifies which
        // one was shown.
        var a = new Tbl("a", new List<Dictionary<string, string>> { new Dictionary<string, string> { ["x"] = "1" } }, true);
        var b = new Tbl("b", new List<Dictionary<string, string>> {
            new Dictionary<string, string> { ["y"] = "2" }, new Dictionary<string, string> { ["y"] = "3" } }, true);
        ap.data = new Dset(a);
        ap.data.Add(b);
        var events = Listen(m);
        try
        {
            ap.ChangeTable("b");
        }
        finally
        {
            m.EventHandler = null;
        }
        Assert.Equal("b", m.Opzz["Table"]);
        Assert.Same(b, m.CurrentTable);
        Assert.Same(b.data, m.GridResult);
        // The grid event carries no message; the status line reports b's two records.
        Assert.Equal(new[] { "ShowGridResult:", "Status: Records total:2" }, events);
    }

    [Fact]
    public void AgreementTextNamesTheApp()
    {
        var m = TestSetup.Init();
        // The placeholder in the eula asset is replaced with the quoted app name plus "
        // application", the same substitution the agreement text needs.
        var text = new BaseFileOps(m).ReadTextAsset("eula").Replace("DALRERASOFTWARE_PRODUCT", "\"" + m.AppName + "\"" + " application");
        Assert.Contains("the \"Paradox db Viewer\" application", text);
    }
}
