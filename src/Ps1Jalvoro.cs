using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using YamlDotNet.Serialization;

/*
 * writes powerShell file
 * INPUT = 1 fileset with one or more tables
 * OUTPUT = 1 ps1 file
 * creates array for every table
 * 
 * 
 */
class Ps1Jalvoro : IDSetBuilder
{
    Manager man;
    Gen g;
    public Ps1Jalvoro(Manager man)
    {
        this.man = man;
        g = new Gen();
    }

    public string Transform(Dset data, bool dry)
    {
        // Every row is padded to the same columns first, so each hashtable gets identical keys.
        g.NormalizeColumnsAmountForEveryRow(data, true);

        StringBuilder sb = new StringBuilder();
        foreach (Tbl t in data.tables)
        {
            Transform(t, sb, dry);
        }
        return sb.ToString();
    }

    void Transform(Tbl t, StringBuilder sb, bool dry)
    {
        // Each table becomes one array variable of hashtables, named from its index and name.
        string tableName = "$" + g.MakeValName(t.index, t.name,"t");

        sb.AppendLine(tableName + "=@()"); 

        foreach (Dictionary<string, string> row in t.data)
        {
            sb.AppendLine(tableName + "+=(@{");
            foreach (string column in row.Keys)
            {
                // Inside a single-quoted PowerShell string, a quote (' or a typographic single
                // quote, which PowerShell also takes as one) is written by doubling it.
                sb.AppendLine("'" + Regex.Replace(column, "['\u2018\u2019\u201a\u201b]", "$0$0") + "' = '" + Regex.Replace(row[column] ?? "", "['\u2018\u2019\u201a\u201b]", "$0$0") + "'");
            }
            sb.AppendLine("})");
        }
        
    }
}
