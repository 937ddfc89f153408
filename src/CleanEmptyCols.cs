/*
 * Removes, from every table, any column that is blank in every row.
 */
using System.Collections.Generic;

public class CleanEmptyCols:IDsetFilter
{
        public string Log()
        {
            return "";
        }

        public Dset Process(Dset d, bool dry)
    {
        foreach (Tbl t in d.tables)
            t.data = Process(t.data);

        return d;
    }

        List<Dictionary<string,string>> Process(List<Dictionary<string,string>> data)
        {

            Dictionary<string, int> cols = new Dictionary<string, int>();
            // The first blank value of a column stores 0 and each later blank adds 1. The count is
            // therefore one less than the number of blanks.
            foreach (var row in data)
                foreach (string col in row.Keys)
                        if (!row.ContainsKey(col) || string.IsNullOrWhiteSpace(row[col]))
                            if (!cols.ContainsKey(col))
                            cols[col]=0; else cols[col]=cols[col]+1;

            var rdata = new List<Dictionary<string, string>>();
            foreach (var row in data)
            {
                var rrow = new Dictionary<string, string>();
                foreach (string col in row.Keys)
                    if (!cols.ContainsKey(col) || cols[col] != data.Count - 1)
                        rrow[col] = row[col];
                rdata.Add(rrow);
            }

            return rdata;

    }
}
