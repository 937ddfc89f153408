/*
 * Reads a delimited file into a one-table Dset named after the file. It detects the separator
 * first, parses with it, and builds a table named with the full path. Outer quotes are then
 * stripped from the fields.
 */
using System.IO;

public class CsvParser : IParser
{
    Manager m;
    BaseFileOps bp;

    public CsvParser(Manager m) {
        this.m = m;
        bp = new BaseFileOps(m);
    }

    Dset IParser.GetData(string f) {
        var res = new Dset(Path.GetFileNameWithoutExtension(f));
        CsvSeparatorDetector csd = new CsvSeparatorDetector(m);
        char separator = csd.Detect(f);
        // using normal parser for detected separator
        DelimitedParser fp = new DelimitedParser(new CsvOp(new char[] { separator }));
        var lines = fp.linesFromFile(f);
        var table = new Tbl(f, lines);
        res.Add(table, false, false);
        UnwrapQuotes uq = new UnwrapQuotes(true); // delete excessive external quotes in fields
        return uq.Process(res, false);
    }
}
