/*
 * Reads a dBase file through Dbf into a one-table Dset named after the file.
 */
using System.IO;

public class DbfParser : IParser
{
    Manager m;

    public DbfParser(Manager m) {
        this.m = m;
    }

    public Dset GetData(string f) {
        var d = new Dset(Path.GetFileNameWithoutExtension(f));
        var dbase = new Dbf(m);
        var gTable = dbase.ReadTable(f);
        d.Add(gTable, false, false);
        return d;
    }
}
