using System;
using System.IO;
using System.Linq;
using Xunit;

// B36 (the viewer's own job, as ViewAp.Run joins it): ParserFactory(".db") -> Paradox.GetData ->
// ParadoxReader. people.db is a Paradox 7 table whose records span two data blocks; prices.db is a
// Paradox 3.5 table (no extended header); log.db a Paradox 5 table. Empty fields come out as "".
public class ParadoxTests
{
    static Dset Read(string f)
    {
        var m = TestSetup.Init();
        return new ParserFactory(m).CreateParser(f).GetData(f);
    }

    // The column's values (in record order) and its Schema type.
    static void Column(Tbl t, string name, Type type, params string[] values)
    {
        Assert.Equal(values, t.data.Select(r => r[name]));
        Assert.Equal(type, t.Schema[name].DataType);
    }

    [Fact]
    public void ReadsAlphaShortLogicalAndLongFieldsWithTheirSchema()
    {
        var t = Assert.Single(Read(TestSetup.Data("Paradox/people.db")).tables);

        Assert.Equal("people", t.name);
        Assert.Equal(new[] { "Name", "Age", "Member", "Points" }, t.data[0].Keys);
        Column(t, "Name", typeof(string), "Anna", "Börje", "Chen");
        Assert.Equal(12, t.Schema["Name"].Length);
        Column(t, "Age", typeof(int), "34", "-2", "7");
        Column(t, "Member", typeof(bool), true + "", false + "", "");
        Column(t, "Points", typeof(int), "120000", "", "-70000");
    }

    [Fact]
    public void ReadsDateNumberAndCurrencyFields()
    {
        var t = Assert.Single(Read(TestSetup.Data("Paradox/prices.db")).tables);

        Assert.Equal("prices", t.name);
        Column(t, "Day", typeof(DateTime), new DateTime(2024, 1, 31) + "", new DateTime(1999, 12, 31) + "", "");
        Column(t, "Price", typeof(double), 12.5 + "", -0.75 + "", "");
        Column(t, "Cost", typeof(decimal), -3.25m + "", 0m + "", "");
    }

    [Fact]
    public void ReadsAutoIncTimeTimestampAndMemoFieldsMemoKeepingTheDefaultSchema()
    {
        var t = Assert.Single(Read(TestSetup.Data("Paradox/log.db")).tables);

        Column(t, "Id", typeof(int), "1", "2");
        Column(t, "At", typeof(DateTime), "10:30:15", "00:00:00"); // midnight is a value, not empty
        Column(t, "Stamp", typeof(DateTime), new DateTime(2020, 2, 29, 23, 59, 58) + "", DateTime.MinValue + "");
        Column(t, "Note", typeof(string), "short", "");
        Assert.Equal(0, t.Schema["Note"].Length);
    }

    [Fact]
    public void FileThatIsNoParadoxTableGivesAnEmptyTableAndTheLoggedError()
    {
        var f = TestSetup.File("notes.db", "name,age\r\nAnna,34\r\n");
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log); // with debug on, the error report goes to the console
        try
        {
            var t = Assert.Single(Read(f).tables);
            Assert.Equal("notes", t.name);
            Assert.Empty(t.data);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains(f + " is not a Paradox table.", log.ToString());
    }
}
