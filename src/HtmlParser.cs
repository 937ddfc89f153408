using Valdafen;
using System;
using System.IO;

// get data from HTML
// convert online html tables into lines
class HtmlParser : IParser
{
    Manager m;
    public HtmlParser(Manager m) { this.m = m; }
    // filter only TABLE tags from html page
    public Dset GetData(string file) {
        String input = file; // abc.html
        // URLs are downloaded first, and the table name then refers to the downloaded copy.
        if (file.StartsWith("http://") || file.StartsWith("https://"))
        {
            BaseFileOps bf = new BaseFileOps(m);
            input = bf.downloadFile(file);
        }

        Dset data = new Dset(); // table from html page
        Gen g = new Gen();
        HtmlTableParser htp = new HtmlTableParser(m);
        var tbls = htp.ConvertHTMLTablesFromFile(input);
        foreach (var tb in tbls)
        {
            // Tables with no rows, or an empty first row, are dropped.
            if (tb.data.Count > 0 && tb.data[0].Count > 0)
                data.Add(new Tbl(input, tb.data), true, false);
        }
        // Every row is brought to the same column count, since rows in HTML tables can differ in
        // width.
        g.NormalizeColumnsAmountForEveryRow(data, false);

        return data;
    }
}
