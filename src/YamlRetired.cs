/*
 * Flattens a YAML file into one table of string rows like the node-based parser, but walks the
 * plain objects YamlDotNet's Deserializer returns: dictionaries for mappings, object lists for
 * sequences and strings for scalars. A key already present in the current row closes it and opens
 * the next. Rows collect in the data and row fields, which nothing here clears, so repeated
 * GetData calls on one instance return earlier rows too. Transform ignores dry and serializes the
 * Dset itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;


    /// <summary>
    /// parse into custom data structure
    /// each Value is string
    /// to write into yaml:
    /// first deserialize into any structure
    /// then convert it into [yaml friendly] structure
    /// then serialize to yaml string
    /// </summary>
    public class YamlRetired : BaseFileOps ,IDSetBuilder, IParser
    {
        Manager m;
        Gen g;

        // TOC: root structure
        List<Dictionary<string, string>> data;
        // row: TOC item, [header]
        Dictionary<string, string> row;

        public YamlRetired()
        {
            data = new List<Dictionary<string, string>>();
            row = new Dictionary<string, string>();
            g = new Gen();
        }

        public YamlRetired(Manager m): this()
        {
            this.m = m;
        }

        public Dset GetData(string f)
        {
            string n = Path.GetFileNameWithoutExtension(f);
            Dset ds = new Dset(n);
            string body = readFileBody(f);
            object doc =new YamlDotNet.Serialization.DeserializerBuilder()
                .Build().Deserialize(new StringReader(body));
            // Unlike the dataset, the table is named with the full path f.
            Tbl t = new Tbl(f, GetTable(doc, n));
            g.NormalizeColumnsAmountForEveryRow(t);
            ds.Add(t);
            return ds;
        }

        public string Transform(Dset data, bool dry)
        {
            var serializer = new YamlDotNet.Serialization.SerializerBuilder().Build();
            return serializer.Serialize(data);
        }

        List<Dictionary<string, string>> GetTable(object doc, string root)
        {
            ConvertInto(root, doc);
            if (row.Count > 0)
            {
                // Flush
                data.Add(row);
            }
            return data;
        }

        public void AddNameValue(string Name, object Value)
        {
            if (row.ContainsKey(Name))
            {
                // Flush
                data.Add(row);
                // next row
                row = new Dictionary<string, string>();
            }
            row.Add(Name, String.Format("{0}", Value));
        }


        protected void ConvertInto(string name, object val)
        {
            if (val is Dictionary<object, object>)
            {
                Dictionary<object, object> map = (Dictionary<object, object>)val;

                foreach (var pair in map)
                {
                    // Keys are formatted as text, so an integer key 1 becomes "1".
                    string key = String.Format("{0}",pair.Key);
                    ConvertInto(key, pair.Value);
                }
            }
            else if (val is KeyValuePair<string, string>)
            {
                var kvp = (KeyValuePair<string, string>)val;
                AddNameValue(kvp.Key, kvp.Value);
            }
            else if (val is KeyValuePair<string, object>)
            {
                KeyValuePair<string, object> kvp = (KeyValuePair<string, object>)val;
                ConvertInto(kvp.Key, kvp.Value);
            }
            else if (val is IEnumerable<object>)
            {
                foreach (var vv in (IEnumerable<object>)val)
                {
                    ConvertInto(name, vv);
                }
            }
            else if (val is string)
            {
                AddNameValue(name, val);
            }
            else
            {
                Logger.LogWeb(4, "Unknown structure:" + val);
            }
        }


    }
