/*
 * Turns tables of string-keyed rows into delimited text, by default comma-separated with each
 * field wrapped in double quotes. Every field passes through Safe, which blanks out line breaks
 * and quotes, so a field can never end its row or its quoting early. Rows become lines in the
 * order their dictionaries enumerate, with an optional header taken from the first row's keys. A
 * whole data set can go into one file or one file per table. A stream of records is first run
 * through its filters and then written one file per table, record by record.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

public class DelimitedBuilder : BaseFileOps, ITextBuilder, IWriter, IDSetBuilder, IStrimWriter
{
    private string Delimiter;
    private bool QuoteWrap;

    public string Log()
    {
        return "";
    }

    /// <summary>
    /// Default characters that Safe replaces with a space in every field. A non-null badChars array
    /// given to the constructor replaces this set entirely rather than adding to it.
    /// </summary>
    private readonly char[] bad = new char[] { '\r', '\n', '"' };

    public DelimitedBuilder(string delimiter = ",", bool quoteWrap = true, char[] badChars = null)
    {
        Delimiter = delimiter;
        QuoteWrap = quoteWrap;
        if (badChars != null)
        {
            bad = badChars;
        }
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {
        // The header is written unless "DoNotWriteHeader" is set.
        return Transform(lines, !m.O<bool>("DoNotWriteHeader"));
    }

    /// <summary>
    /// Needs at least one row when writeHeader is true, because the header reads the keys of
    /// lines[0]. Values are emitted in each row's own key order, not matched by key to the header.
    /// Every line, the header included, ends in CRLF.
    /// </summary>
    public string Transform(List<Dictionary<string, string>> lines, bool writeHeader)
    {
        StringBuilder sb = new StringBuilder();
        if (writeHeader)
        {
            bool first = true;
            foreach (KeyValuePair<string, string> column in lines[0])
            {
                // The first flag puts the delimiter only between columns, so keys a, b and c give
                // "a","b","c" with no trailing delimiter.
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(Delimiter);
                }
                sb.Append(Safe(column.Key));
            }
            sb.Append("\r\n");
        }
        foreach (Dictionary<string, string> line in lines)
        {
            bool first = true;
            foreach (KeyValuePair<string, string> column in line)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(Delimiter);
                }
                sb.Append(Safe(column.Value));
            }
            sb.Append("\r\n");
        }
        return sb.ToString();
    }

    public bool SupportManyTablesInOneFile
    {
        get { return false; }
    }

    public string Safe(string value)
    {
        // Formatting with {0} turns a null value into an empty string, so a null field comes out
        // as "" when quoting is on.
        string result = string.Format("{0}", value);
        foreach (char c in bad)
        {
            // Example: the value a"b becomes a b and then "a b". Because quotes never survive this
            // step, no quote escaping is needed inside the wrapper.
            result = result.Replace(c, ' ');
        }
        if (QuoteWrap)
        {
            result = "\"" + result + "\"";
        }
        return result;
    }

    public string resExt()
    {
        return ".csv";
    }

    public string Save(Dset ds, WriterOptions wop)
    {
        // Runs over the whole data set before either branch writes anything.
        g.NormalizeColumnsAmountForEveryRow(ds, true);
        StringBuilder report = new StringBuilder();
        // An empty folder name forces single-file output even when AllAsOneFile is off.
        if (wop.AllAsOneFile || wop.FolderNameIsEmpty)
        {
            WriteToFile(wop.filename, DsetIntoString(ds));
            report.AppendLine("saved into " + wop.filename);
        }
        else
        {
            // One Gen serves the whole call, so every table in this save uses the same tag. A file
            // name is the folder, the table name, "-", the tag and wop.extenstion rather than
            // resExt.
            Gen gen = new Gen();
            bool nothingSaved = true;
            foreach (Tbl table in ds.tables)
            {
                if (table.data != null && table.data.Count > 0)
                {
                    string fileName = wop.foldername + "\\" + table.name + "-" + gen.tag + wop.extenstion;
                    WriteToFile(fileName, Transform(table.data, !m.O<bool>("DoNotWriteHeader")));
                    report.AppendLine(fileName + " created.");
                    nothingSaved = false;
                }
            }
            // Fails when every table was null or empty, so that this branch wrote nothing.
            Assertions.IsFalse(nothingSaved, "No data converted from input files.", new string[0]);
        }
        return report.ToString();
    }

    public string DsetIntoString(Dset d)
    {
        StringBuilder sb = new StringBuilder();
        bool writeHeader = !m.O<bool>("DoNotWriteHeader");
        foreach (Tbl table in d.tables)
        {
            // Empty tables are skipped and do not use up the header, which goes only with the
            // first non-empty table. AppendLine adds a blank line after each table's final CRLF.
            if (table.data.Count == 0) continue;
            sb.AppendLine(Transform(table.data, writeHeader));
            if (writeHeader)
            {
                writeHeader = false;
            }
        }
        return sb.ToString();
    }

    public string Transform(Dset data, bool dry)
    {
        return DsetIntoString(data);
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    public string Save(DStrim stream, List<IStrimFilter> filters, WriterOptions wo)
    {
        DStrim current = stream;
        // Checked on the unfiltered stream, before any filter runs.
        Assertions.IsTrue(current.files.Count > 0, "No data converted from input files.");
        foreach (IStrimFilter filter in filters)
        {
            // Filters run in list order, and each one receives the previous one's output.
            current = filter.Process(current, false);
        }
        StringBuilder report = new StringBuilder();
        // With a blank folder name no file is written, yet the report still ends with All Done.
        if (!string.IsNullOrWhiteSpace(wo.foldername))
        {
            foreach (FileStrim file in current.files)
            {
                foreach (TblStrim table in file.tables)
                {
                    string fileName = wo.foldername + "\\" + table.name + "-" + g.tag + wo.extenstion;
                    m.PlayEffect("Status", new string[] { "Saving " + fileName });
                    // Each table's file starts with a header row unless "DoNotWriteHeader" is set.
                    bool writeHeader = !m.O<bool>("DoNotWriteHeader");
                    using (FileStream fs = File.Create(fileName))
                    {
                        using (StreamWriter writer = new StreamWriter(fs))
                        {
                            foreach (StrimRecord record in table)
                            {
                                // When a header is due, it is built from the first record's keys
                                // into the same buffer as that record's values, so both go out in
                                // one Write. writeHeader is then cleared for the rest of this
                                // table.
                                bool first = true;
                                Dictionary<string, string> body = record.body;
                                StringBuilder line = new StringBuilder();
                                if (writeHeader)
                                {
                                    first = true;
                                    foreach (KeyValuePair<string, string> column in body)
                                    {
                                        if (first)
                                        {
                                            first = false;
                                        }
                                        else
                                        {
                                            line.Append(Delimiter);
                                        }
                                        line.Append(Safe(column.Key));
                                    }
                                    line.Append("\r\n");
                                    writeHeader = false;
                                }
                                first = true;
                                foreach (KeyValuePair<string, string> column in body)
                                {
                                    if (first)
                                    {
                                        first = false;
                                    }
                                    else
                                    {
                                        line.Append(Delimiter);
                                    }
                                    line.Append(Safe(column.Value));
                                }
                                line.Append("\r\n");
                                writer.Write(line.ToString());
                            }
                            writer.Flush();
                            writer.Close();
                            report.AppendLine(fileName + "  created.");
                        }
                    }
                }
            }
        }
        m.PlayEffect("Status", new string[] { "All Done." });
        report.AppendLine("All Done.");
        return report.ToString();
    }

    public bool OkToSaveAllInOneFile(DStrim data)
    {
        // Save for streams does not consult this value.
        return false;
    }
}
