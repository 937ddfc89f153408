/*
 * Detects the file's separator, splits its lines into one table and returns the dataset after
 * UnwrapQuotes has processed it; the dataset is named after the file without extension while the
 * table carries the full path.
 */
using System.Data.SQLite;
using System.IO;
using System.Windows;

/*
 * Opens csv,tsv,pipe delimited files
 */
public class PipeParser : IParser
{
    Manager m;

    BaseFileOps bp;

    public PipeParser(Manager m)
    {
        this.m = m;
        bp = new BaseFileOps(m);
    }

    public Dset GetData(string f)
    {
        
        Dset ret = new Dset(Path.GetFileNameWithoutExtension(f));

        CsvSeparatorDetector s = new CsvSeparatorDetector(m);
        char sep = s.Detect(f);
        DelimitedParser par = new DelimitedParser(new CsvOp(new[] { sep }));
        Tbl res = new Tbl(f, par.linesFromFile(f, false, null, 0));
        ret.Add(res, false, false);

        UnwrapQuotes u = new UnwrapQuotes(true);
        return u.Process(ret, false);
    }
}
