/*
 * Builds small datasets in memory, runs each builder's Transform to get preview text or Save to
 * write files, and usually reads the output back through ParserFactory to check the round trip.
 * All tests share the single Manager from TestSetup.Init and steer builders and parsers through
 * m.Opzz, so options that would change later reads (OverrideParser, IniParserV2, sqlite) are set
 * back right after use. Anything written to disk goes into a fresh temporary folder, and one
 * SQLite check uses an in-memory database.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class TextTests
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so Init runs again before each one and
    /// reassigns Opzz from the Ap's GetOps.
    /// </summary>
    Manager m = TestSetup.Init();

    /// <summary>
    /// The first row is the comma-separated header, and every later row is zipped against it.
    /// "Name,Age" over "Ann,31" gives {Name: Ann, Age: 31}. Zip stops at the shorter side, so extra
    /// values are dropped, and a repeated header name makes ToDictionary throw.
    /// </summary>
    static Tbl Table(string name, params string[] rows)
    {
        var head = rows[0].Split(',');
        var data = rows.Skip(1).Select(r => head.Zip(r.Split(','), (k, v) => new { k, v }).ToDictionary(x => x.k, x => x.v)).ToList();
        return new Tbl(name, data, true);
    }

    /// <summary>
    /// Two tables: People with two rows (Ann, Bob) and Pets with one (Rex).
    /// </summary>
    static Dset Two()
    {
        var ds = new Dset(Table("People", "Name,Age", "Ann,31", "Bob,42"));
        ds.Add(Table("Pets", "Name,Kind", "Rex,dog"));
        ds.sourceName = "src";
        return ds;
    }

    /// <summary>
    /// The parser is chosen from the path, and some tests set OverrideParser just before calling
    /// this.
    /// </summary>
    Dset Read(string f)
    {
        return new ParserFactory(m).CreateParser(f).GetData(f);
    }

    [Fact]
    public void DelimitedBuilderWritesTextAndOneFilePerTable()
    {
        // Transform of bare rows quotes every field and ends lines with CRLF.
        Assert.StartsWith("\"Name\",\"Age\"\r\n\"Ann\",\"31\"", new DelimitedBuilder().Transform(Two().tables[0].data));
        var dir = TestSetup.Dir();
        m.Opzz["FirstRowIsHeader"] = true;
        var ds = Two();
        // An empty table placed first checks that Save copes with a table that has no rows.
        ds.tables.Insert(0, new Tbl("Empty"));
        new DelimitedBuilder().Save(ds, new WriterOptions { foldername = dir, extenstion = ".csv" });
        // Save writes one file per table, named with the table name and a dash. Single proves
        // exactly one Pets file, and the pattern joins with a backslash, so Windows paths are
        // assumed.
        var pets = Directory.GetFiles(Path.GetDirectoryName(dir), Path.GetFileName(dir) + "\\Pets-*").Single();
        Assert.Equal("Rex", Read(pets).tables[0].data.Single()["Name"]);
        var one = Path.Combine(dir, "all.csv");
        // With AllAsOneFile, every table goes into the one given filename.
        new DelimitedBuilder().Save(ds, new WriterOptions { filename = one, AllAsOneFile = true });
        Assert.Contains("Rex", File.ReadAllText(one));
    }

    [Fact]
    public void FindDifferencesReportsEachPairOnce()
    {
        // The tables share only "2". One "Differences between" heading shows the pair A, B is
        // reported once, not again as B, A.
        var ds = new Dset(Table("A", "k", "1", "2"));
        ds.Add(Table("B", "k", "2", "3"));
        var stat = new FindDifferences(m, new DelimitedBuilder()).Transform(ds, false);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(stat, "Differences between"));
        var dir = TestSetup.Dir();
        new FindDifferences(m, new DelimitedBuilder()).Save(ds, new WriterOptions { foldername = dir, extenstion = ".csv" });
        Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(dir), Path.GetFileName(dir) + "\\*").Length);
    }

    [Fact]
    public void FolderCreatorPreviewsThenCreates()
    {
        var dir = TestSetup.Dir();
        var t = Table("t", "Folder", "alpha", "beta");
        t.Path = dir;
        m.Opzz["SelectedColumn"] = "Folder";
        // With preview true, only text comes back and no folder is made. False creates one folder
        // per value of the SelectedColumn column under t.Path.
        var preview = new FolderCreator(m).Transform(new Dset(t), true);
        Assert.Contains("beta", preview);
        Assert.Empty(Directory.GetDirectories(dir));
        new FolderCreator(m).Transform(new Dset(t), false);
        Assert.True(Directory.Exists(Path.Combine(dir, "beta")));
    }

    [Fact]
    public void FolderFromFilesMovesFilesIntoFoldersOnlyOnARealRun()
    {
        var dir = TestSetup.Dir();
        File.WriteAllText(Path.Combine(dir, "a.txt"), "x");
        // With "folders", Read lists the folder's files as rows.
        m.Opzz["OverrideParser"] = "folders";
        var ds = Read(dir);
        m.Opzz["OverrideParser"] = "";
        Assert.Contains("a.txt into a folder", new FolderFromFilesBuilder(m).Transform(ds, true));
        Assert.True(File.Exists(Path.Combine(dir, "a.txt")));
        new FolderFromFilesBuilder(m).Transform(ds, false);
        // A real run moves a.txt into a folder named after the file without its extension.
        Assert.True(File.Exists(Path.Combine(dir, "a", "a.txt")));
    }

    [Fact]
    public void IniBuildersWriteIniThatReadsBack()
    {
        // Valdafen.Ini output is read back with the first ini parser, and Pets comes back as the
        // second table.
        var f = TestSetup.File("back.ini", new Valdafen.Ini(m).Transform(Two(), false));
        m.Opzz["IniParserV2"] = false;
        var ds = Read(f);
        Assert.Equal("Rex", ds.tables[1].data[0]["Name"]);

        m.Opzz["IniParserV2"] = true;
        // Section two appears in both files. The merged text must hold one [two] section, with b=2
        // followed by c=3.
        var flat = Read(TestSetup.File("s.ini", "[one]\r\na=1\r\n[two]\r\nb=2\r\n"));
        flat.Add(Read(TestSetup.File("t.ini", "[two]\r\nc=3\r\n")));
        // Each Ini2 role is mapped to the column of the same name.
        foreach (var c in new[] { Ini2.Section, Ini2.Name, Ini2.Value }) m.Opzz["SelectedColumn4" + c] = c;
        var text = new Ini2(m).Transform(flat, false);
        m.Opzz["IniParserV2"] = false;
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, @"\[two\]"));
        Assert.Contains("b=2\r\nc=3", text);
    }

    [Fact]
    public void JsonBuilderWritesValidJson()
    {
        var ds = Two();
        ds.tables.Insert(0, new Tbl("Empty"));
        // Quotes and backslashes check that the JSON is escaped. After the insert, tables[1] is
        // People, so this edits Ann.
        ds.tables[1].data[0]["Name"] = "A \"q\" C:\\temp";
        var json = JToken.Parse(new JsonBuilder(m).Transform(ds, false));
        Assert.Equal("A \"q\" C:\\temp", (string)json.SelectTokens("$..Name").First());
        Assert.Equal("Rex", (string)json.SelectTokens("$..Name").Last());
        var f = Path.Combine(TestSetup.Dir(), "o.json");
        new JsonBuilder(m).Save(Two(), new WriterOptions { filename = f });
        Assert.Contains(Read(f).tables.SelectMany(t => t.data).SelectMany(r => r.Values), v => v == "Rex");
    }

    [Fact]
    public void Ps1QuotesKeysAndValues()
    {
        var ds = new Dset(Table("t", "First Name", "O'Neil"));
        var ps = new Ps1Jalvoro(m).Transform(ds, false);
        // PowerShell single-quoted strings escape a quote by doubling it, and a key with a space
        // is quoted too.
        Assert.Contains("'First Name' = 'O''Neil'", ps);
        // A typographic apostrophe (U+2019) is doubled the same way.
        Assert.Contains("= 'O\u2019\u2019Neil'", new Ps1Jalvoro(m).Transform(new Dset(Table("t", "a", "O\u2019Neil")), false));
    }

    [Fact]
    public void RenamerAppliesItsRulesOnlyOnARealRun()
    {
        var dir = TestSetup.Dir();
        File.WriteAllText(Path.Combine(dir, "xxOld Name!.txt"), "x");
        m.Opzz["OverrideParser"] = "folders";
        m.Opzz["IncludePath"] = true;
        var ds = Read(dir);
        m.Opzz["OverrideParser"] = "";
        m.Opzz["RemovePrefixBeforeCharacterChecked"] = true;
        m.Opzz["RemovePrefixBeforeCharacter"] = "2";
        m.Opzz["ReplaceWordWithChecked"] = true;
        m.Opzz["ReplaceWordWith"] = "Old";
        m.Opzz["ReplaceWordWithThisOne"] = "New";
        m.Opzz[C.UpperCase] = true;
        m.Opzz[C.RemoveSpecialCharacters] = true;
        var preview = new Renamer(m).Transform(ds, true);
        // The expected name matches dropping the two-character prefix "xx", replacing Old with
        // New, upper-casing, and removing the space and "!". The extension is kept as is.
        Assert.Contains("will be renamed to \"NEWNAME.txt\"", preview);
        Assert.True(File.Exists(Path.Combine(dir, "xxOld Name!.txt")));
        new Renamer(m).Transform(ds, false);
        // Built with a backslash, so a Windows path is assumed.
        Assert.True(File.Exists(dir + "\\NEWNAME.txt"));
    }

    [Fact]
    public void RenamerCutsByWordAndPosition()
    {
        var t = Table("t", "Path", "/x/keepCUTdropEND.TXT");
        m.Opzz["RemoveSuffixAfterWordChecked"] = true;
        m.Opzz["RemoveSuffixAfterWord"] = "END";
        m.Opzz["RemovePrefixBeforeWordChecked"] = true;
        m.Opzz["RemovePrefixBeforeWord"] = "CUT";
        m.Opzz["RemoveSuffixAfterCharacterChecked"] = true;
        m.Opzz["RemoveSuffixAfterCharacter"] = "5";
        m.Opzz[C.LowerCase] = true;
        // The expected name matches "keepCUTdropEND": cut before CUT gives "CUTdropEND", nothing
        // follows END, keeping five characters gives "CUTdr", and lower-casing gives "cutdr". The
        // matched words themselves are kept, and ".TXT" is left alone.
        Assert.Contains("will be renamed to \"cutdr.TXT\"", new Renamer(m).Transform(new Dset(t), true));
        m.Opzz["RemovePrefixBeforeWord"] = "none";
        // A word that isn't there produces a message in the preview instead of a new name.
        Assert.Contains("Word none hasn't been found", new Renamer(m).Transform(new Dset(t), true));
    }

    [Fact]
    public void SqlScriptsRunOnSqlite()
    {
        // Makes SqlDsetBuilder write SQLite syntax. The script then runs through Sqlite.Exec on a
        // file database.
        m.Opzz["sqlite"] = true;
        var sql = new SqlDsetBuilder(m).Transform(Two(), false);
        var db = Path.Combine(TestSetup.Dir(), "s.sqlite");
        using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + db))
        {
            c.Open();
            new Sqlite(m).Exec(sql, c);
        }
        m.Opzz["sqlite"] = false;
        // data[1] is the second inserted row.
        Assert.Equal("Bob", Read(db).GetTable("People").data[1]["Name"]);
    }

    [Fact]
    public void TsqlBatchesEvery999Rows()
    {
        m.Opzz["tsql"] = true;
        // 1000 rows with n from 0 to 999.
        var t = new Tbl("Big", Enumerable.Range(0, 1000).Select(i => new Dictionary<string, string> { ["n"] = i + "" }).ToList(), true);
        var sql = new SqlBuilder(m).Transform(t);
        // The test only checks that a GO separator appears and that the last value is present as a
        // Unicode literal N'999'.
        Assert.Contains("GO", sql);
        Assert.Contains("N'999'", sql);
    }

    [Fact]
    public void CreateTableAndInsertIntoRunOnSqlite()
    {
        var rows = Two().tables[0].data;
        // One script: the CREATE TABLE statement followed by the inserts.
        var sql = new CreateTable("sqlite", "P", m).Transform(rows) + new InsertInto("sqlite", "P", m).Transform(rows);
        var db = Path.Combine(TestSetup.Dir(), "c.sqlite");
        using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + db))
        {
            c.Open();
            new Sqlite(m).Exec(sql, c);
        }
        Assert.Equal("42", Read(db).GetTable("P").data[1]["Age"]);
        // A ] in a name is doubled, so the name stays inside its brackets.
        var odd = Table("x", "a]b,c", "1,2").data;
        // The table "Q]" becomes [Q]]] and its identity column [Q]]Id], so the added column is the
        // table name plus "Id".
        Assert.Contains("CREATE TABLE [Q]]] (\r\n  [Q]]Id] INT IDENTITY(1,1) PRIMARY KEY\r\n,[a]]b] ", new CreateTable("tsql", "Q]", m).Transform(odd));
        Assert.Contains("INSERT INTO [Q]]] ( [a]]b],[c]) VALUES", new InsertInto("tsql", "Q]", m).Transform(odd));
    }

    [Fact]
    public void XsdToSqlBuilderGivesColumnText()
    {
        var text = new Valdafen.XsdToSqlBuilder(m).Transform(Two().tables[0].data);
        Assert.Contains("[Name]", text);
        Assert.Contains("[Age]", text);
    }

    [Fact]
    public void XmlBuilderWritesXmlThatReadsBack()
    {
        // The last Name element in document order belongs to Pets.
        var x = XDocument.Parse(new Valdafen.XmlBuilder(m).Transform(Two(), false));
        Assert.Equal("Rex", x.Descendants("Name").Last().Value);
        var f = Path.Combine(TestSetup.Dir(), "o.xml");
        new Valdafen.XmlBuilder(m).Save(Two(), new WriterOptions { filename = f, AllAsOneFile = true });
        Assert.Contains(Read(f).tables.SelectMany(t => t.data).SelectMany(r => r.Values), v => v == "Rex");
        // The key "9a" starts with a digit, which an XML name can't, and the value carries an
        // apostrophe.
        var rows = new List<Dictionary<string, string>> { new Dictionary<string, string> { ["9a"] = "O'Neil" }, new Dictionary<string, string> { ["9a"] = "x" } };
        var list = XDocument.Parse(new Valdafen.XmlBuilder(m).Transform(rows));
        Assert.Equal("O'Neil", list.Root.Elements().First().Elements().First().Value);
        var d = XDocument.Parse(new Valdafen.XmlBuilder(m).Transform(new Dset(new Tbl("9", rows, true)), false));
        // Leaf elements from both rows share one element name, so the column is named the same way
        // in every row.
        Assert.Single(d.Root.Descendants().Where(e => !e.HasElements).Select(e => e.Name).Distinct());
        var named = Two();
        // &, quotes and angle brackets must come back unchanged from the root's and Data's name
        // attributes.
        named.sourceName = "Tom & \"Jerry\"";
        named.tables[0].name = "A<B>";
        var n = XDocument.Parse(new Valdafen.XmlBuilder(m).Transform(named, false)).Root;
        Assert.Equal(new[] { "Tom & \"Jerry\"", "A<B>" }, new[] { (string)n.Attribute("name"), (string)n.Element("Data").Attribute("name") });
    }

    [Fact]
    public void YamlBuilderWritesYaml()
    {
        var y = new Yaml(m).Transform(Two(), false);
        // The output has to parse as YAML, not merely contain the value.
        var doc = new YamlDotNet.Serialization.DeserializerBuilder().Build().Deserialize(new StringReader(y));
        Assert.NotNull(doc);
        Assert.Contains("Rex", y);
    }

    [Fact]
    public void SqliteSaveWritesTablesThatReadBack()
    {
        var f = Path.Combine(TestSetup.Dir(), "o.sqlite");
        new Sqlite(m).Save(Two(), new WriterOptions { filename = f });
        var ds = Read(f);
        // Only requires the table name to contain "People".
        Assert.Equal("Bob", ds.tables.Single(t => t.name.Contains("People")).data[1]["Name"]);
    }

    [Fact]
    public void IntoSqlPreviewsTheScriptOfItsInputs()
    {
        var ap = new intoSQL(m);
        // Init puts this intoSQL in as the manager's Ap with its own options. m is reassigned, and
        // the preview text ends up in m.Result.
        m = TestSetup.Init(ap);
        m.InputItems.Add(TestSetup.File("in.csv", "Name,Age\r\nAnn,31\r\n"));
        ap.Run(m, true);
        Assert.Contains("CREATE TABLE", m.Result);
        Assert.Contains("N'Ann'", m.Result);
    }

    // An .xlsx with a sheet per name, each a "Name" column over the given values.
    static string Xlsx(Dictionary<string, string[]> sheets)
    {
        // NPOI workbook. Row 0 holds the header, and data starts at row 1.
        var wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
        foreach (var s in sheets)
        {
            var sh = wb.CreateSheet(s.Key);
            sh.CreateRow(0).CreateCell(0).SetCellValue("Name");
            for (int i = 0; i < s.Value.Length; i++) sh.CreateRow(i + 1).CreateCell(0).SetCellValue(s.Value[i]);
        }
        var f = Path.Combine(TestSetup.Dir(), "e.xlsx");
        // The using closes the stream before the path is returned, so the workbook is fully
        // written.
        using (var fs = File.Create(f)) wb.Write(fs);
        return f;
    }

    [Fact]
    public void ExcelIntoSqlKeepsTheFirstDataRowAndEscapesMySqlBackslashes()
    {
        m.Opzz["FirstRowIsHeader"] = true;
        m.Opzz["mysql"] = true;
        var f = Xlsx(new Dictionary<string, string[]> { ["S"] = new[] { "Ann", "C:\\new" } });
        var sql = new ExcelIntoSql(new ObservableCollectionEx<string> { f }).ConvertFile(true, true);
        // MySQL output quotes names in backticks, and sheet S becomes the table `eS`.
        Assert.Contains("`eS`", sql);
        // Ann is the first data row, so even with FirstRowIsHeader it must appear as a value.
        Assert.Contains("('Ann')", sql);
        // MySQL treats a backslash in a string literal as an escape, so C:\new must be written
        // with the backslash doubled.
        Assert.Contains("('C:\\\\new')", sql);
    }

    [Fact]
    public void ExcelIntoSqlSheetsRunOneAfterAnother()
    {
        m.Opzz["FirstRowIsHeader"] = true;
        m.Opzz["sqlite"] = true;
        var f = Xlsx(new Dictionary<string, string[]> { ["S"] = new[] { "Ann", "Bob" }, ["T"] = new[] { "Cy" } });
        var sql = new ExcelIntoSql(new ObservableCollectionEx<string> { f }).ConvertFile(true, true);
        using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=:memory:"))
        {
            c.Open();
            // The whole script runs as a single command, so each sheet's statements must come
            // after the last one's.
            new System.Data.SQLite.SQLiteCommand(sql, c).ExecuteNonQuery();
            // Sheets S and T add 2 + 1 = 3 rows. COUNT comes back as a 64-bit integer, hence 3L.
            Assert.Equal(3L, new System.Data.SQLite.SQLiteCommand("SELECT (SELECT COUNT(*) FROM [eS]) + (SELECT COUNT(*) FROM [eT])", c).ExecuteScalar());
        }
    }
}
