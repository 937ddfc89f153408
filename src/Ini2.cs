using System.Collections.Generic;
using System.IO;
using System.Text;

public class Ini2 : BasePropBuilder, IParser, IDSetBuilder
{
    Gen g;
    public const string File = "File";
    public const string Section = "Section";
    public const string Name = "SettingName";
    public const string Value = "SettingValue";

    public Ini2(Manager man) : base(man)
    {
        g = new Gen();
    }

    public Dset GetData(string f)
    {
        // get valid value name for internal use of this file
        string tableName = g.MakeValName(0,Path.GetFileNameWithoutExtension(f), "Ini" ); // file name converted onto valid name
        Dset rootD = new Dset(tableName);

        var parser = new IniParser.FileIniDataParser();
        // Lines starting with '#' are treated as comments and never become rows.
        parser.Parser.Configuration.CommentString = "#";
        // so it ignores invalid lines in the file
        parser.Parser.Configuration.SkipInvalidLines = true;
        parser.Parser.Configuration.ThrowExceptionsOnError = false;

        // read the lines into model
        var data = parser.ReadFile(f);

        // check that we got something
        Assertions.IsTrue(data.Sections.Count > 0, "Input file is not valid INI file");

        // One table holds the settings from every section, and each row records its own section
        // name.
        Tbl table = new Tbl(tableName);// actually table
        foreach (var sec in data.Sections)
        {
            // anonymous key values line amounter
            int keyAmount = 0;
            // for each line (or named group - section
            foreach (var key in sec.Keys)
            {
                // Rows are kept only for non-null keys with a non-blank key name. Both sides of
                // the OR test the same value, so the test amounts to a single non-blank check.
                if (key != null && (!string.IsNullOrWhiteSpace(key.KeyName) || !string.IsNullOrWhiteSpace(key.KeyName)))
                {
                    Dictionary<string, string> row = new Dictionary<string, string>();
                    var keyName = key.KeyName;
                    // The null branch can never run once the filter above has passed, so the
                    // generated "Key" + n names are never produced here.
                    if(keyName == null)
                    {
                        keyName = "Key" + keyAmount;
                        keyAmount++;
                    }
                    // add facility row
                    row.Add(File, tableName);
                    row.Add(Section, sec.SectionName);
                    row.Add(Name, keyName);
                    // A null value is stored as an empty string so that every row carries all four
                    // columns.
                    row.Add(Value, key.Value == null ? "" : key.Value);
                    table.data.Add(row);
                }
            }
        }
        rootD.Add(table, false, false);

        return rootD;
    }


    public string Transform(Dset data, bool dry)
    {
        // Rows from every table are merged by section name. The same section name in two tables
        // ends up as a single section.
        Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();
        StringBuilder sb = new StringBuilder();

        // fill sections with values
        foreach(Tbl table in data.tables)
        {
            foreach(Dictionary<string,string> row in table.data)
            {
                string sn = Prop(Section,row,"Default");
                string name = Prop(Name,row,"Default");
                string value = Prop(Value, row, "");
                // store current section settings into value
                Dictionary<string, string> currSection = new Dictionary<string, string>();
                if (sections.ContainsKey(sn))
                    currSection = sections[sn];
                else
                {
                    // create new section
                    sections[sn] = currSection;
                }
                // A duplicate name within a section is renamed through MakeValName rather than
                // overwriting the earlier value.
                if (currSection.ContainsKey(name))
                {
                    // setting with such name is already in this section,
                    // need to change its name not to over-write previous setting
                    name = g.MakeValName(0, name, "Field");
                }
                currSection[name] = value;
            }
        }

        // create text
        foreach (string sectName in sections.Keys)
        {
            // Section and key names are passed through MakeValName before output, with
            // "Section" and "Field" as fallbacks.
            var sn = g.MakeValName(0, sectName, Section);
            sb.AppendFormat("\r\n[{0}]", sn);
            foreach (string key in sections[sectName].Keys)
            {
                var k = g.MakeValName(0, key, "Field");
                sb.AppendFormat("\r\n{0}={1}", k, sections[sectName][key]);
            }
            sb.AppendLine();
        }

        return sb.ToString();

    }

    /// <summary>
    /// Writes one table as a section named after the table. Rows after the first get their row
    /// index added to each key name, so repeated columns stay distinct; for example, row 2's
    /// "Amount" is written as Amount2. Blank values are skipped.
    /// </summary>
    private void AppendTable(StringBuilder sb, Tbl table,int tab)
    {
        sb.AppendFormat("\r\n[{0}]", g.MakeValName(tab, table.name, Section));
        int lineAmount = 0;
        foreach (var row in table.data)
        {
            foreach (var keyValue in row)
            {
                if (!string.IsNullOrWhiteSpace(keyValue.Value))
                {
                    if (lineAmount > 0)
                    {
                        // add key with amount if it is not first key in table
                        sb.AppendFormat("\r\n{0}{2}={1}", g.MakeValName(lineAmount,keyValue.Key,"Key"), keyValue.Value, lineAmount);
                    }
                    else
                    {
                        sb.AppendFormat("\r\n{0}={1}", g.MakeValName(lineAmount,keyValue.Key, "Key"), keyValue.Value);
                    }
                }
            }
            // The counter goes up once per row, not once per key, so every key in a row shares the
            // same suffix.
            lineAmount++;
        }
    }
}
