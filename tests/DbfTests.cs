using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using dBASE.NET;
using Xunit;

public class DbfTests
{
    static Dictionary<string, string> Row(params string[] kv)
    {
        var r = new Dictionary<string, string>();
        for (int i = 0; i < kv.Length; i += 2) r[kv[i]] = kv[i + 1];
        return r;
    }

    static Tbl Read(Manager m, string f)
    {
        return new ParserFactory(m).CreateParser(f).GetData(f).tables[0];
    }

    // C12 then B23: each table of a two-table Dset goes to its own .dbf in the folder, and reads
    // back with the same columns and values; a value over 254 characters fills the 254-wide column.
    [Fact]
    public void DbfSave_TwoTables_ReadBackThroughParserFactory()
    {
        var m = TestSetup.Init();
        var ds = new Dset();
        var a = new Tbl("people");
        a.data.Add(Row("Name", "Ann", "City", "Oslo"));
        a.data.Add(Row("Name", "Bob", "City", new string('x', 300)));
        var b = new Tbl("pets");
        b.data.Add(Row("Name", "Rex", "City", ""));
        ds.Add(a); ds.Add(b);
        string dir = TestSetup.Dir();
        string rep = new Dbf(m).Save(ds, new WriterOptions { foldername = Path.Combine(dir, "out") });
        Assert.Contains("Created people_", rep);
        string[] files = Directory.GetFiles(dir);
        Assert.Equal(2, files.Length);

        var people = Read(m, files.Single(f => f.Contains("out\\people_")));
        Assert.Equal(new[] { "Name", "City" }, people.data[0].Keys);
        Assert.Equal("Ann", people.data[0]["Name"]);
        Assert.Equal("Oslo", people.data[0]["City"]);
        Assert.Equal(new string('x', 254), people.data[1]["City"]);
        Assert.Equal(typeof(string), people.Schema["City"].DataType);

        var pets = Read(m, files.Single(f => f.Contains("out\\pets_")));
        Assert.Single(pets.data);
        Assert.Equal("Rex", pets.data[0]["Name"]);
        Assert.Equal("", pets.data[0]["City"]);
    }

    // C13 then B23: DbfNet writes typed fields from the schema; the numeric, date and logical
    // values read back through ParserFactory with their schema types.
    [Fact]
    public void DbfNetSave_TypedFields_ReadBackThroughParserFactory()
    {
        var m = TestSetup.Init();
        var t = new Tbl("typed");
        t.data.Add(Row("Amount", "12.5", "Day", "2024-01-31", "Ok", "True", "Note", "hi"));
        t.data.Add(Row("Amount", "7", "Day", "", "Ok", "False", "Note", ""));
        t.Schema["Amount"] = new ColumnSchema("Amount", typeof(decimal));
        t.Schema["Day"] = new ColumnSchema("Day", typeof(DateTime));
        t.Schema["Ok"] = new ColumnSchema("Ok", typeof(bool));
        string f = Path.Combine(TestSetup.Dir(), "typed.dbf");
        Assert.Contains("Saved into", new DbfNet(m).Save(new Dset(t), new WriterOptions { filename = f }));

        var got = Read(m, f);
        Assert.Equal(2, got.data.Count);
        Assert.Equal("12.5", got.data[0]["Amount"]);
        Assert.Equal(new DateTime(2024, 1, 31).ToString(), got.data[0]["Day"]);
        Assert.Equal("Y", got.data[0]["Ok"]);
        Assert.Equal("hi", got.data[0]["Note"]);
        Assert.Equal("7", got.data[1]["Amount"]);
        Assert.Equal("", got.data[1]["Day"]);
        Assert.Equal("N", got.data[1]["Ok"]);
        Assert.Equal(typeof(decimal), got.Schema["Amount"].DataType);
        Assert.Equal(typeof(DateTime), got.Schema["Day"].DataType);
        Assert.Equal(typeof(bool), got.Schema["Ok"].DataType);

        // A row that lacks a key of the first row, or has one more, gets every column.
        var u = new Tbl("uneven");
        u.data.Add(Row("A", "1", "B", "2"));
        u.data.Add(Row("B", "3"));
        u.data.Add(Row("A", "4", "B", "5", "C", "6"));
        f = Path.Combine(TestSetup.Dir(), "uneven.dbf");
        new DbfNet(m).Save(new Dset(u), new WriterOptions { filename = f });
        got = Read(m, f);
        Assert.Equal(new[] { "1,2,", ",3,", "4,5,6" }, got.data.Select(r => r["A"] + "," + r["B"] + "," + r["C"]));
    }

    // B23 on a dBase III file made by another writer: the deleted record is skipped, numbers lose
    // their padding, a blank date reads as "".
    [Fact]
    public void DbfParser_ForeignDbase3File()
    {
        var m = TestSetup.Init();
        var t = Read(m, TestSetup.Data("DBF/people.dbf"));
        Assert.Equal(new[] { "Alpha", "Gamma" }, t.data.Select(r => r["NAME"]));
        Assert.Equal("7", t.data[0]["QTY"]);
        Assert.Equal("120", t.data[1]["QTY"]);
        Assert.Equal("1.5", t.data[0]["PRICE"]);
        Assert.Equal(new DateTime(2020, 5, 6).ToString(), t.data[0]["BORN"]);
        Assert.Equal("", t.data[1]["BORN"]);
        Assert.Equal("T", t.data[0]["ACTIVE"]);
        Assert.Equal(typeof(decimal), t.Schema["QTY"].DataType);
        Assert.Equal("", Dbf.FormatNumber("     "));
    }

    // Extra decimals throw DbfDataTruncateException unless AllowDecimalTruncate is set, which
    // cuts them; a value too wide for its column throws either way.
    [Fact]
    public void DbfRecord_TruncationRule()
    {
        var h = new DbfFile(Encoding.UTF8).Header;
        h.AddColumn(new DbfColumn("N", DbfColumn.DbfColumnType.Number, 6, 2));
        h.AddColumn(new DbfColumn("C", DbfColumn.DbfColumnType.Character, 3, 0));
        var r = new DbfRecord(h);
        Assert.Throws<DbfDataTruncateException>(() => r[0] = "1.234");
        r.AllowDecimalTruncate = true;
        r[0] = "1.239";
        Assert.Equal("  1.23", r[0]);
        Assert.Throws<DbfDataTruncateException>(() => r[0] = "12345.6");
        Assert.Throws<DbfDataTruncateException>(() => r[1] = "abcd");
    }
}
