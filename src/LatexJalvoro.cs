/*
 * Writes every non-empty table of a Dset into one LaTeX document, each as a section holding a
 * centered tabular. Save checks that the first table has rows and has the BaseFileOps helper
 * normalize the rows. It then starts the text with LatexHeader, adds a title block when
 * man.Profile.r is not 5, calls Process for each table with rows, and writes the text through
 * bp.WriteToFile. texSafe escapes every section name, heading and cell. The parameterless
 * constructor leaves man and bp null, while Save uses both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;

public class LatexJalvoro : IWriter
{
    Manager man;
    BaseFileOps bp;
    public LatexJalvoro()
    {
    }
    public LatexJalvoro(Manager man)
    {
        this.man = man;
        this.bp = new BaseFileOps(man);
    }

    /// <summary>
    /// Order matters: "\r\n" is removed before the lone "\n" and "\r". The verbatim @"\\" is two
    /// backslashes, removed before texSafe escapes single backslashes.
    /// </summary>
    string[] badchar = new string[] { "\r\n", "\n", "\r", @"\\" };
    public const string LatexHeader = "\r\n\\documentclass{article}\r\n\\usepackage[utf8]{inputenc}\r\n\\usepackage{array}\n\\usepackage{wrapfig}\n\\usepackage{multirow}\r\n";

    private void Process(Tbl t, System.Text.StringBuilder sb)
    {
        sb.AppendLine(@"\section{" + texSafe(t.name ?? "") + "}");
        sb.AppendLine(@"\begin{center}");
        string columnSpec = "";
        string heading = "";
        // The keys of the first row decide the columns. This relies on the normalization done in
        // Save so every row has the same keys in the same order. Save passes no empty table.
        foreach (var item in t.data[0].Keys)
        {
            // Each column is a fixed 5em paragraph column followed by a rule, so three keys give
            // "| m{5em} |m{5em} |m{5em} |".
            columnSpec += "m{5em} |";
            heading += texSafe(item) + " & ";
        }
        sb.AppendLine(@"\begin{tabular}{| " + columnSpec + "} ");
        sb.AppendLine("\\hline");
        // Each heading cell ends in " & ", so dropping the last two characters removes the
        // trailing "& " before the row end.
        sb.AppendLine(heading.Remove(heading.Length - 2, 2) + @"\\");
        foreach (var item in t.data)
        {
            sb.AppendLine();
            sb.AppendLine("\\hline");
            bool secondplus = false;

            foreach (var item2 in item.Keys)
            {
                // secondplus puts " & " only between cells, never before the first one.
                if (!secondplus)
                    secondplus = true;
                else
                    sb.Append(" & ");
                sb.Append(texSafe(item[item2]));
            }
            sb.Append(@"\\");
        }
        sb.AppendLine();
        sb.AppendLine("\\hline");
        sb.AppendLine(@"\end{tabular}");
        sb.AppendLine(@"\end{center}");
    }

    /// <summary>
    /// Removes line breaks and literal double backslashes, then escapes the LaTeX special
    /// characters.
    /// </summary>
    string texSafe(string v)
    {
        string ret = v;
        foreach (var item in badchar)
        {
            ret = ret.Replace(item, "");
        }
        // Backslashes are escaped before the loop below, so the backslashes that loop adds in
        // front of &, % and the rest are not escaped again.
        ret = ret.Replace(@"\", @"\textbackslash ");
        foreach (var c in new[] { "&", "%", "_", "#", "$", "{", "}" })
        {
            ret = ret.Replace(c, @"\" + c);
        }
        // ~ and ^ are replaced last because their replacements contain braces, which the loop
        // above would otherwise escape.
        return ret.Replace("~", @"\textasciitilde{}").Replace("^", @"\textasciicircum{}");
    }

    public string Save(Dset ds, WriterOptions wp)
    {
        // Only the first table is checked for rows. A later empty table is left out.
        Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
        string ret = string.Empty;

        Assertions.IsTrue(ds.tables[0].data.Count > 0, "No data converted from input files.");
        bp.g.NormalizeColumnsAmountForEveryRow(ds, true);

        var sb = new System.Text.StringBuilder(LatexHeader);
        sb.AppendLine(@"\begin{document}");
        if (man.Profile.r != 5)
        {
            sb.AppendLine(@"\title{This is demo table with partial data.Unlock app for complete table.}");
            sb.AppendLine(@"\author{dalrerasoftware.com}");
            sb.AppendLine(@"\date{" + DateTime.Now.ToShortDateString() + "}");
            sb.AppendLine(@"\maketitle");
        }

        // Tables with no rows produce no section.
        foreach (var item in ds.tables.Where(t => t.data.Count > 0))
        {
            Process(item, sb);
        }

        sb.AppendLine();
        sb.AppendLine(@"\end{document}");
        bp.WriteToFile(wp.filename, sb.ToString());
        ret = "Saved into :" + wp.filename;
        Assertions.IsFalse(false, "No data converted from input files.");
        return ret;
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    public bool SupportManyTablesInOneFile { get { return true; } }
}
