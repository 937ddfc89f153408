/*
 * Compares every pair of tables in a data set and, for each pair, collects the records found in
 * only one of the two tables. Save passes that result to the wrapped writer and returns a text
 * summary followed by the writer's own return string. Transform builds the same comparison but
 * discards it and returns only the summary. Both go through the private Diff overloads, which fill
 * the shared StringBuilder as they run.
 */
using System;
using System.Linq;
using System.Text;
using ZenreNex;

class FindDifferences : IDSetBuilder, IWriter
{
	Manager manager;
	IWriter writer;
    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }
    public FindDifferences(Manager manager, IWriter w) {
        this.manager = manager;
        this.writer = w;
    }
    public bool SupportManyTablesInOneFile
    {
        get { return writer.SupportManyTablesInOneFile; }
    }

    public string Save(Dset ds, WriterOptions wp)
    {
        var stat = new StringBuilder();
        var diff = Diff(ds,stat);
        var ret =  writer.Save(diff, wp);
        stat.AppendLine(ret);
        return stat.ToString();
    }

    private Dset Diff(Dset data, StringBuilder stat)
    {
        var ret = new Dset("Finding difference result");
        foreach (var tbl in data.tables)
        {
            foreach (var otbl in data.tables)
            {
                // Comparing positions keeps each unordered pair once and skips a table paired with
                // itself; tables A, B and C yield A–B, A–C and B–C.
                if (data.tables.IndexOf(tbl) < data.tables.IndexOf(otbl))
                {
                    ret.Add(Diff(tbl, otbl, stat));
                }
            }
        }
        return ret;
    }
    private Dset Diff(Tbl t1, Tbl t2, StringBuilder stat)
    {
        var dcomp = new DictionaryComparer();
        string title =  string.Format("Differences between {0} and {1}", t1.name, t2.name);
        var ret = new Dset(title);
        // Rows are matched by the dictionary comparer, and Except also collapses duplicate rows
        // within t1, so the count is of distinct unmatched rows.
        var only = t1.data.Except(t2.data,  dcomp).ToList();
        var name = string.Format("{2} records into {0} but not in {1} ",t1.name, t2.name, only.Count);
        ret.Add(new Tbl(name, only));
        
        var only2 = t2.data.Except(t1.data, dcomp).ToList();
        var name2 = string.Format("{2} records into {0} but not in {1}", t2.name, t1.name, only2.Count);
        ret.Add(new Tbl(name2, only2));
        // Identical tables still add two empty result tables to the output set; only the summary
        // line is shortened.
        if (only.Count==0 && only2.Count== 0)
        {
            stat.AppendFormat("\r\n {0} and {1} have indentical data.", t1.name, t2.name);
            return ret;
        }
        stat.AppendLine(title);
        stat.AppendLine(name);
        stat.AppendLine(name2);

        
        return ret;
    }

    public string Transform(Dset data, bool dry)
    {
        var stat = new StringBuilder();
        Diff(data, stat);
        return stat.ToString();
    }
}
