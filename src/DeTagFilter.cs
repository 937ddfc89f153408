/*
 * Strips every markup-like tag from each cell value of each table, replacing each table's rows in
 * the given Dset and returning that same Dset.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public class DeTagFilter : IDsetFilter
{
    public string Log()
    {
        return "";
    }

    public Dset Process(Dset a, bool dry)
    {
        foreach (var t in a.tables)
        {
            t.data = ProcessTable(t);
        }

        return a;
    }

    public string removeWraps(string v)
    {
        // The regex runs only when both angle brackets occur; the lazy pattern removes each
        // shortest tag, so "<b>Total</b> 5" becomes "Total 5".
        if (!string.IsNullOrWhiteSpace(v) && v.IndexOf("<") >= 0 && v.IndexOf(">") >= 0)
        {
            return System.Text.RegularExpressions.Regex.Replace(v, "<.*?>", String.Empty);
        }

        return v;
    }

    private List<Dictionary<string, string>> ProcessTable(Tbl t)
    {
        var list = new List<Dictionary<string, string>>();

        foreach (var r in t.data)
        {
            // Each row is rebuilt as a new dictionary; column names are copied unchanged and only
            // values are stripped.
            Dictionary<string, string> row = new Dictionary<string, string>();

            foreach (var c in r.Keys)
            {
                row[c] = removeWraps(r[c]);
            }

            list.Add(row);
        }

        return list;
    }
}//DeTagFilter
