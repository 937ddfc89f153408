using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

/// <summary>
/// Tags, names and column helpers shared by the parsers and writers. The tags are fixed per
/// instance, so every file written with one Gen shares one tag.
/// </summary>
public class Gen
{
    private readonly DateTime created = DateTime.Now;

    /// <summary>A file-name-safe time stamp with a dash, e.g. 20240131-235959.</summary>
    public string tag { get { return created.ToString("yyyyMMdd-HHmmss"); } }

    /// <summary>A short time stamp without a dash, for sheet and picture names.</summary>
    public string tagNoDashShort { get { return created.ToString("HHmmss"); } }

    /// <summary>
    /// Keeps ASCII letters and digits only; a blank result gives prefix+index, and a leading digit
    /// gets prefix+index in front. (3, "1st Name", "col") gives col31stName.
    /// </summary>
    public string MakeValName(int index, string value, string prefix = "Col")
    {
        var n = prefix + index;
        if (string.IsNullOrWhiteSpace(value))
            return n;
        value = Regex.Replace(value, "[^a-zA-Z0-9]", "");
        if (value.Length == 0)
            return n;
        if (char.IsDigit(value[0]))
            value = n + value;
        return value;
    }

    /// <summary>
    /// Pads the rows with "" so all share one key set in one order: the union of the keys of all
    /// tables when acrossAllTables is true, else of each table on its own.
    /// </summary>
    public void NormalizeColumnsAmountForEveryRow(Dset ds, bool acrossAllTables = false)
    {
        if (acrossAllTables)
        {
            var cols = GetAllColumnsFromTable(ds.tables.SelectMany(t => t.data).ToList());
            ds.tables.ForEach(t => Normalize(t.data, cols));
        }
        else
        {
            ds.tables.ForEach(t => NormalizeColumnsAmountForEveryRow(t));
        }
    }

    public void NormalizeColumnsAmountForEveryRow(Tbl t, bool acrossAllTables = false)
    {
        Normalize(t.data, GetAllColumnsFromTable(t.data));
    }

    private void Normalize(List<Dictionary<string, string>> rows, List<string> cols)
    {
        foreach (var row in rows)
        {
            if (row.Keys.SequenceEqual(cols))
                continue;
            var old = new Dictionary<string, string>(row);
            row.Clear();
            foreach (var c in cols)
                row[c] = old.TryGetValue(c, out var v) ? v : "";
        }
    }

    public string SafeVal(Dictionary<string, string> row, string key, string def)
    {
        return row.TryGetValue(key, out var v) && v != null ? v : def;
    }

    /// <summary>The union of the keys of all rows, in first-seen order.</summary>
    public List<string> GetAllColumnsFromTable(List<Dictionary<string, string>> lines)
    {
        return lines.SelectMany(l => l.Keys).Distinct().ToList();
    }

    public string FormatXml(string xml)
    {
        var doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xml);
        return new FormatXml().Beautify(doc);
    }

    public string getFirstNonEmptyField(Dictionary<string, string> row, params string[] keys)
    {
        foreach (var k in keys)
        {
            if (row.TryGetValue(k, out var v) && !string.IsNullOrWhiteSpace(v))
                return v;
        }
        return "";
    }

    public List<string> DicIntoList(Dictionary<string, string> row, bool values)
    {
        return values ? row.Values.ToList() : row.Keys.ToList();
    }

    /// <summary>Drops the characters that are not ASCII.</summary>
    public string StripUnicode(string s)
    {
        return s == null ? s : Regex.Replace(s, @"[^\u0000-\u007F]", "");
    }

    /// <summary>Column name to the longest value length over all rows (0 when all are empty).</summary>
    public Dictionary<string, int> MaxLen(List<Dictionary<string, string>> lines)
    {
        var ret = new Dictionary<string, int>();
        foreach (var c in GetAllColumnsFromTable(lines))
            ret[c] = lines.Max(l => l.TryGetValue(c, out var v) && v != null ? v.Length : 0);
        return ret;
    }

    public void MakeSureTableNamesExists(Dset ds, string prefix)
    {
        for (int i = 0; i < ds.tables.Count; i++)
        {
            if (string.IsNullOrWhiteSpace(ds.tables[i].name))
                ds.tables[i].name = prefix + i;
        }
    }

    /// <summary>Appends name, made unique when it is already in the list.</summary>
    public void AddHeader(string name, List<string> headers)
    {
        var n = name;
        for (int i = 1; headers.Contains(n); i++)
            n = name + i;
        headers.Add(n);
    }

    /// <summary>The folder of the default Firefox profile (the one with Default=1, else the first).</summary>
    public string ReadFirefoxProfile()
    {
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox");
        var ini = File.ReadAllLines(Path.Combine(root, "profiles.ini"));
        string path = null, found = null;
        bool relative = true, foundRelative = true, isDefault = false;
        foreach (var line in ini.Concat(new[] { "[" }))
        {
            if (line.StartsWith("["))
            {
                if (path != null && (found == null || isDefault))
                {
                    found = path; foundRelative = relative;
                    if (isDefault) break;
                }
                path = null; relative = true; isDefault = false;
                continue;
            }
            if (line.StartsWith("Path=")) path = line.Substring(5);
            if (line.StartsWith("IsRelative=")) relative = line.EndsWith("1");
            if (line == "Default=1") isDefault = true;
        }
        Assertions.IsTrue(found != null, "Cannot find Firefox profile");
        return foundRelative ? Path.Combine(root, found.Replace('/', Path.DirectorySeparatorChar)) : found;
    }

    public string Host(string url)
    {
        return new Uri(url).Host;
    }

    public IEnumerable<Dictionary<string, string>> FindAll(Dictionary<string, string> row, List<Dictionary<string, string>> rows)
    {
        var dc = new DictionaryComparer();
        return rows.Where(r => dc.Equals(r, row));
    }

    public string CleanFileName(string name)
    {
        var bad = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
        return new string(name.Where(ch => !bad.Contains(ch)).ToArray());
    }

    public bool AnyNotNull(params object[] values)
    {
        return values.Any(v => v != null);
    }

    /// <summary>The row plus the fields of extra that the row lacks.</summary>
    public Dictionary<string, string> Add(Dictionary<string, string> row, Dictionary<string, string> extra)
    {
        foreach (var kv in extra)
        {
            if (!row.ContainsKey(kv.Key))
                row[kv.Key] = kv.Value;
        }
        return row;
    }

    public DateTime FromExcelSerialDate(double serial)
    {
        return DateTime.FromOADate(serial);
    }
}
