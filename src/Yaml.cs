/*
 * Flattens a YAML file into one table of string rows by walking YamlDotNet's node tree. Scalars go
 * into the current row under the nearest mapping key, and sequences pass their parent key down to
 * each item. A key that is already in the current row closes that row and starts a new one. The
 * rows live in the data and row fields, which GetData does not clear, so a second call on the same
 * instance returns the earlier rows as well. Transform ignores dry and serializes the Dset object
 * itself with default settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;


    /// <summary>
    /// small set of yaml parser 
    /// 
    /// first reads it into this structure,
    /// then if/when we need formatted yaml out, this cs object is immediately serializiable as portable yaml
    /// 
    /// this is simple yaml parser
    /// </summary>
    public class Yaml : BaseFileOps,IDSetBuilder , IParser
    {
        Manager m;
        Gen g;

        // TOC: root structure
        List<Dictionary<string, string>> data;
        // row: TOC item, [header]
        Dictionary<string, string> row;
        public Yaml()
        {
            data = new List<Dictionary<string, string>>();
            row = new Dictionary<string, string>();
            g = new Gen();
        }

        public Yaml(Manager m) : this()
        {
            this.m = m;
        }

        public Dset GetData(string f)
        {
            string n = Path.GetFileNameWithoutExtension(f);
            Dset ds = new Dset(n);
            using (StreamReader reader = new StreamReader(f))
            {
                YamlStream input = new YamlStream();
                input.Load(reader);
                // The table is named after the file without its extension, and that name also
                // serves as the key for scalars at the root.
                Tbl t = new Tbl(Path.GetFileNameWithoutExtension(f), GetTable(input, n));
                g.NormalizeColumnsAmountForEveryRow(t);
                ds.Add(t);
            }
            return ds;
        }


        public string Transform(Dset data, bool dry)
        {
            var serializer = new YamlDotNet.Serialization.SerializerBuilder().Build();
            return serializer.Serialize(data);
        }

        List<Dictionary<string, string>> GetTable(YamlStream input, string root)
        {
            foreach (YamlDocument doc in input)
            {
                ConvertInto(root, doc.RootNode);
            }
            // The last row never meets a repeated key, so it is added here; an empty stream adds
            // no rows.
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


        /// <summary>
        /// Trace for a root list of two mappings {name: a, v: 1} and {name: b, v: 2}: name and v
        /// fill the first row, the second name flushes it, and GetTable flushes the second, giving
        /// two rows.
        /// </summary>
        protected void ConvertInto(string name, YamlNode val)
        {
            switch (val.NodeType)
            {
                case YamlNodeType.Mapping:
                    foreach (var vv in (val as YamlMappingNode))
                    {
                        string key = (vv.Key as YamlScalarNode).Value;
                        ConvertInto(key, vv.Value);
                    }
                    break;
                case YamlNodeType.Scalar:
                    AddNameValue(name, (val as YamlScalarNode).Value);
                    break;
                case YamlNodeType.Sequence:
                    foreach (var vv in (val as YamlSequenceNode))
                    {
                        ConvertInto(name, vv);
                    }
                    break;
                case YamlNodeType.Alias:
                    break;
                default:
                    Logger.LogWeb(4, "yaml unknown type"+ val);
                    break;
            }
        }

    }
