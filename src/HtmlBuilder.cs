/*
 * Renders tables of string-keyed rows as markup whose pieces all come from a Tags object, so the
 * same code can produce HTML or another tag set. Transform chooses between a flat table with an
 * optional header row and cards, which are small two-column key and value tables, one per row.
 * Values are HTML-encoded, and the style sheet is added, only when the tag set is the HTML one.
 * Save and DsetIntoString title each table with its name and write all tables to one file or to
 * one file per table.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;

public class HtmlBuilder : BaseFileOps, ITextBuilder, IWriter, IDSetBuilder
{
    /// <summary>
    /// Supplies every opening, closing and separator string. Pieces left empty are skipped by
    /// AddIfNotEmpty.
    /// </summary>
    internal Tags tags;
    private ConvTypes ct;
    /// <summary>
    /// Set once FlatTable first writes the application header line, so later flat tables from this
    /// builder skip it. Cards never checks this flag.
    /// </summary>
    private bool warned;
    /// <summary>
    /// In cellFormat the value {0} sits between the opening tag {1} and the closing tag {2}.
    /// </summary>
    private const string cellFormat = "{1} {0} {2}";

    public const string Style = "\r\n<style>\r\nbody {background-color: powderblue;}\r\nh1   {color: blue;}\r\np    {color: red;}\r\n\r\ntable {\r\n    font-size:16px;\r\n    font-family: 'Trebuchet MS', Arial, Helvetica, sans-serif;\r\n    border-collapse: collapse;\r\n    border-spacing: 0;\r\n    width: 100%;\r\n}\r\n\r\n td,  th {\r\n    border: 1px solid #ddd;\r\n    text-align: left;\r\n    padding: 8px;\r\n}\r\n\r\ntr:nth-child(even){background-color: #f2f2f2}\r\n\r\nth {\r\n    padding-top: 11px;\r\n    padding-bottom: 11px;\r\n    background-color: #4CAF50;\r\n    color: white;\r\n}\r\n\r\n.lbl {\r\n    padding-top: 11px;\r\n    padding-bottom: 11px;\r\n    background-color: #4CAF50;\r\n    color: #f2f2f2;\r\n    width:200px;\r\n}\r\n\r\n\r\n</style>\r\n\r\n\r\n";

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    /// <summary>
    /// Stays empty unless the tag set is HTML and addStyle is true. It prefixes every FlatTable and
    /// Cards result.
    /// </summary>
    internal string style = "";

    public HtmlBuilder(Tags theTags, Manager man, bool addStyle = true, ConvTypes t = ConvTypes.FlatTable) : base(man)
    {
        ct = t;
        tags = theTags;
        if (tags.currentType == Tags.html)
        {
            if (addStyle)
            {
                style = Style;
            }
        }
    }

    public string Log()
    {
        return "";
    }

    public bool SupportManyTablesInOneFile
    {
        get { return true; }
    }

    public virtual string Transform(List<Dictionary<string, string>> lines)
    {
        string result = string.Empty;
        ConvTypes type = ct;
        // When the result format options are visible, the ResultCards setting overrides the type
        // given to the constructor. Otherwise that type is used, and any type other than Cards
        // gives a flat table.
        if (m.isVisible("ResultFormatOptions"))
        {
            if (m.O<bool>("ResultCards"))
            {
                type = ConvTypes.Cards;
            }
            else
            {
                type = ConvTypes.FlatTable;
            }
        }
        switch (type)
        {
            case ConvTypes.FlatTable:
                result = FlatTable(lines);
                break;
            case ConvTypes.Cards:
                result = Cards(lines);
                break;
            default:
                result = FlatTable(lines);
                break;
        }
        return result;
    }

    private string Cards(List<Dictionary<string, string>> lines)
    {
        StringBuilder sb = new StringBuilder(style);
        if (m.Profile.r != 5)
        {
            sb.AppendFormat("{0}{1}{2}", tags.header_begin, Manager.Tiko25app, tags.header_end);
        }
        for (int i = 0; i < lines.Count; i++)
        {
            Dictionary<string, string> line = lines[i];
            MakeCard(sb, line);
        }
        return sb.ToString();
    }

    private void MakeCard(StringBuilder sb, Dictionary<string, string> cols)
    {
        AddIfNotEmpty(sb, tags.table_begin);
        foreach (string key in cols.Keys)
        {
            AddIfNotEmpty(sb, tags.tr_begin);
            // The key goes in a label cell and the value in an ordinary cell, giving one row per
            // key.
            sb.AppendFormat(cellFormat, Encode(key), tags.td_lbl_begin, tags.td_end);
            sb.AppendFormat(cellFormat, Encode(cols[key]), tags.td_begin, tags.td_end);
            AddIfNotEmpty(sb, tags.tr_end);
        }
        AddIfNotEmpty(sb, tags.table_end);
        AddIfNotEmpty(sb, tags.new_line);
    }

    private string FlatTable(List<Dictionary<string, string>> lines)
    {
        StringBuilder sb = new StringBuilder(style);
        if (m.Profile.r != 5 && !warned)
        {
            sb.AppendFormat("{0}{1}{2}", tags.header_begin, Manager.Tiko25app, tags.header_end);
            warned = true;
        }
        AddIfNotEmpty(sb, tags.table_begin);
        bool bodyStarted = false;
        for (int i = 0; i < lines.Count; i++)
        {
            Dictionary<string, string> line = lines[i];
            // The header uses the first row's keys and appears only when HeaderOn is true.
            if (i == 0 && HeaderOn)
            {
                AddIfNotEmpty(sb, tags.thead_begin);
                sb.AppendLine();
                MakeHeader(sb, line);
                AddIfNotEmpty(sb, tags.thead_end);
            }
            // The body is opened once, before the first row. An empty list yields only the table's
            // opening and closing pieces.
            if (!bodyStarted)
            {
                AddIfNotEmpty(sb, tags.tbody_begin);
                bodyStarted = true;
            }
            MakeLine(sb, line);
        }
        if (bodyStarted)
        {
            AddIfNotEmpty(sb, tags.tbody_end);
        }
        AddIfNotEmpty(sb, tags.table_end);
        return sb.ToString();
    }

    public virtual void MakeLine(StringBuilder sb, Dictionary<string, string> cols)
    {
        AddIfNotEmpty(sb, tags.tr_begin);
        foreach (string key in cols.Keys)
        {
            string value = cols[key];
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Only CRLF pairs are removed, so a lone LF stays in the value.
                value = value.Replace("\r\n", "");
            }
            sb.AppendFormat(cellFormat, Encode(value), tags.td_begin, tags.td_end);
        }
        AddIfNotEmpty(sb, tags.tr_end);
    }

    public virtual void MakeHeader(StringBuilder sb, Dictionary<string, string> cols)
    {
        // A second row with one end_header_row cell per column is built alongside the header; for
        // example, three keys give three such cells. It is appended only when end_header_row is
        // non-blank.
        StringBuilder endRow = new StringBuilder();
        AddIfNotEmpty(endRow, tags.tr_begin);
        AddIfNotEmpty(sb, tags.tr_begin);
        foreach (string key in cols.Keys)
        {
            endRow.AppendFormat(cellFormat, tags.end_header_row, tags.th_begin, tags.th_end);
            sb.AppendFormat(cellFormat, Encode(key), tags.th_begin, tags.th_end);
        }
        AddIfNotEmpty(sb, tags.tr_end);
        AddIfNotEmpty(endRow, tags.tr_end);
        if (!string.IsNullOrWhiteSpace(tags.end_header_row))
        {
            sb.Append(endRow.ToString());
        }
    }

    private string Encode(string s)
    {
        // For any tag set other than HTML, values pass through unchanged.
        return tags.currentType == Tags.html ? WebUtility.HtmlEncode(s) : s;
    }

    public void AddIfNotEmpty(StringBuilder sb, string s)
    {
        if (!string.IsNullOrEmpty(s))
        {
            sb.Append(s);
        }
    }

    public string resExt()
    {
        return ".html";
    }

    public string Save(Dset ds, WriterOptions wp)
    {
        StringBuilder report = new StringBuilder();
        // In one-file mode the style sheet prefixes the file once, ahead of the titled tables.
        if (wp.AllAsOneFile)
        {
            StringBuilder sb = new StringBuilder(style);
            foreach (Tbl table in ds.tables)
            {
                sb.AppendLine(TabletoString(table));
            }
            WriteToFile(wp.filename, sb.ToString());
            report.AppendLine("saved into " + wp.filename);
        }
        else
        {
            foreach (Tbl table in ds.tables)
            {
                Gen gen = new Gen();
                // The table name and the tag are joined with no separator, giving the folder, a
                // backslash, the name, the tag and .html.
                string fileName = string.Format("{0}\\{1}{2}{3}", wp.foldername, table.name, gen.tag, resExt());
                WriteToFile(fileName, TabletoString(table));
                report.AppendLine(fileName + " created");
            }
        }
        return report.ToString();
    }

    private string TabletoString(Tbl t)
    {
        // The table is titled by a heading with its encoded name, then new_line, then the body
        // from Transform.
        StringBuilder sb = new StringBuilder(string.Format("{0}{1}{2}{3}", tags.header_begin, Encode(t.name), tags.header_end, tags.new_line));
        sb.AppendLine(Transform(t.data));
        return sb.ToString();
    }

    public string DsetIntoString(Dset d)
    {
        StringBuilder sb = new StringBuilder();
        // Every table gets its titled section, even one with no rows.
        foreach (Tbl table in d.tables)
        {
            sb.AppendLine(TabletoString(table));
        }
        return sb.ToString();
    }

    public string Transform(Dset data, bool dry)
    {
        return DsetIntoString(data);
    }
}
