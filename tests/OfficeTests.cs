/*
 * Saves small datasets through the Word, CSV, XML, Excel, LaTeX, PDF and XSD-documentation
 * writers. Each output is checked by reading it back through ParserFactory or by looking at its
 * raw markup. The WriterOptions are built here by hand, either a filename with AllAsOneFile or a
 * foldername, and the shared Manager's options choose between one sheet per table and a single
 * merged sheet. Several checks expect the trial notice in m.Result or in the output itself.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// The Office writers: what ExportTbl and the Aps hand them (WriterOptions as they build them, since
/// IAp.OutFile is a WPF dialog), read back through ParserFactory or by their markup, in the trial
/// state.
/// </summary>
public class OfficeTests
{
    Manager m = TestSetup.Init();

    /// <summary>
    /// The constructor runs for each test, and clearing Result means a check on m.Result only sees
    /// messages from that test.
    /// </summary>
    public OfficeTests()
    {
        m.Opzz["FirstRowIsHeader"] = true;
        m.Opzz[C.AllFilesInOneSheet] = false;
        m.Result = "";
    }

    static Dictionary<string, string> R(string name, string age)
    {
        return new Dictionary<string, string> { ["Name"] = name, ["Age"] = age };
    }

    // Two tables as a parser gives them: People (2 rows) and Staff (1 row).
    static Dset Sample()
    {
        var ds = new Dset("src");
        // "Bob & Co" makes each format escape the ampersand, and the read-back checks that it
        // comes back unchanged.
        ds.Add(new Tbl("People", new List<Dictionary<string, string>> { R("Ann", "31"), R("Bob & Co", "42") }, true));
        ds.Add(new Tbl("Staff", new List<Dictionary<string, string>> { R("Cy", "50") }, true));
        return ds;
    }

    static Dset One()
    {
        var ds = Sample();
        ds.tables.RemoveAt(1);
        return ds;
    }

    // All in one sheet: the header comes from the first table with rows.
    static Dset EmptyFirst()
    {
        var ds = Sample();
        // Puts a table with no rows first, so the single-sheet writers have to take the header
        // from the first table that has rows.
        ds.tables.Insert(0, new Tbl("Empty"));
        return ds;
    }

    Dset Read(string f)
    {
        return new ParserFactory(m).CreateParser(f).GetData(f);
    }

    static string Rows(Tbl t)
    {
        return string.Join("|", t.data.Select(r => string.Join(";", r.Select(kv => kv.Key + "=" + kv.Value))));
    }

    static string F(string name)
    {
        return Path.Combine(TestSetup.Dir(), name);
    }

    static WriterOptions OneFile(string f)
    {
        return new WriterOptions { filename = f, AllAsOneFile = true };
    }

    static string PdfText(string f)
    {
        var r = new iTextSharp.text.pdf.PdfReader(f);
        // Decodes each page's raw content stream as Latin-1. Text shows up inside PDF string
        // literals, which is why the checks look for "(Staff)" and similar.
        return string.Concat(Enumerable.Range(1, r.NumberOfPages).Select(p => Encoding.Latin1.GetString(r.GetPageContent(p))));
    }

    [Fact]
    public void WordCaptionWritesEveryTableIntoOneDocx()
    {
        var f = F("out.docx");
        Assert.Equal("Saved into " + f, new WordZipWriter(m).Save(Sample(), OneFile(f)));
        var ds = Read(f);
        Assert.Equal(2, ds.tables.Count);
        Assert.Equal("Name=Ann;Age=31|Name=Bob & Co;Age=42", Rows(ds.tables[0]));
        Assert.Equal("Name=Cy;Age=50", Rows(ds.tables[1]));
    }

    [Fact]
    public void WordWriterWithAFolderNamesTheFileAfterTheSource()
    {
        var dir = TestSetup.Dir();
        var w = new WordZipWriter(m);
        var report = w.Save(One(), new WriterOptions { foldername = dir });
        // In folder mode the file is named after the Dset ("src"), then an underscore and the
        // writer's tag, and the report is the path followed by " created.".
        var f = dir + "\\src_" + w.g.tag + ".docx";
        Assert.Equal(f + " created.", report);
        Assert.Equal("Name=Ann;Age=31|Name=Bob & Co;Age=42", Rows(Read(f).tables.Single()));
        // Saving a Dset with no tables throws.
        Assert.Throws<AssertionException>(() => w.Save(new Dset("e"), OneFile(F("e.docx"))));
    }

    [Fact]
    public void CsvCaptionWritesCsvThatReadsBack()
    {
        var f = F("out.csv");
        new DelimitedBuilder(",", true, null).Save(One(), new WriterOptions { filename = f });
        Assert.Equal("Name=Ann;Age=31|Name=Bob & Co;Age=42", Rows(Read(f).tables.Single()));
    }

    [Fact]
    public void XmlCaptionWritesXmlThatReadsBack()
    {
        var f = F("out.xml");
        new Valdafen.XmlBuilder(m).Save(One(), new WriterOptions { filename = f });
        var rows = Read(f).tables.SelectMany(t => t.data).ToList();
        Assert.Equal(2, rows.Count);
        // The XML read-back prefixes keys with their element path, so the column is found by its
        // suffix.
        Assert.Equal("Bob & Co", rows[1].First(kv => kv.Key.EndsWith("Name")).Value);
    }

    [Fact]
    public void OtherCaptionsWriteXlsxFromTheTemplate()
    {
        var f = F("out.xlsx");
        // The output is built from an xlsx template: a single table lands in Sheet1, and the trial
        // notice goes into m.Result.
        Assert.Contains("Saved into " + f, new ZipWriter(m).Save(One(), new WriterOptions { filename = f }));
        Assert.Contains(Manager.Tiko25app, m.Result);
        var t = Read(f).tables.Single();
        Assert.Equal("Sheet1", t.name);
        Assert.Equal("Name=Ann;Age=31|Name=Bob & Co;Age=42", Rows(t));
    }

    [Fact]
    public void ZipWriterWritesAFilePerTableOrAllInOneSheet()
    {
        var dir = TestSetup.Dir();
        var w = new ZipWriter(m);
        w.Save(Sample(), new WriterOptions { foldername = dir });
        // In folder mode each table gets its own file named after the table, then an underscore
        // and the tag.
        Assert.Equal("Name=Cy;Age=50", Rows(Read(dir + "\\Staff_" + w.g.tag + ".xlsx").tables.Single()));
        // Neither a filename nor a folder is given, so Save throws.
        Assert.Throws<AssertionException>(() => w.Save(Sample(), new WriterOptions()));

        var f = F("all.xlsx");
        m.Opzz[C.AllFilesInOneSheet] = true;
        w.Save(EmptyFirst(), new WriterOptions { filename = f });
        Assert.Equal("Name=Ann;Age=31|Name=Bob & Co;Age=42|Name=Cy;Age=50", Rows(Read(f).tables.Single()));
        // Two tables that both have no rows make the single-sheet save throw.
        Assert.Throws<AssertionException>(() => w.Save(new Dset(new Tbl("a")) { tables = { new Tbl("b") } }, new WriterOptions { filename = f }));
        using (var z = ZipFile.OpenRead(f))
        using (var s = new StreamReader(z.GetEntry("xl/worksheets/sheet1.xml").Open()))
            Assert.Contains("<row r=\"4\" spans=\"1:2\"", s.ReadToEnd());
    }

    [Fact]
    public void XlsWritesASheetPerTableOrAllInOne()
    {
        var f = F("out.xls");
        new Xls(m).Save(Sample(), OneFile(f));
        var ds = Read(f);
        Assert.Equal(new[] { "People", "Staff" }, ds.tables.Select(t => t.name));
        Assert.Equal("Name=Cy;Age=50", Rows(ds.tables[1]));
        m.Opzz[C.AllFilesInOneSheet] = true;
        new Xls(m).Save(EmptyFirst(), OneFile(f));
        Assert.Equal("Name=Ann;Age=31|Name=Bob & Co;Age=42|Name=Cy;Age=50", Rows(Read(f).tables.Single()));
    }

    [Fact]
    public void XlsxWritesASheetPerTable()
    {
        var f = F("out.xlsx");
        new Xlsx(m).Save(Sample(), OneFile(f));
        var ds = Read(f);
        Assert.Equal(new[] { "People", "Staff" }, ds.tables.Select(t => t.name));
        Assert.Equal("Name=Ann;Age=31|Name=Bob & Co;Age=42", Rows(ds.tables[0]));
    }

    [Fact]
    public void LatexWritesATabularPerTableWithTheDemoTitle()
    {
        var f = F("out.tex");
        var ds = One();
        ds.tables[0].name = "My_Table";
        // Adds a column to the first row only. The header still lists Note_1, and the Bob row gets
        // an empty cell in it.
        ds.tables[0].data[0]["Note_1"] = "50% #1";
        ds.Add(new Tbl("Empty"));
        new LatexJalvoro(m).Save(ds, OneFile(f));
        var tex = File.ReadAllText(f);
        Assert.Contains(@"\title{This is demo table", tex);
        Assert.Contains(@"\section{My\_Table}", tex);
        Assert.Contains(@"Name & Age & Note\_1 \\", tex);
        Assert.Contains(@"Ann & 31 & 50\% \#1\\", tex);
        Assert.Contains(@"Bob \& Co & 42 & \\", tex);
        // The Empty table gets no tabular of its own, so only one is written.
        Assert.Equal(1, Regex(tex, @"\\begin\{tabular\}"));
        ds.tables[0].data[0]["Name"] = @"C:\temp";
        new LatexJalvoro(m).Save(ds, OneFile(f));
        // The backslash is written as \textbackslash, while _, %, # and & each get a backslash in
        // front.
        Assert.Contains(@"C:\textbackslash temp & 31", File.ReadAllText(f));
    }

    static int Regex(string s, string p)
    {
        return System.Text.RegularExpressions.Regex.Matches(s, p).Count;
    }

    [Fact]
    public void PdfWritesFlatTablesOrCardsAfterTheDemoNotice()
    {
        var f = F("out.pdf");
        // With ResultTable on, each table is drawn flat under its name. With it off, each row
        // becomes a card with no table heading and one Name label per row, three in all.
        m.Opzz["ResultTable"] = true;
        Assert.Equal("Saved into " + f, new Pdf(m).Save(Sample(), OneFile(f)));
        var flat = PdfText(f);
        Assert.Contains("(Attention!!! This app is in demo mode", flat);
        Assert.Contains("(Staff)", flat);
        Assert.Contains("(Bob & Co)", flat);
        m.Opzz["ResultTable"] = false;
        new Pdf(m).Save(Sample(), OneFile(f));
        var cards = PdfText(f);
        Assert.DoesNotContain("(Staff)", cards);
        Assert.Equal(3, Regex(cards, @"\(Name\)"));
    }

    /// <summary>
    /// An element, a complex type with an unbounded child and a required int attribute, and an
    /// enumeration of S and L.
    /// </summary>
    const string Xsd = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">" +
        "<xs:element name=\"order\" type=\"OrderType\"/>" +
        "<xs:complexType name=\"OrderType\"><xs:sequence><xs:element name=\"item\" type=\"xs:string\" maxOccurs=\"unbounded\"/></xs:sequence>" +
        "<xs:attribute name=\"id\" type=\"xs:int\" use=\"required\"/></xs:complexType>" +
        "<xs:simpleType name=\"Size\"><xs:restriction base=\"xs:string\"><xs:enumeration value=\"S\"/><xs:enumeration value=\"L\"/></xs:restriction></xs:simpleType>" +
        "</xs:schema>";

    [Fact]
    public void XsdDocWritesHtmlOrPdfDocumentation()
    {
        var xsd = TestSetup.File("o.xsd", Xsd);
        // Run returns the generated documents. The HTML file name starts with the schema name and
        // a dash, and the enumeration values are joined with ", ".
        var file = new XsdDoc(m).Run(false, xsd).files.Single();
        Assert.StartsWith("o-", file.name);
        Assert.Contains("<title>" + Manager.DemkoDoc + "</title>", file.body);
        Assert.Contains("<h3>OrderType</h3>", file.body);
        Assert.Contains("<td>xs:int</td>", file.body);
        Assert.Contains("<td>S, L</td>", file.body);

        // With the second argument true, the documentation comes out as PDF, and no CSS text ends
        // up in the page content.
        var pdf = new XsdDoc(m, true).Run(false, xsd).files.Single();
        var f = F("o.pdf");
        new BaseFileOps(m).WriteToFile(f, pdf);
        var text = PdfText(f);
        Assert.Contains("(OrderType)", text);
        Assert.Contains("(required)", text);
        Assert.DoesNotContain("border-collapse", text);
    }

    [Fact]
    public void ExcelIntoXmlKeepsEveryRowOfEverySheet()
    {
        var wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
        var sh = wb.CreateSheet("People");
        sh.CreateRow(0).CreateCell(0).SetCellValue("Name");
        sh.GetRow(0).CreateCell(1).SetCellValue("Member");
        sh.CreateRow(1).CreateCell(0).SetCellValue("Ann");
        sh.GetRow(1).CreateCell(1).SetCellValue(true);
        // The last row has only a number in the Name column and no Member cell.
        sh.CreateRow(2).CreateCell(0).SetCellValue(7);
        var f = F("book.xlsx");
        using (var fs = File.Create(f)) wb.Write(fs);

        var x = new Telvaza.ExcelIntoXml(new ObservableCollectionEx<string> { f }, m) { OutFile = F("book.xml") };
        x.ConvertFile(false);
        var rows = Read(x.OutFile).tables.SelectMany(t => t.data).ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal("Ann", rows[0].First(kv => kv.Key.EndsWith("Name")).Value);
        // The boolean cell reads back as "1", and the number 7 reads back as "7".
        Assert.Equal("1", rows[0].First(kv => kv.Key.EndsWith("Member")).Value);
        Assert.Equal("7", rows[1].First(kv => kv.Key.EndsWith("Name")).Value);
    }
}
