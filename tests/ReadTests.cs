/*
 * Checks that reading a file through ParserFactory turns each supported format into a Dset of
 * named tables whose rows are string-keyed dictionaries. Each test writes a small input with
 * TestSetup, or builds one with NPOI, ZipFile or SQLite, then reads it and compares rows that Row
 * flattens into text. The tests share the Manager field, and several set m.Opzz options such as
 * FirstRowIsHeader, OverrideParser or IniParserV2. An option must be set before the Read call that
 * should see it.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

public class ReadTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for every test, so this initializer runs once per
    /// test and option changes stay inside that test.
    /// </summary>
    Manager m = TestSetup.Init();

    /// <summary>
    /// CreateParser picks the parser from the path, and the same path is then read.
    /// </summary>
    Dset Read(string f)
    {
        return new ParserFactory(m).CreateParser(f).GetData(f);
    }

    /// <summary>
    /// Pairs come out in the dictionary's enumeration order, so the expected strings also check
    /// column order, e.g. {Name:Ann, Note:"x; y"} gives "Name=Ann;Note=x; y".
    /// </summary>
    static string Row(Dictionary<string, string> r)
    {
        return string.Join(";", r.Select(kv => kv.Key + "=" + kv.Value));
    }

    [Fact]
    public void CsvTakesHeaderOrNamesColumns()
    {
        var f = TestSetup.File("a.txt", "Name;Note\r\nAnn;\"x; y\"\r\n");
        // With the header off, the header line is read as a data row, so there are two rows and
        // Ann is the first value of the second row.
        m.Opzz["FirstRowIsHeader"] = false;
        var rows = Read(f).tables[0].data;
        Assert.Equal(2, rows.Count);
        Assert.Equal("Ann", rows[1].Values.First());
        m.Opzz["FirstRowIsHeader"] = true;
        // The quoted "x; y" keeps its inner semicolon, although semicolon is the separator found
        // for this file.
        Assert.Equal("Name=Ann;Note=x; y", Row(Read(f).tables.Single().data.Single()));
    }

    [Fact]
    public void CsvSeparatorIsNotTakenFromNumbers()
    {
        m.Opzz["FirstRowIsHeader"] = true;
        // Every number holds a dot and rows are split by commas; the expected third row shows the
        // comma was chosen as separator, not the dot.
        var f = TestSetup.File("n.csv", "a,b,c\r\n1.5,2.5,3.5\r\n4.5,5.5,6.5\r\n7.5,8.5,9.5\r\n");
        Assert.Equal("a=7.5;b=8.5;c=9.5", Row(Read(f).tables[0].data[2]));
    }

    [Fact]
    public void CsvUnwrapsDoubledQuotes()
    {
        m.Opzz["FirstRowIsHeader"] = true;
        // Inside a quoted field, each doubled quote must come out as a single quote.
        var f = TestSetup.File("q.csv", "a,b\r\n\"say \"\"hi\"\"\",2\r\n");
        Assert.Equal("say \"hi\"", Read(f).tables[0].data[0]["a"]);
    }

    [Fact]
    public void PipeTsvAndLvmReadTheirSeparators()
    {
        m.Opzz["FirstRowIsHeader"] = true;
        Assert.Equal("a=1;b=2", Row(Read(TestSetup.File("p.pipe", "a|b\r\n1|2\r\n")).tables[0].data[0]));
        // The second TSV row has only one value, so the missing column b is expected as "".
        var tsv = Read(TestSetup.File("t.tsv", "a\tb\r\n1\t2\r\n3\r\n")).tables[0].data;
        Assert.Equal("a=3;b=", Row(tsv[1]));
        // Lines up to ***End_of_Header*** are not data; the line after it is the header.
        var lvm = Read(TestSetup.File("m.lvm", "LabVIEW\tx\r\n***End_of_Header***\r\nX\tY\r\n0\t1.5\r\n")).tables[0].data;
        Assert.Equal("X=0;Y=1.5", Row(lvm.Single()));
    }

    [Fact]
    public void FoldersListTheirFiles()
    {
        var dir = TestSetup.Dir();
        File.WriteAllText(Path.Combine(dir, "one.txt"), "12345");
        // The override forces the folder parser for a directory path. It is cleared before the
        // assertion, so a failing check cannot leave it set for later reads.
        m.Opzz["OverrideParser"] = "folders";
        var row = Read(dir).tables.Single().data.Single();
        m.Opzz["OverrideParser"] = "";
        Assert.Equal("one.txt", row["Name"]);
    }

    [Fact]
    public void ExcelFilesGiveOneTablePerSheet()
    {
        m.Opzz["FirstRowIsHeader"] = true;
        foreach (var ext in new[] { ".xls", ".xlsx" })
        {
            // The same sheet is built twice: HSSF writes .xls and XSSF writes .xlsx.
            IWorkbook wb = ext == ".xls" ? new HSSFWorkbook() : new XSSFWorkbook();
            var sh = wb.CreateSheet("People");
            sh.CreateRow(0).CreateCell(0).SetCellValue("Name");
            sh.GetRow(0).CreateCell(1).SetCellValue("Age");
            sh.CreateRow(1).CreateCell(0).SetCellValue("Ann");
            sh.GetRow(1).CreateCell(1).SetCellValue(31);
            sh.GetRow(0).CreateCell(2).SetCellValue("Born");
            sh.GetRow(1).CreateCell(2).SetCellValue(new System.DateTime(1990, 5, 1));
            // Excel keeps dates as numbers and only the cell's date format marks them as dates;
            // the expected text is the DateTime's own ToString.
            sh.GetRow(1).GetCell(2).CellStyle = wb.CreateCellStyle();
            sh.GetRow(1).GetCell(2).CellStyle.DataFormat = wb.CreateDataFormat().GetFormat("yyyy-mm-dd");
            // An extra empty sheet; the People table is picked by name, so the test does not
            // depend on what the empty sheet yields.
            wb.CreateSheet("Empty");
            var f = Path.Combine(TestSetup.Dir(), "book" + ext);
            using (var fs = File.Create(f)) wb.Write(fs);
            var t = Read(f).tables.First(x => x.name.Contains("People"));
            Assert.Equal("Name=Ann;Age=31;Born=" + new System.DateTime(1990, 5, 1), Row(t.data.Single()));
        }
    }

    [Fact]
    public void ExcelParserReadsXlsxWithoutThePoiPath()
    {
        m.Opzz["FirstRowIsHeader"] = true;
        var wb = new XSSFWorkbook();
        var sh = wb.CreateSheet("S");
        sh.CreateRow(0).CreateCell(0).SetCellValue("Name");
        sh.GetRow(0).CreateCell(1).SetCellValue("Sum");
        // The cell is rich text built from two runs, "An" and "n", and must read as the plain
        // "Ann".
        var rich = new XSSFRichTextString("An");
        rich.Append("n");
        sh.CreateRow(1).CreateCell(0).SetCellValue(rich);
        sh.GetRow(1).CreateCell(1).SetCellFormula("1+2");
        // EvaluateAll stores the formula's cached result, 3, in the written file, and that value
        // is what the reader is expected to show.
        new XSSFFormulaEvaluator(wb).EvaluateAll();
        var f = Path.Combine(TestSetup.Dir(), "e.xlsx");
        using (var fs = File.Create(f)) wb.Write(fs);
        // The relationships entry is replaced with one whose sheet targets are absolute
        // ("/xl/worksheets/...") rather than relative, so ExcelParser must resolve that form.
        using (var zip = ZipFile.Open(f, ZipArchiveMode.Update))
        {
            var rels = zip.GetEntry("xl/_rels/workbook.xml.rels");
            string x;
            using (var r = new StreamReader(rels.Open())) x = r.ReadToEnd();
            rels.Delete();
            using (var w = new StreamWriter(zip.CreateEntry("xl/_rels/workbook.xml.rels").Open())) w.Write(x.Replace("Target=\"worksheets/", "Target=\"/xl/worksheets/"));
        }
        // ExcelParser is called directly rather than through the factory.
        var t = new ExcelParser(m).GetData(f).tables.Single();
        Assert.Equal(new[] { "Ann", "3" }, t.data.Single().Values);
    }

    [Fact]
    public void DocxTablesBecomeTables()
    {
        m.Opzz["FirstRowIsHeader"] = true;
        var f = Path.Combine(TestSetup.Dir(), "d.docx");
        // A minimal .docx holding only word/document.xml with one two-row table.
        using (var zip = ZipFile.Open(f, ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
        {
            w.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:tbl>" +
                "<w:tr><w:tc><w:p><w:r><w:t>Name</w:t></w:r></w:p></w:tc><w:tc><w:p><w:r><w:t>Age</w:t></w:r></w:p></w:tc></w:tr>" +
                "<w:tr><w:tc><w:p><w:r><w:t>Ann</w:t></w:r></w:p></w:tc><w:tc><w:p><w:r><w:t>31</w:t></w:r></w:p></w:tc></w:tr>" +
                "</w:tbl></w:body></w:document>");
        }
        Assert.Equal("Name=Ann;Age=31", Row(Read(f).tables.Single().data.Single()));
        // After a second parse, opening the file with FileShare.None succeeds only if the parser
        // has released it.
        new ZipDocParser(m).ParseDoc(f, "word/document.xml");
        using (File.Open(f, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
    }

    [Fact]
    public void JsonObjectsBecomeRows()
    {
        var rows = Read(TestSetup.File("j.json", "[{\"a\":1,\"b\":\"x\"},{\"a\":2,\"b\":\"y\"}]")).tables.Single().data;
        Assert.Equal(2, rows.Count);
        Assert.Equal("2", rows[1]["a"]);
        Assert.Equal("y", rows[1]["b"]);
        // A single object becomes a single row, and the double keeps all ten decimal digits.
        var one = Read(TestSetup.File("o.json", "{\"a\":1,\"b\":0.1234567891}")).tables.Single().data;
        Assert.Equal("a=1;b=0.1234567891", Row(one.Single()));
        var p = new JsonIntoFlatData(m);
        p.GetData(TestSetup.File("j.json", "[{\"a\":1,\"b\":\"x\"},{\"a\":2,\"b\":\"y\"}]"));
        // The same parser instance is reused; the second result must hold only k.json's row, with
        // nothing left over from j.json.
        var again = p.GetData(TestSetup.File("k.json", "{\"a\":3,\"b\":\"z\"}")).tables.Single();
        Assert.Equal("a=3;b=z", Row(again.data.Single()));
    }

    [Fact]
    public void HtmlTablesBecomeTables()
    {
        var f = TestSetup.File("h.html", "<html><body><table><tr><th>Name</th><th>Age</th></tr><tr><td>Ann</td><td>31</td></tr></table></body></html>");
        Assert.Equal("Name=Ann;Age=31", Row(Read(f).tables.Single().data.Single()));
        f = TestSetup.File("t.html", "<table><thead><tr><td>Name</td></tr></thead><tr><td>Ann</td></tr></table>");
        // The thead row uses td, not th, so the expected columns are named Column0 and "Name"
        // stays a data row.
        Assert.Equal("Column0=Name|Column0=Ann", string.Join("|", Read(f).tables.Single().data.Select(Row)));
    }

    [Fact]
    public void BeSplitterFindsValuesAtTheStartAndBetweenLikeMarkers()
    {
        // FindFirst returns the text between start and end markers. Split with "|" as both markers
        // returns each value between them. Both FindNext calls expect 0, including when the first
        // result is passed back as the start offset.
        var s = new BeSplitter();
        Assert.Equal("x", s.FindFirst("<b>x</b>", new Fld("b", "<b>", "</b>")));
        Assert.Equal(new[] { "a", "b" }, s.Split("|a|b|", new Fld("p", "|", "|")));
        var f = new Fld("b", "<b>", "</b>");
        Assert.Equal(0, s.FindNext("x<b>y", f));
        Assert.Equal(0, s.FindNext("x<b>y", f, s.FindNext("x<b>y", f)));
    }

    [Fact]
    public void XmlFamilyGivesOneRowPerRepeatedElement()
    {
        var f = TestSetup.File("a.xml", "<r><item><n>1</n><v>a</v></item><item><n>2</n><v>b</v></item></r>");
        var rows = Read(f).tables.Single().data;
        Assert.Equal(2, rows.Count);
        // Keys are matched by suffix, since the expected value is located only by a key ending in
        // "v".
        Assert.Equal("b", rows[1].First(kv => kv.Key.EndsWith("v")).Value);
    }

    [Fact]
    public void KmlPlacemarksKeepTheirChildren()
    {
        // The override picks the KML parser that makes one row per Placemark; it is cleared right
        // after the read.
        m.Opzz["OverrideParser"] = "kml-Placemark";
        var f = TestSetup.File("p.kml", "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><Placemark id=\"p1\"><name>Home</name>" +
            "<Point><coordinates>1,2</coordinates></Point></Placemark></Document></kml>");
        var row = Read(f).tables.Single().data.Single();
        m.Opzz["OverrideParser"] = "";
        Assert.Equal("Home", row["name"]);
        // The nested Point coordinates are checked by value only, since the test does not fix
        // their key.
        Assert.Contains(row, kv => kv.Value == "1,2");
    }

    [Fact]
    public void OpmlOutlinesBecomeRows()
    {
        var f = TestSetup.File("f.opml", "<opml><body><outline text=\"A\" xmlUrl=\"http://a/\"/><outline text=\"B\" xmlUrl=\"http://b/\"/></body></opml>");
        // Rows are gathered across all tables, so the check does not depend on how outlines are
        // grouped into tables.
        var rows = Read(f).tables.SelectMany(t => t.data).ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal("http://b/", rows[1]["xmlUrl"]);
    }

    [Fact]
    public void IniGivesATablePerSectionOrOneFlatTable()
    {
        var f = TestSetup.File("s.ini", "; comment\r\n[one]\r\na=1\r\n[two]\r\nb=2\r\nc=3\r\n");
        // With V2 off, each section becomes a table named after it and the ";" comment line adds
        // no row. With V2 on, every setting becomes one row, and the third row's SettingName is
        // "c".
        m.Opzz["IniParserV2"] = false;
        var ds = Read(f);
        Assert.Equal(new[] { "one", "two" }, ds.tables.Select(t => t.name));
        Assert.Equal("b=2;c=3", Row(ds.tables[1].data.Single()));
        m.Opzz["IniParserV2"] = true;
        var flat = Read(f).tables.SelectMany(t => t.data).ToList();
        m.Opzz["IniParserV2"] = false;
        Assert.Equal(3, flat.Count);
        Assert.Equal("c", flat[2]["SettingName"]);
    }

    [Fact]
    public void WptGivesWaypoints()
    {
        // Four header lines, then one comma-separated waypoint; the latitude field keeps its
        // leading space, hence the Trim.
        var f = TestSetup.File("w.wpt", "OziExplorer Waypoint File Version 1.1\r\nWGS 84\r\nReserved 2\r\nReserved 3\r\n" +
            "1,Home, 51.500000, -0.100000,43831.5,0,1,3,0,65535,Desc,0,0,0,100,6,0,17\r\n");
        var row = Read(f).tables.Single().data.Single();
        Assert.Equal("Home", row["Name"]);
        Assert.Equal("51.500000", row["Latitude"].Trim());
    }

    [Fact]
    public void SqliteTablesAreRead()
    {
        var f = Path.Combine(TestSetup.Dir(), "d.sqlite");
        using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + f))
        {
            c.Open();
            // The name "my t" holds a space and so needs bracket quoting; GetTable then finds each
            // table by that name.
            new System.Data.SQLite.SQLiteCommand("CREATE TABLE [my t] (a INTEGER, b TEXT); INSERT INTO [my t] VALUES (1,'x'); CREATE TABLE u (c TEXT); INSERT INTO u VALUES ('z');", c).ExecuteNonQuery();
        }
        var ds = Read(f);
        Assert.Equal("a=1;b=x", Row(ds.GetTable("my t").data.Single()));
        Assert.Equal("c=z", Row(ds.GetTable("u").data.Single()));
    }

    [Fact]
    public void YamlGivesFlatRows()
    {
        // Only the presence of values is asserted, not how YAML keys are named or rows are split
        // into tables.
        var rows = Read(TestSetup.File("y.yml", "- name: Ann\r\n  age: 31\r\n- name: Bob\r\n  age: 42\r\n")).tables.SelectMany(t => t.data).ToList();
        Assert.Contains(rows, r => r.ContainsValue("Bob"));
        Assert.Contains(rows, r => r.ContainsValue("31"));
    }
}
