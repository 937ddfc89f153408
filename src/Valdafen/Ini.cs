using IniParser.Model;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valdafen
{
    class Ini : IParser, IDSetBuilder
    {
        private Manager m;
        private Gen g;

        public Ini(Manager man)
        {
            m = man;
            g = new Gen();
        }

        public Dset GetData(string f)
        {
            var d = new Dset(g.MakeValName(0, Path.GetFileNameWithoutExtension(f), "Ini"));

            var parser = new IniParser.FileIniDataParser(new BlankKeyParser());
            // Lines starting with # are comments, and lines that are not INI (such as ; comments)
            // are skipped. Parse errors do not throw here, so the check below rejects files that
            // yield no sections.
            parser.Parser.Configuration.CommentString = "#";
            parser.Parser.Configuration.SkipInvalidLines = true;
            parser.Parser.Configuration.ThrowExceptionsOnError = false;
            var data = parser.ReadFile(f);
            Assertions.IsTrue(data.Sections.Count > 0, "Input file is not valid INI file");
            foreach (var section in data.Sections)
            {
                // Each section becomes a table holding one row whose columns are the section's
                // keys.
                var table = new Tbl(section.SectionName);
                var line = new Dictionary<string, string>();
                var i = 0; //for case if there are no names of keys;
                foreach (KeyData key in section.Keys)
                {
                    if (key != null)
                    {
                        if(!string.IsNullOrWhiteSpace(key.KeyName) || ! string.IsNullOrWhiteSpace(key.Value))
                        {
                            var keyName = key.KeyName;
                            if(string.IsNullOrWhiteSpace(keyName))
                            {
                                keyName = "Key" + i;
                                i++;
                            }
                            // Null values are stored as empty strings. A key name repeated within
                            // a section makes Add throw.
                            line.Add(keyName, key.Value == null ? "" : key.Value);
                        }
                    }
                }

                table.data.Add(line);

                d.Add(table, false, false);
            }

            return d;
        }

        // The INI library refuses a key with no name (a line such as "=value"). Here a run of
        // spaces, one longer for each such key, stands for the name, so GetData names it Key0, Key1, ...
        class BlankKeyParser : IniParser.Parser.IniDataParser
        {
            string blank = "";
            protected override string ExtractKey(string s)
            {
                var k = base.ExtractKey(s);
                return k.Length > 0 ? k : blank += " ";
            }
        }

        public string Transform(Dset data, bool dry)
        {
            var sb = new StringBuilder();
            var index = 0;
            foreach (var table in data.tables)
            {
                AppendTable(sb, table, index);
                index++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Blank values are skipped. From the second row on, the row number is appended to the key,
        /// e.g. key Port in row 2 is written as Port2=….
        /// </summary>
        private void AppendTable(StringBuilder sb, Tbl table, int tab)
        {
            sb.AppendFormat("\r\n[{0}]", g.MakeValName(tab, table.name, "Section"));
            int line = 0;
            foreach (var l in table.data)
            {
                foreach (var key in l.Keys)
                { 
                    if(!string.IsNullOrWhiteSpace(l[key]))
                        if (line > 0)
                            sb.AppendFormat("\r\n{0}{2}={1}", g.MakeValName(line, key, "Key"), l[key], line);
                        else
                            sb.AppendFormat("\r\n{0}={1}", g.MakeValName(line, key, "Key"), l[key]);
                }
                line++;
            }
        }
    }
}
