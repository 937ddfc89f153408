/*
 * Runs each app without its user interface. Each test calls TestSetup.Init once to get a Manager
 * to build the Ap and its setters, then calls TestSetup.Init(ap) and carries on with the Manager
 * that returns; the option and text assertions that follow read the values set up after the Ap is
 * known. Inputs are files made by TestSetup.File, and outputs go under TestSetup.Dir. Options are
 * written through m.Opzz and read back with m.O<T>. What an Ap reports collects in m.Result, and
 * the tests match it exactly or by pattern. A failed precondition surfaces as an
 * AssertionException whose message is compared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The Ap apps other than ViewAp (JOBS.md H1, H2, H5, H6, I1, I3-I9), in the trial state: each Ap is
/// built with its setters and writer, then the part of its Run that needs no dialog runs (a dry
/// run, or the parse-filter-write chain that Run drives). The dialogs, WaitCursor and OleDb are
/// followed through the code only.
/// </summary>
public class AppsTests
{
    /// <summary>
    /// A header row and two data rows, each ending in CRLF. The expected outputs below build on
    /// these same names and values.
    /// </summary>
    const string Csv = "name,qty\r\nann,1\r\nbob,2\r\n";

    /// <summary>
    /// GenIO reads and writes Csv with FirstRowIsHeader switched on. The AddColumn filter is passed
    /// as a setter here, and each test also registers it as a filter with WithFilter.
    /// </summary>
    static IOptionSetter[] CsvToCsv(Manager m, AddColumn col)
    {
        return new IOptionSetter[] { new GenIO(m, M.Forma.Csv(), M.Forma.Csv()).TrueOps("FirstRowIsHeader"), col };
    }

    /// <summary>Parses every input and runs the Ap's filters, as the Runs of I1, I3, I6 and I7 do.</summary>
    static Dset ParseAndFilter(BaseAp ap, Manager m, bool dry)
    {
        var data = new Dset();
        foreach (var f in m.InputItems)
        {
            data.Add(ap.pf.CreateParser(f).GetData(f));
        }
        foreach (var f in ap.Filters)
        {
            data = f.Process(data, dry);
        }
        return data;
    }

    [Fact]
    public void BinFilesShiftTheTaggedDatesThroughChangeTagInXmlOnlyForTheTrialQuarter()
    {
        var m = TestSetup.Init();
        var c = new ChangeTagInXml(m, "TIME");
        m = TestSetup.Init(new ApBinFiles(m, "Gpx time shift", "http://x.example/", new IOptionSetter[] { new GenIO(m, M.Forma.Gpx(), M.Forma.Gpx()) }, c));
        Assert.Equal(".gpx", m.O<string>("OutFileExt"));
        Assert.Equal("Step 1: Select input Gpx file:", m.SuperHash["PickFile"]);

        // Four points, so the trial quarter (count <= 4 * 0.25) covers only the first two.
        var times = new[] { "2021-02-22T04:00:00", "2021-02-22T05:30:00", "2021-02-22T06:00:00", "2021-02-22T07:00:00" };
        var f = TestSetup.File("track.gpx", "<gpx><trk><trkseg>" + string.Concat(times.Select(t => "<trkpt><time>" + t + "</time></trkpt>")) + "</trkseg></trk></gpx>");
        var outDir = TestSetup.Dir();

        // ApBinFiles.FileSelected hands the first input to the writer: the first date fills the box.
        c.SelectedFile(f);
        Assert.Equal(times[0], m.O<string>("SingleTextBoxOptionValue"));

        // A value that does not parse as a date is rejected with this message, before anything is
        // written.
        m.Opzz["SingleTextBoxOptionValue"] = "not a date";
        Assert.Equal("New date is not correct date time.", Assert.Throws<AssertionException>(() => c.ProcessFile(f, outDir)).Message);

        // ApBinFiles.Run hands every input and the chosen folder to the writer.
        m.Opzz["SingleTextBoxOptionValue"] = "2021-03-01 00:00";
        // The shift is the new date minus the first date. 2021-03-01 00:00 minus 2021-02-22 04:00
        // is 6 days 20 hours, so 05:30 on the 22nd becomes 01:30 on the 1st.
        c.ProcessFile(f, outDir);
        // The output name is the input name, "_", the writer's tag and the .gpx extension, inside
        // the chosen folder.
        var saved = Path.Combine(outDir, "track_" + c.g.tag + ".gpx");
        Assert.EndsWith("Saved " + saved, m.Result);
        // 4 elements: the trial changes counts 0 and 1 (count <= 4 * 0.25), the rest stay.
        Assert.Equal(new[] { "2021-03-01T00:00:00.0000000", "2021-03-01T01:30:00.0000000", times[2], times[3] },
            XElement.Load(saved).Descendants("time").Select(e => e.Value));

        // A second file brings its own first date.
        c.SelectedFile(TestSetup.File("next.gpx", "<gpx><trkpt><time>2022-05-05T10:00:00</time></trkpt></gpx>"));
        Assert.Equal("2022-05-05T10:00:00", m.O<string>("SingleTextBoxOptionValue"));
    }

    [Fact]
    public void Save25ParsesFiltersCapsTheTrialRecordsAndWritesOneFile()
    {
        var m = TestSetup.Init();
        var col = new AddColumn(m);
        var ap = new ApSave25(m, "Csv to Csv", "http://x.example/", CsvToCsv(m, col), new DelimitedBuilder(",", false));
        ap.WithFilter(col);
        m = TestSetup.Init(ap);
        Assert.Equal("Csv File (*.csv)|*.csv", m.O<string>("OutFile"));
        Assert.Equal("NewColumn", m.O<string>("Val4ColumnName"));
        Assert.Equal(1000, m.O<int>("MaxTrialRecordsCount"));

        m.Opzz["Val4ColumnValue"] = "x";
        // Ten rows under the header "n", holding 1 to 10. This is enough for the trial cap to drop
        // half of them.
        m.InputItems.Add(TestSetup.File("ten.csv", "n\r\n" + string.Join("\r\n", Enumerable.Range(1, 10))));
        var data = ParseAndFilter(ap, m, false);
        // The trial keeps 20-30 % of a table and at least 5 rows: 5 of 10 here.
        data.Pokocati(m.O<int>("MaxTrialRecordsCount"));
        // The same check that decides whether every table may be saved into one file.
        Assert.True((data.tables.Count == 1 || ap.writer.SupportManyTablesInOneFile) && ap.writer.OkToSaveAllInOneFile(data));
        var outFile = Path.Combine(TestSetup.Dir(), "out.csv");
        m.AppendResult(ap.writer.Save(data, new WriterOptions { AllAsOneFile = true, filename = outFile }));

        Assert.Contains("saved into " + outFile, m.Result);
        // Only rows 1 to 5 survive, each with the added column. The file ends with
        // Environment.NewLine after the last row's CRLF.
        Assert.Equal("n,NewColumn\r\n1,x\r\n2,x\r\n3,x\r\n4,x\r\n5,x\r\n" + System.Environment.NewLine, File.ReadAllText(outFile));
    }

    [Fact]
    public void UnlockToSaveFilterLogsOnlyOnPreviewAndShowsTheBuilderTextOnRun()
    {
        var m = TestSetup.Init();
        var col = new AddColumn(m);
        var ap = new ApUnlockToSaveFilter(m, "Add column", "http://x.example/", CsvToCsv(m, col), new DelimitedBuilder(",", false));
        ap.WithFilter(col);
        m = TestSetup.Init(ap);
        Assert.Equal("Analyze", m.SuperHash["Analyze"]);
        // With no inputs, Run fails on this check before parsing anything.
        Assert.Equal("Please select at least one input files.", Assert.Throws<AssertionException>(() => ap.Run(m, false)).Message);

        m.InputItems.Add(TestSetup.File("a.csv", Csv));
        // "old" marks the earlier result. The dry Run replaces it with just a line break, so the
        // preview writes none of the data.
        m.Result = "old";
        ap.Run(m, true);
        Assert.Equal("\r\n", m.Result);

        // "NoResultFile" shows the text instead of asking for an output file.
        m.Opzz["NoResultFile"] = true;
        ap.Run(m, false);
        Assert.Equal("name,qty,NewColumn\r\nann,1,New Value\r\nbob,2,New Value\r\n" + System.Environment.NewLine, m.Result);
    }

    [Fact]
    public void UnlockToSaveTextPreviewShowsTheBuilderTextOfTheFilteredData()
    {
        var m = TestSetup.Init();
        var col = new AddColumn(m);
        var ap = new ApUnlockToSaveText(m, "Csv to Sql", "http://x.example/", CsvToCsv(m, col), new SqlDsetBuilder(m));
        ap.WithFilter(col);
        m = TestSetup.Init(ap);
        m.InputItems.Add(TestSetup.File("a.csv", Csv));

        // Filters run with dry set to true, and the builder is asked for preview text.
        ap.RunDSetBuilderWithUnlockPromptOnSave(ap.dsetBuilder, ParseAndFilter(ap, m, true), true);
        Assert.Contains("NewColumn", m.Result);
        Assert.Contains("New Value", m.Result);
        Assert.Contains("bob", m.Result);
    }

    [Fact]
    public void CustomFileProcPreviewNamesEachResultAndReportsABadInput()
    {
        var m = TestSetup.Init();
        var ap = new ApCustomFileProc(m, "Format Json", "http://x.example/", new IOptionSetter[] { new GenIO(m, M.Forma.Json(), M.Forma.Json()) }, new FormatJson());
        m = TestSetup.Init(ap);
        var events = new List<string>();
        // Each message is recorded as "id:first argument". The handler is removed in finally, even
        // when an assertion inside fails.
        m.EventHandler = (id, msg) => { events.Add(id + ":" + msg[0]); return ""; };
        m.InputItems.Add(TestSetup.File("a.json", "{\"x\":1}"));
        try
        {
            ap.Run(m, true);
            Assert.Matches(@"^\r\n\{\s+""x"": 1\s+\}$", m.Result);

            // Several results are each named name_<tag><OutFileExt>; a failing input is reported and skipped.
            m.InputItems.Add(TestSetup.File("b.json", "[2]"));
            // This path is never written, so that input fails and is reported through the event
            // handler rather than stopping the Run.
            m.InputItems.Add(Path.Combine(TestSetup.Dir(), "c.json"));
            ap.Run(m, true);
        }
        finally
        {
            m.EventHandler = null;
        }
        // Each result is named with the input name, "_", eight digits, a dash, six digits and the
        // .json extension, then its indented text. The missing c.json adds nothing.
        Assert.Matches(@"^\r\na_\d{8}-\d{6}\.json\r\n\{\s+""x"": 1\s+\}\r\nb_\d{8}-\d{6}\.json\r\n\[\s+2\s+\]$", m.Result);
        Assert.Equal(new[] { "msg:Cannot find incoming file.Please make sure incoming file exists." }, events);
    }

    /// <summary>
    /// Records every call as "dry filename". It returns the file's text in upper case under the
    /// file's base name, or "ALL" when no file is given.
    /// </summary>
    class Upper : IRunnable
    {
        public List<string> calls = new List<string>();
        public FileSet Run(bool dry, string file)
        {
            calls.Add(dry + " " + Path.GetFileName(file));
            return file == null ? new FileSet("ALL", "all") : new FileSet(File.ReadAllText(file).ToUpper(), Path.GetFileNameWithoutExtension(file));
        }
    }

    [Fact]
    public void MakeFilesAndMakeDemoPreviewWhatTheirRunnableMakes()
    {
        var m = TestSetup.Init();
        var r = new Upper();
        var ap = new ApMakeFiles(m, "Make", "http://x.example/", new IOptionSetter[] { new GenIO(m, M.Forma.Xml(), M.Forma.Html()) }, r);
        m = TestSetup.Init(ap);
        Assert.Equal(".html", m.O<string>("OutFileExt"));
        m.InputItems.Add(TestSetup.File("a.xml", "a"));
        m.InputItems.Add(TestSetup.File("b.xml", "b"));
        ap.Run(m, true);
        Assert.Equal(new[] { "True a.xml", "True b.xml" }, r.calls);
        Assert.Matches(@"^\r\na_\d{8}-\d{6}\.html\r\nA\r\nb_\d{8}-\d{6}\.html\r\nB$", m.Result);

        // All inputs at once: the runnable gets null, and one result is shown without a name.
        m.Opzz["AllFilesInOneShot"] = true;
        r.calls.Clear();
        ap.Run(m, true);
        // Path.GetFileName(null) returns null, which the concatenation turns into an empty string,
        // hence "True ".
        Assert.Equal(new[] { "True " }, r.calls);
        Assert.Equal("\r\nALL", m.Result);

        // The demo app puts the trial notice first.
        var demo = new ApMakeDemo(m, "Demo", "http://x.example/", new IOptionSetter[0], r);
        m = TestSetup.Init(demo);
        m.InputItems.Add(TestSetup.File("c.xml", "c"));
        demo.Run(m, true);
        // Tiko25app comes on its own line, before the content the runnable made from c.xml.
        Assert.Equal("\r\n" + Manager.Tiko25app + "\r\nC", m.Result);
    }

    [Fact]
    public void WaterMarkOverwritesItsFieldInEveryRowBeforeWriting()
    {
        var m = TestSetup.Init();
        var col = new AddColumn(m);
        // Sets the "name" field of every row to "Demo". Its Pokocati returns the message that is
        // appended to the result.
        var koz = new UpdateField("name", "Demo");
        var ap = new ApWaterMark(m, "Csv watermark", "http://x.example/", CsvToCsv(m, col), new DelimitedBuilder(",", false), koz);
        ap.WithFilter(col);
        m = TestSetup.Init(ap);
        m.InputItems.Add(TestSetup.File("a.csv", Csv));

        var data = ParseAndFilter(ap, m, false);
        m.AppendResult(koz.Pokocati(data));
        var outFile = Path.Combine(TestSetup.Dir(), "out.csv");
        m.AppendResult(ap.writer.Save(data, new WriterOptions { AllAsOneFile = true, filename = outFile }));

        Assert.Contains(string.Format(UpdateField.msg, "name", "Demo"), m.Result);
        Assert.Equal("name,qty,NewColumn\r\nDemo,1,New Value\r\nDemo,2,New Value\r\n" + System.Environment.NewLine, File.ReadAllText(outFile));
    }

    [Fact]
    public void WebViewOffersTheExportsAndShowsTheFirstTable()
    {
        var m = TestSetup.Init();
        var ap = new WebViewAp(m, "Csv viewer", "http://x.example/", new IOptionSetter[] { new GenIO(m, M.Forma.Csv()) });
        m = TestSetup.Init(ap);
        // Assert.Same checks that the option holds the very list C.ExportsList, not a copy.
        Assert.Same(C.ExportsList, m.Opzz["Exports"]);
        Assert.False(m.O<bool>("MultipleInputSelect"));
        Assert.True(m.O<bool>("FirstRowIsHeader"));
        Assert.Equal("Select input file", m.SuperHash["PickFileButton"]);

        m.InputItems.Add(TestSetup.File("a.csv", Csv));
        var data = ParseAndFilter(ap, m, true);
        // Loads the first table into the grid and current-table slots.
        m.GridResult = data.tables[0].data;
        m.CurrentTable = data.tables[0];
        Assert.Equal("bob", m.CurrentTable.data[1]["name"]);
    }

    [Fact]
    public void AccessAppsAskForFileAndTableBeforeOpeningTheDatabase()
    {
        var m = TestSetup.Init();
        // Both Access apps are checked for the same two preconditions in order. m is rebound on
        // each pass, so after the loop it belongs to AccessToJson.
        foreach (var ap in new BaseAp[] { new AccessToWeb(m), new AccessToJson(m) })
        {
            m = TestSetup.Init(ap);
            Assert.Equal("Ms Access database (*.mdb)|*.mdb", m.O<string>("FileType"));
            Assert.Equal("Please select Access file first", Assert.Throws<AssertionException>(() => ap.Run(m, false)).Message);
            // The path need not exist. The missing table is reported before any database is
            // opened.
            m.InputItems.Add("c:\\db\\shop.mdb");
            Assert.Equal("Please select table on 'Options' step 2", Assert.Throws<AssertionException>(() => ap.Run(m, false)).Message);
        }
        Assert.Equal("Json file (*.json)|*.json", m.O<string>("OutFile"));
        Assert.Equal("Select input Access file:", m.SuperHash["PickFile"]);

        // The provider follows the extension in any case; a password is appended.
        var mdb = new AccessMdb(m);
        // An .mdb path selects the Jet 4.0 provider.
        Assert.StartsWith("Provider=Microsoft.Jet.OLEDB.4.0;", mdb.ConnectionString("c:\\db\\shop.mdb"));
        m.Opzz["FilePassword"] = "pw";
        // The uppercase .ACCDB still selects ACE 12.0, so the extension test ignores case. The
        // path is kept as given, and the password is appended last.
        Assert.Equal("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=c:\\db\\Shop.ACCDB;Jet OLEDB:Database Password=pw;", mdb.ConnectionString("c:\\db\\Shop.ACCDB"));

        // After GetTable, AccessToJson wraps the rows in a one-table Dset for JsonBuilder.
        var rows = new List<Dictionary<string, string>> { new Dictionary<string, string> { ["id"] = "1", ["item"] = "tea" } };
        var dset = new Dset("Orders");
        dset.Add(new Tbl("Orders", rows, true));
        // JObject.Parse only succeeds if the builder output is a JSON object. The row value must
        // then appear in it.
        Assert.Contains("tea", JObject.Parse(new JsonBuilder(m, false).Transform(dset, false)).ToString());
    }
}
