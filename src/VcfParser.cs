using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads vCards: one row per card, one column per property (the property name as written, with
/// its parameters, e.g. "TEL;TYPE=CELL"). A property repeated in one card has its values joined
/// with ", ".
/// </summary>
public class VcfParser : BaseFileOps, IParser
{
    public VcfParser(Manager m) : base(m)
    {
    }

    public Dset GetData(string f)
    {
        string tname = Path.GetFileNameWithoutExtension(f);
        var op = new VcfOp();
        var rows = new List<Dictionary<string, string>>();
        Dictionary<string, string> row = null;
        // Folded lines (a line break followed by a space or tab) are joined first.
        string body = readFileBody(f).Replace("\r\n ", "").Replace("\r\n\t", "").Replace("\n ", "").Replace("\n\t", "");
        foreach (var line in op.BodySplit(body))
        {
            var parts = op.SplitOneLine(line);
            string name = parts[0].Trim();
            // The value is everything after the first ':' (a URL keeps its own colons).
            string value = string.Join(":", parts.GetRange(1, parts.Count - 1));
            if (name.ToUpper() == "BEGIN" && value.Trim().ToUpper() == "VCARD")
            {
                row = new Dictionary<string, string>();
                rows.Add(row);
            }
            else if (name.ToUpper() == "END" && value.Trim().ToUpper() == "VCARD")
            {
                row = null;
            }
            else if (row != null && name.Length > 0)
            {
                value = value.Replace("\\n", "\n").Replace("\\N", "\n").Replace("\\,", ",").Replace("\\;", ";").Replace("\\\\", "\\");
                row[name] = row.ContainsKey(name) ? row[name] + ", " + value : value;
            }
        }
        Assertions.IsTrue(rows.Count > 0, "No vCards found in " + f);
        var ds = new Dset(tname);
        ds.Add(new Tbl(tname, rows), false, false);
        return ds;
    }
}
