/*
 * Checks the setup the other tests rely on, plus a few shared helpers. TestSetup.Init gives a
 * manager whose Opzz options drive the choice of parser in ParserFactory. A CSV file is read,
 * written back through DelimitedBuilder and read again. Gen builds identifier-like names and fills
 * missing columns, and BaseFileOps reads the header option.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class BuildTests
{
    [Fact]
    public void StartBuildsTheParadoxViewer()
    {
        var m = TestSetup.Init();
        Assert.IsType<ViewAp>(m.Ap);
        Assert.Equal("Paradox db Viewer", m.Ap.AppName);
        // FileType is a filter string that has to contain *.db, while InputExt is the bare
        // extension without a dot.
        Assert.Contains("*.db", (string)m.Opzz["FileType"]);
        Assert.Equal("db", m.Opzz["InputExt"]);
        Assert.Equal(1000, m.Opzz["MaxTrialRecordsCount"]);
    }

    [Fact]
    public void ParserFactoryChoosesByExtensionAndOverride()
    {
        var m = TestSetup.Init();
        var pf = new ParserFactory(m);
        // Extensions match regardless of case: .CSV and .Tab pick the CSV and TSV parsers.
        Assert.IsType<CsvParser>(pf.CreateParser("a.CSV"));
        Assert.IsType<Valdafen.TsvParser>(pf.CreateParser("a.Tab"));
        m.Opzz["OverrideParser"] = "folders";
        // A non-empty override wins over the extension, so a .csv path still gets the folder
        // parser.
        Assert.IsType<FolderParser>(pf.CreateParser("a.csv"));
        m.Opzz["OverrideParser"] = "";
        // With the override cleared the unknown extension decides, and the factory reports it
        // through an AssertionException naming the extension.
        var ex = Assert.Throws<AssertionException>(() => pf.CreateParser("a.xyz"));
        Assert.Contains(".xyz file type is not supported", ex.Message);
    }

    [Fact]
    public void CsvReadsAndDelimitedBuilderWritesBack()
    {
        var m = TestSetup.Init();
        m.Opzz["FirstRowIsHeader"] = true;
        var f = TestSetup.File("people.csv", "Name,Age\r\nAnn,31\r\nBob,42\r\n");
        var ds = new ParserFactory(m).CreateParser(f).GetData(f);
        var rows = ds.tables.Single().data;
        // With FirstRowIsHeader set, the first line names the keys and becomes no row, so Bob is
        // at index 1.
        Assert.Equal(new[] { "Name", "Age" }, rows[0].Keys);
        Assert.Equal("Bob", rows[1]["Name"]);
        Assert.Equal("42", rows[1]["Age"]);

        var outFile = System.IO.Path.Combine(TestSetup.Dir(), "out.csv");
        // AllAsOneFile writes the single table to the given path, which the factory then reads
        // with the same options.
        new DelimitedBuilder().Save(ds, new WriterOptions { filename = outFile, AllAsOneFile = true });
        var back = new ParserFactory(m).CreateParser(outFile).GetData(outFile).tables.Single().data;
        // Joining a dictionary joins its key-value pairs, so this compares column names and values
        // row by row, in order.
        Assert.Equal(rows.Select(r => string.Join("|", r)), back.Select(r => string.Join("|", r)));
    }

    [Fact]
    public void GenMakesValidNames()
    {
        var g = new Gen();
        // A name starting with a digit gets the prefix and the index in front, col + 3 + 1stName,
        // and the space is dropped.
        Assert.Equal("col31stName", g.MakeValName(3, "1st Name", "col"));
        // Nothing alphanumeric remains of !!, so the name falls back to Col followed by the index
        // 2.
        Assert.Equal("Col2", g.MakeValName(2, "!!"));
        // A name that already starts with a letter gets neither prefix nor index.
        Assert.Equal("FirstName", g.MakeValName(0, "First Name"));
    }

    [Fact]
    public void RollFunctionReachesEveryFace()
    {
        // Both faces appearing in 200 draws shows the upper bound is inclusive; the chance of
        // missing one face by luck is 2 to the power -199.
        var rolls = Enumerable.Range(0, 200).Select(_ => Roll.RollFunction(1, 2)).Distinct().OrderBy(n => n);
        Assert.Equal(new[] { 1, 2 }, rolls);
    }

    [Fact]
    public void GenNormalizesColumnsPerTableOrAcrossTables()
    {
        var a = new Tbl("a", new List<Dictionary<string, string>> {
            new Dictionary<string, string> { ["x"] = "1" },
            new Dictionary<string, string> { ["y"] = "2", ["x"] = "3" } }, true);
        var b = new Tbl("b", new List<Dictionary<string, string>> {
            new Dictionary<string, string> { ["z"] = "4" } }, true);
        var ds = new Dset(a);
        ds.Add(b);
        // Without the second argument each table is widened on its own: rows of a get the union x,
        // y in first-seen order, with empty strings for missing cells, and b keeps only z.
        new Gen().NormalizeColumnsAmountForEveryRow(ds);
        Assert.Equal(new[] { "x", "y" }, a.data[0].Keys);
        Assert.Equal(new[] { "x", "y" }, a.data[1].Keys);
        Assert.Equal("", a.data[0]["y"]);
        Assert.Equal(new[] { "z" }, b.data[0].Keys);

        // With true the union runs over all tables in table order, so the row of b gains x and y
        // ahead of its own z, whose value is kept.
        new Gen().NormalizeColumnsAmountForEveryRow(ds, true);
        Assert.Equal(new[] { "x", "y", "z" }, b.data[0].Keys);
        Assert.Equal("4", b.data[0]["z"]);
    }

    [Fact]
    public void HeaderOnFollowsTheOption()
    {
        var m = TestSetup.Init();
        m.Opzz["FirstRowIsHeader"] = false;
        Assert.False(new BaseFileOps(m).HeaderOn);
        m.Opzz["FirstRowIsHeader"] = true;
        // The parameterless constructor sees the value just set through m, so the option reaches
        // BaseFileOps through state shared with that manager rather than through the argument.
        Assert.True(new BaseFileOps().HeaderOn);
    }
}
