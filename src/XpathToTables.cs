using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

    public class XpathToTables : IParser
    {
        Manager m;
        string[] v;
        BaseFileOps b;
        Gen g;

        /// <summary>
        /// Each expression in v becomes one table named after that expression.
        /// </summary>
        public XpathToTables(Manager m, params string[] v)
        {
            this.m = m;
            this.v = v;
            b = new BaseFileOps(m);
            g = new Gen();
        }


        //Proper way. uses XPath
        public Dset GetData(string f)
        {
            var n = Path.GetFileNameWithoutExtension(f);
            Dset ds = new Dset(n);

            XmlDocument x = b.ReadXmlDocument(f);
            foreach (string v in this.v)
            {
                // A failing expression is handled by RunSafe, so the remaining expressions still
                // run; the table may already have been added empty.
                m.RunSafe(() =>
                {
                    var t = ds.AddNewTable(v);
                    readTagIntoTable(t, v, x);
                });
            }
            g.NormalizeColumnsAmountForEveryRow(ds);
            return ds;
        }

        void readTagIntoTable(Tbl table, string v, XmlDocument x)
        {
            // The "na" prefix maps to the KML namespace, so expressions must use na: to match KML
            // elements.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(x.NameTable);
            nsmgr.AddNamespace("na", "http://www.opengis.net/kml/2.2");

            var places = x.SelectNodes(v, nsmgr);
            // This cast assumes element results; an expression that selects attributes or text
            // nodes fails inside RunSafe.
            foreach (XmlElement xr in places)
            {
                var row = new Dictionary<string, string>();
                if (!xr.HasChildNodes)
                {
                    string name = "";
                    name = xr.Name.ToString();
                    AddNameValue(row, name, xr.InnerText);
                    if (xr.HasAttributes)
                    {
                        foreach (XmlAttribute xa in xr.Attributes)
                        {
                            AddNameValue(row, xa.Name.ToString(), xa.Value.ToString());
                        }
                    }
                }
                else
                {
                    if (xr.HasAttributes)
                    {
                        foreach (XmlAttribute xa in xr.Attributes)
                        {
                            AddNameValue(row, xa.Name.ToString(), xa.Value.ToString());
                        }
                    }
                    // Each leaf element below it gives its text.
                    foreach (XmlNode leaf in xr.SelectNodes(".//*[not(*)]"))
                    {
                        AddNameValue(row, leaf.Name, leaf.InnerText);
                    }
                }
                table.data.Add(row);
            }
        }
        private void AddNameValue(Dictionary<string, string> row, string v1, string v2)
        {
            // Later duplicate names overwrite earlier ones in the same row.
            m.RunSafe(() =>
            {
                row[v1] = v2;
            });
        }
    }
