/*
 * Checks how X12 EDI, MAT and TDMS files are read into tables through ParserFactory, and how X12
 * is turned into XML. Read builds a fresh manager on each call and sets OverrideParser before the
 * parser is created, so a file can be forced through the x12Element or x12 parser by name; an
 * empty name leaves the choice to the factory. Po holds two interchanges, which lets the tests
 * tell apart one table per file, one table per interchange and one document per interchange.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class EdiTests
{
    /// <summary>
    /// Builds an ISA header whose control number ends in n, with &gt; as the sub-element separator
    /// just before the ~ terminator.
    /// </summary>
    static string Isa(int n) => "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *240101*1200*U*00401*00000000" + n + "*0*P*>~\r\n";
    /// <summary>
    /// Builds a functional group header whose control number is n.
    /// </summary>
    static string Gs(int n) => "GS*PO*S*R*20240101*1200*" + n + "*X*004010~";

    // Two interchanges: an 850 with two lines (the second with a composite element), then a second 850.
    static readonly string Po = Isa(1) + Gs(1) + "ST*850*0001~BEG*00*SA*PO123**20240101~PO1*1*10*EA*2.5**VP*WIDGET~"
        + "PO1*2*4*EA*7**VP*GADGET>BLUE~SE*5*0001~GE*1*1~IEA*1*000000001~\r\n"
        + Isa(2) + Gs(2) + "ST*850*0002~BEG*00*SA*PO124**20240102~SE*3*0002~GE*1*2~IEA*1*000000002~";

    static Dset Read(string f, string parser = "")
    {
        var m = TestSetup.Init();
        m.Opzz["OverrideParser"] = parser;
        return new ParserFactory(m).CreateParser(f).GetData(f);
    }

    [Fact]
    public void X12ElementGivesOneRowASegmentInOneTable()
    {
        // x12Element puts every segment of the file into one table named after the file, one row
        // per segment, with columns named by segment id and element position.
        var t = Read(TestSetup.File("po.edi", Po), "x12Element").tables.Single();
        Assert.Equal("po", t.name);
        Assert.Equal(new[] { "ISA", "GS", "ST", "BEG", "PO1", "PO1", "SE", "GE", "IEA", "ISA", "GS", "ST", "BEG", "SE", "GE", "IEA" },
            t.data.Select(r => r["SegmentId"]));
        // Row 9 is the second ISA, whose control number comes from Isa(2).
        Assert.Equal("000000002", t.data[9]["ISA13"]);
        // Row 5 is the second PO1; its seventh element GADGET>BLUE is split at > into components,
        // and PO10702 is the second of them.
        Assert.Equal("BLUE", t.data[5]["PO10702"]);
        Assert.Equal("PO124", t.data[12]["BEG03"]);
    }

    [Fact]
    public void X12GivesOneTableAnInterchange()
    {
        var ds = Read(TestSetup.File("po.edi", Po), "x12");
        // The second interchange's table gets the file name with a 1 appended.
        Assert.Equal(new[] { "po", "po1" }, ds.tables.Select(t => t.name));
        var first = ds.tables[0].data;
        // A repeated element name (the second PO1) starts a new row.
        Assert.Equal(2, first.Count);
        Assert.Equal("PO123", first[0]["BEG_BEG03"]);
        // Columns are named segment id, underscore, element id.
        Assert.Equal("7", first[1]["PO1_PO104"]);
        Assert.Equal("GADGET", first[1]["PO107_PO10701"]);
        // The second table holds only the second interchange.
        Assert.Equal("PO124", ds.tables[1].data.Single()["BEG_BEG03"]);
    }

    [Fact]
    public void X12OverTenMegabytesIsReadInChunksOfTransactions()
    {
        // The middle transaction alone is over the limit, so each transaction becomes a chunk.
        string big = Isa(1) + Gs(1) + "ST*850*0001~BEG*00*SA*A1~SE*3*0001~ST*850*0002~MSG*" + new string('x', 10241440)
            + "~SE*3*0002~ST*850*0003~BEG*00*SA*A3~SE*3*0003~GE*3*1~IEA*1*000000001~";
        // The MSG element alone is about ten megabytes, and the chunks are named after the file
        // with a running number.
        var ds = Read(TestSetup.File("big.edi", big), "x12");
        Assert.Equal(new[] { "big1", "big2", "big3" }, ds.tables.Select(t => t.name));
        Assert.Equal("A1", ds.tables[0].data.Single()["BEG_BEG03"]);
        // The huge element comes through whole and is not cut between chunks.
        Assert.Equal(10241440, ds.tables[1].data.Single()["MSG_MSG01"].Length);
        Assert.Equal("A3", ds.tables[2].data.Single()["BEG_BEG03"]);
        // The trailing GE lands in the row of the last chunk.
        Assert.Equal("1", ds.tables[2].data.Single()["GE_GE01"]);
    }

    [Fact]
    public void X12ToXmlGivesTheXmlOfEachInterchange()
    {
        // One XML document per interchange, named the same way as the x12 tables.
        var fs = new X12ToXml(TestSetup.Init()).Convert(TestSetup.File("po.edi", Po));
        Assert.Equal(new[] { "po", "po1" }, fs.files.Select(f => f.name));
        var x = XDocument.Parse(fs.files[0].body).Root;
        Assert.Equal("Interchange", x.Name.LocalName);
        // The root records the sub-element separator taken from the ISA header.
        Assert.Equal(">", (string)x.Attribute("sub-element-separator"));
        Assert.Equal(new[] { "ST", "BEG", "PO1", "PO1", "SE" }, x.Element("FunctionGroup").Element("Transaction").Elements().Select(e => e.Name.LocalName));
        // Composite components become elements named by segment, position and component number.
        Assert.Equal("BLUE", x.Descendants("PO10702").Single().Value);
        Assert.Equal("PO124", XDocument.Parse(fs.files[1].body).Descendants("BEG03").Single().Value);
    }

    [Fact]
    public void MatFileGivesOneTableAVariable()
    {
        // small.mat (compressed, made with scipy): M = [1 2.5; 3 4], name = 'hi', s = struct array x/name.
        var ds = Read(TestSetup.Data("Edi/small.mat"));
        Assert.Equal(new[] { "M", "name", "s" }, ds.tables.Select(t => t.name));
        // A matrix gives one row per matrix row, with columns Col1 and Col2.
        Assert.Equal(new[] { "1|2.5", "3|4" }, ds.tables[0].data.Select(r => r["Col1"] + "|" + r["Col2"]));
        Assert.Equal("hi", ds.tables[1].data.Single()["name"]);
        Assert.Equal(new[] { "1|one", "2|two" }, ds.tables[2].data.Select(r => r["x"] + "|" + r["name"]));

        var bad = TestSetup.File("bad.mat", "not a MAT-file");
        // Input without a MAT header fails with an AssertionException that names it an invalid
        // binary MAT-file.
        var ex = Assert.Throws<AssertionException>(() => Read(bad));
        Assert.Contains("Invalid binary MAT-file", ex.Message);
    }

    [Fact]
    public void TdmsGivesOneTableAGroupWithAColumnAChannel()
    {
        // small.tdms: group 'Group', channels Time (double) and Na'me (string). The second segment
        // keeps the first one's object list and gives only the string channel a new index.
        var t = Read(TestSetup.Data("Edi/small.tdms")).tables.Single();
        Assert.Equal("Group", t.name);
        // Rows from both segments come out in order, and the apostrophe in Na'me is kept in the
        // column name.
        Assert.Equal(new[] { "0.5|a", "1.5|bc", "2.5|def", "-3|g" }, t.data.Select(r => r["Time"] + "|" + r["Na'me"]));

        var bad = TestSetup.File("bad.tdms", "plain text, not a TDMS file lead-in");
        // A text file without a TDMS lead-in is rejected with AssertionException.
        Assert.Throws<AssertionException>(() => Read(bad));
    }
}
