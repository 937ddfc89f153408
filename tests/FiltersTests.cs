/*
 * Runs the row filters and the streaming writers over small in-memory or on-disk data and checks
 * the exact rows, files and reports they produce. The R, D and T helpers build a Dset of named
 * tables whose rows are string dictionaries. Row and Rows flatten a table into one string, so each
 * assertion pins both the values and the key order. The filters and writers read their settings
 * from the shared Manager's Opzz, so each test writes those options before it builds or runs the
 * filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NPOI.HSSF.UserModel;
using Xunit;

public class FiltersTests
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so this initializer runs once per
    /// test and every test starts from what TestSetup.Init returns.
    /// </summary>
    Manager m = TestSetup.Init();

    /// <summary>
    /// Takes the arguments as key, value, key, value. A repeated key keeps its last value, and an
    /// odd count throws on kv[i + 1]. For example, R("x", "2", "c", "old") gives {x=2, c=old}.
    /// </summary>
    static Dictionary<string, string> R(params string[] kv)
    {
        var r = new Dictionary<string, string>();
        for (int i = 0; i < kv.Length; i += 2) r[kv[i]] = kv[i + 1];
        return r;
    }

    static Dset D(params Tbl[] tables)
    {
        var d = new Dset("d");
        foreach (var t in tables) d.Add(t);
        return d;
    }

    static Tbl T(string name, params Dictionary<string, string>[] rows)
    {
        return new Tbl(name) { data = rows.ToList() };
    }

    /// <summary>
    /// Writes the keys in the dictionary's enumeration order, so "x=1;c=New Value" also asserts
    /// that c comes after x.
    /// </summary>
    static string Row(Dictionary<string, string> r)
    {
        return string.Join(";", r.Select(kv => kv.Key + "=" + kv.Value));
    }

    static string Rows(Tbl t)
    {
        return string.Join("|", t.data.Select(Row));
    }

    [Fact]
    public void AddColumnSetsItsDefaultsAndFillsEveryTable()
    {
        var ac = new AddColumn(m);
        // AddColumn is passed to the app as an option setter, and this Init is what puts its two
        // defaults into the options checked below.
        TestSetup.Init(new UniAp(m, "App", "url", new IOptionSetter[] { ac }));
        Assert.Equal("NewColumn", m.O<string>("Val4ColumnName"));
        Assert.Equal("New Value", m.O<string>("Val4ColumnValue"));
        // With the column name set to "c", the existing "old" value in the second row is
        // overwritten. Table b has no rows, yet it comes back as one row with an empty x and the
        // new c, as the last assertion shows.
        m.Opzz["Val4ColumnName"] = "c";
        var d = ac.Process(D(T("a", R("x", "1"), R("x", "2", "c", "old")), T("b")), false);
        Assert.Equal("x=1;c=New Value|x=2;c=New Value", Rows(d.tables[0]));
        Assert.Equal("x=;c=New Value", Rows(d.tables[1]));
    }

    [Fact]
    public void ValueFiltersRewriteEveryCell()
    {
        var d = D(T("a", R("\"n\"", "\"<b>x</b>\"", "k", "\"")));
        // The row the lambda returns replaces the original row, so its key order (k, then n) and
        // its unquoted n key are what the output shows.
        new ChangeFilter(r => R("k", r["k"] + "!", "n", r["\"n\""])).Process(d, false);
        Assert.Equal("k=\"!;n=\"<b>x</b>\"", Rows(d.tables[0]));
        d = D(T("a", R("\"n\"", "\"<b>x</b>\"", "k", "\"")));
        // After both filters the tags are gone and a layer of quotes is removed from both keys and
        // values: "\"<b>x</b>\"" becomes x, and the lone quote in k becomes empty.
        new DeTagFilter().Process(d, false);
        new UnwrapQuotes().Process(d, false);
        Assert.Equal("n=x;k=", Rows(d.tables[0]));
        d = D(T("a", R("\"n\"", "\"\"v\"\"")));
        // With false, the key keeps its quotes and the value "\"\"v\"\"" comes back as "\"v\"".
        new UnwrapQuotes(false).Process(d, false);
        Assert.Equal("\"n\"=\"v\"", Rows(d.tables[0]));
    }

    [Fact]
    public void RowAndColumnCleanersDropBlanks()
    {
        // Column a is marked true and b false. The second row is dropped because its a is only a
        // space, and column b is removed from the row that stays.
        m.Opzz["CheckCols"] = new ObservableCollectionEx<CheckCols> { new CheckCols("a", true), new CheckCols("b", false) };
        var d = new CheckColsFilter(m).Process(D(T("t", R("a", "1", "b", "2"), R("a", " ", "b", "3"))), false);
        Assert.Equal("a=1", Rows(d.tables[0]));
        // Column b is dropped because every value in it is empty or whitespace. Column a stays
        // because one row has a value, and its empty cell in the second row is kept.
        d = new CleanEmptyCols().Process(D(T("t", R("a", "1", "b", ""), R("a", "", "b", " "))), false);
        Assert.Equal("a=1|a=", Rows(d.tables[0]));
        // Only the first row is dropped, since all its values are empty or whitespace. This
        // overload takes a single argument.
        d = new RemoveEmptyRows().Process(D(T("t", R("a", "", "b", " "), R("a", "", "b", "2"))));
        Assert.Equal("a=;b=2", Rows(d.tables[0]));
    }

    [Fact]
    public void DocumentorDescribesColumnsFromSchemaOrFirstRow()
    {
        var withSchema = T("s", R("OrderDate", "2024-01-02"));
        withSchema.Schema["OrderDate"] = new ColumnSchema("OrderDate", typeof(DateTime));
        // When a schema entry exists, FieldType is that entry's type name and no Example column is
        // written.
        var d = new DsetDocumentor().Process(D(withSchema), false);
        Assert.Equal("FieldName=OrderDate;FieldType=System.DateTime;Description=Contains Order Date", Rows(d.tables[0]));
        // Without a schema, FieldType is empty and Example takes the value from the first row. In
        // both cases Description splits the camel-case name: UnitPrice becomes "Contains Unit
        // Price".
        d = new DsetDocumentor().Process(D(T("r", R("UnitPrice", "5"))), false);
        Assert.Equal("FieldName=UnitPrice;FieldType=;Description=Contains Unit Price;Example=5", Rows(d.tables[0]));
    }

    [Fact]
    public void DuplicatesAreRemovedOrUnited()
    {
        var rd = new RemoveDuplicates(m);
        var d = rd.Process(D(T("a", R("x", "1"), R("x", "1"), R("x", "2"))), false);
        Assert.Equal("x=1|x=2", Rows(d.tables[0]));
        Assert.Contains("removed duplicate line 2.", rd.Log());
        var two = D(T("a", R("x", "1"), R("x", "2")), T("b", R("x", "1"), R("x", "3")));
        // By default the union merges every table into one and drops the row x=1 that appears in
        // both tables. UnionFilter(false) keeps all four rows and names the merged table "Data".
        Assert.Equal("x=1|x=2|x=3", Rows(new UnionFilter().Process(two, false).tables.Single()));
        var all = new UnionFilter(false).Process(two, false).tables.Single();
        Assert.Equal("Data", all.name);
        Assert.Equal("x=1|x=2|x=1|x=3", Rows(all));
    }

    [Theory]
    [InlineData("Numeric", "Ascending", "9,10,100")]
    [InlineData("Numeric", "Descending", "100,10,9")]
    [InlineData("Date", "Ascending", "2023-12-31,2024-01-05,2024-02-01")]
    [InlineData("Date", "Descending", "2024-02-01,2024-01-05,2023-12-31")]
    [InlineData("Text", "Ascending", "b,c,d")]
    [InlineData("Text", "Descending", "d,c,b")]
    public void SortOrdersBySelectedColumn(string type, string dir, string expected)
    {
        m.Opzz["SelectedColumn"] = "v";
        m.Opzz["SortType"] = type;
        m.Opzz["SortDir"] = dir;
        // Builds an input that is neither sorted nor reversed: for "9,10,100" the reversed list
        // 100,10,9 is rotated to 10,9,100. The numeric cases then show that 9 sorts before 10,
        // which text order would not give.
        var rows = expected.Split(',').Reverse().Select(v => R("v", v)).ToArray();
        var d = new Sort(m).Process(D(T("a", rows.Skip(1).Concat(rows.Take(1)).ToArray())), false);
        Assert.Equal(expected, string.Join(",", d.tables[0].data.Select(r => r["v"])));
    }

    [Fact]
    public void TablesFilterKeepsNamedTablesAndUpdateFieldMarksRows()
    {
        // The table named B is dropped, so the name match is case-sensitive and only b survives.
        var d = new TablesFilter(m, "b").Process(D(T("a", R("x", "1")), T("b", R("x", "2")), T("B")), false);
        Assert.Equal("b", d.tables.Single().name);
        // Pokocati sets x to DEMO in every row of the remaining table and returns UpdateField.msg
        // filled in with the field name and the value.
        var notice = new UpdateField("x", "DEMO").Pokocati(d);
        Assert.Equal("x=DEMO", Rows(d.tables[0]));
        Assert.Equal(string.Format(UpdateField.msg, "x", "DEMO"), notice);
    }

    // ---- streaming: StrimFactory -> reader -> (TablesFilter) -> IStrimWriter ----

    string Sqlite()
    {
        // Creates three tables: a with one row, b with four, and "c d", whose name holds a space
        // and which has no rows.
        var f = Path.Combine(TestSetup.Dir(), "d.sqlite");
        using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + f))
        {
            c.Open();
            new System.Data.SQLite.SQLiteCommand("CREATE TABLE a (x TEXT); INSERT INTO a VALUES ('1');"
                + "CREATE TABLE b (x TEXT, y TEXT); INSERT INTO b VALUES ('1','p'),('2','q'),('3','r'),('4','s');"
                + "CREATE TABLE [c d] (z TEXT);", c).ExecuteNonQuery();
        }
        return f;
    }

    DStrim Read(string f)
    {
        return new StrimFactory(m).CreateReader(f).GetData(f);
    }

    static string[] Created(string report)
    {
        // Keeps the report lines that end in two spaces and "created.", trims any trailing \r, and
        // returns the paths in report order.
        return report.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.EndsWith("  created.")).Select(l => l.Replace("  created.", "")).ToArray();
    }

    [Fact]
    public void SqliteStreamsIntoOneCsvPerTableWithTrialCap()
    {
        var ap = new ApStrim25(m, "App", "url", new IOptionSetter[0], new DelimitedBuilder());
        TestSetup.Init(ap);
        var dir = TestSetup.Dir();
        var wo = new WriterOptions { foldername = dir, extenstion = ".csv" };
        // With foldername set, the delimited writer writes one file per table, in table order a,
        // b, "c d", and applies the app's StrimFilters while writing.
        var files = Created(ap.writer.Save(Read(Sqlite()), ap.StrimFilters, wo));
        Assert.Equal(3, files.Length);
        // Headers and values are quoted and each line ends with CRLF.
        Assert.Equal("\"x\"\r\n\"1\"\r\n", File.ReadAllText(files[0]));
        Assert.Equal("", File.ReadAllText(files[2])); // c d: no rows
        // trial: floor(25% of 4) + 1 = 2 rows of b, from its first row
        Assert.Equal("\"x\",\"y\"\r\n\"1\",\"p\"\r\n\"2\",\"q\"\r\n", File.ReadAllText(files[1]));
        Assert.StartsWith(dir + "\\b-", files[1]);

        // WithStrimFilter returns the same app object, and the filter it adds takes part in the
        // next Save, so only b is written.
        Assert.Same(ap, ap.WithStrimFilter(new TablesFilter(m, "b")));
        // With the header switched off, the output holds only the same two trial rows.
        m.Opzz["DoNotWriteHeader"] = true;
        var data = Read(Sqlite());
        Assert.Equal(1, new DStrim(m, data.GetTable("b")).tablesCount);
        files = Created(ap.writer.Save(data, ap.StrimFilters, wo));
        Assert.Equal("\"1\",\"p\"\r\n\"2\",\"q\"\r\n", File.ReadAllText(files.Single()));
    }

    [Fact]
    public void XmlStreamsEveryChildOfTheRoot()
    {
        // The table is named after the file without its extension, and each child element of the
        // root becomes a record carrying its XElement. Records without an element are filtered
        // out.
        var f = TestSetup.File("list.xml", "<r><i n=\"1\"><a>x</a></i><i n=\"2\"><a>y</a></i><i n=\"3\"/></r>");
        var data = Read(f);
        var table = data.files[0].tables[0];
        Assert.Equal("list", table.name);
        var elements = table.Cast<StrimRecord>().Where(r => r.xelem != null).Select(r => r.xelem.Name + (string)r.xelem.Attribute("n"));
        Assert.Equal("i1,i2,i3", string.Join(",", elements));
        // Enumerating the table a second time yields the same three elements.
        Assert.Equal("i1,i2,i3", string.Join(",", elements)); // a second pass reads them again

        table.Reset();
        var report = new DelimitedBuilder().Save(data, new List<IStrimFilter> { new TablesFilter(m, "list") },
            new WriterOptions { foldername = TestSetup.Dir(), extenstion = ".csv" });
        Assert.True(File.Exists(Created(report).Single()));
    }

    [Fact]
    public void WholeFilesAndSqliteRowsBecomeRssItems()
    {
        // The wholefile parser turns the text file into a single record. SelectedColumn names the
        // value that becomes the item description.
        m.Opzz["OverrideParser"] = "wholefile";
        m.Opzz["SelectedColumn"] = "body";
        var f = TestSetup.File("note.txt", "a & <b>");
        var rss = Path.Combine(TestSetup.Dir(), "feed");
        // The writer appends ".rss" to the given filename and reports the path after "Saved into
        // :".
        Assert.Equal("Saved into :" + rss + ".rss", new RssWriter(m).Save(Read(f), new List<IStrimFilter>(), new WriterOptions { filename = rss }));
        var item = XDocument.Load(rss + ".rss").Descendants("item").First();
        // The item title is the file name without its extension, and pubDate is the file's last
        // write time in RssWriter.rssDateFormat.
        Assert.Equal("note", item.Element("title").Value);
        Assert.Equal("a & <b>", item.Element("description").Value);
        Assert.Equal(File.GetLastWriteTime(f).ToString(RssWriter.rssDateFormat), item.Element("pubDate").Value);
        var csv = new DelimitedBuilder().Save(Read(f), new List<IStrimFilter>(), new WriterOptions { foldername = TestSetup.Dir(), extenstion = ".csv" });
        Assert.Contains("note-", Created(csv).Single());

        m.Opzz["OverrideParser"] = "";
        // Only table b has a y column. Its trial-capped rows p and q become items, followed by one
        // item for the trial notice, which makes three.
        m.Opzz["SelectedColumn"] = "y";
        new RssWriter(m).Save(Read(Sqlite()), new List<IStrimFilter>(), new WriterOptions { filename = rss + "2.rss" });
        var items = XDocument.Load(rss + "2.rss").Descendants("item").Select(i => i.Element("description").Value).ToList();
        Assert.Equal("p,q", string.Join(",", items.Take(2)));
        Assert.Equal(3, items.Count); // and the trial notice
        new RssWriter(m).Save(Read(Sqlite()), new List<IStrimFilter> { new TablesFilter(m, "a") }, new WriterOptions { filename = rss + "3.rss" });
        Assert.Single(XDocument.Load(rss + "3.rss").Descendants("item")); // a has no y: the notice alone
        var dated = Path.Combine(TestSetup.Dir(), "e.sqlite");
        using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + dated))
        {
            c.Open();
            // A column named created supplies pubDate exactly as stored. Its markup characters
            // come back intact once XDocument decodes them.
            new System.Data.SQLite.SQLiteCommand("CREATE TABLE t (y TEXT, created TEXT); INSERT INTO t VALUES ('v', '1 < 2 & 3');", c).ExecuteNonQuery();
        }
        new RssWriter(m).Save(Read(dated), new List<IStrimFilter>(), new WriterOptions { filename = rss + "4.rss" });
        Assert.Equal("1 < 2 & 3", XDocument.Load(rss + "4.rss").Descendants("pubDate").First().Value);
    }

    // MergeXls runs until the output dialog (WPF), which cannot load here.
    class Caught : SynchronizationContext
    {
        public Exception e;
        public override void Post(SendOrPostCallback d, object state)
        {
            try { d(state); } catch (Exception x) { e = x; }
        }
    }

    [Fact]
    public void MergeXlsTakesSameNamedSheetsAndStopsAtTheOutputDialog()
    {
        foreach (var n in new[] { "1", "2" })
        {
            var wb = new HSSFWorkbook();
            var sh = wb.CreateSheet("Sheet1");
            // Each workbook gets Sheet1 with four cells in column A: "10" to "13" in 1.xls and
            // "20" to "23" in 2.xls.
            for (int i = 0; i < 4; i++) sh.CreateRow(i).CreateCell(0).SetCellValue(n + i);
            var f = Path.Combine(TestSetup.Dir(), n + ".xls");
            using (var s = File.Create(f)) wb.Write(s);
            m.InputItems.Add(f);
        }
        // The previous context is restored in finally, so the thread's later work is not posted
        // through Caught even when Run throws.
        var old = SynchronizationContext.Current;
        var ctx = new Caught();
        SynchronizationContext.SetSynchronizationContext(ctx);
        try { new MergeXls(m).Run(new ApStrim25(m, "App", "url", new IOptionSetter[0], new DelimitedBuilder())); }
        finally { SynchronizationContext.SetSynchronizationContext(old); }
        // The captured failure is the PresentationFramework assembly not loading. By then m.Result
        // already holds the trial notice.
        Assert.IsType<FileNotFoundException>(ctx.e);
        Assert.Contains("PresentationFramework", ctx.e.Message);
        Assert.Contains(Manager.Tiko25app, m.Result);
    }
}
