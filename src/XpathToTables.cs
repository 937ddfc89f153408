/*
 * Reads an XML file into a Dset named after the file, with one table per XPath expression, each
 * table named by its expression text. Every element an expression selects becomes one row, built
 * from its attributes and, for elements with child nodes, from the text of every leaf element
 * beneath it. After all expressions run, g.NormalizeColumnsAmountForEveryRow is applied to the
 * whole set.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

    public class XpathToTables : IParser
    {
        Manager m;
        string[] xpaths;
        BaseFileOps fileOps;
        Gen g;

        /// <summary>
        /// Each expression in xpaths becomes one table named after that expression.
        /// </summary>
        public XpathToTables(Manager m, params string[] xpaths)
        {
            this.m = m;
            this.xpaths = xpaths;
            fileOps = new BaseFileOps(m);
            g = new Gen();
        }


        //Proper way. uses XPath
        public Dset GetData(string f)
        {
            var n = Path.GetFileNameWithoutExtension(f);
            Dset ds = new Dset(n);

            XmlDocument doc = fileOps.ReadXmlDocument(f);
            foreach (string xpath in xpaths)
            {
                m.RunSafe(() =>
                {
                    var t = ds.AddNewTable(xpath);
                    readTagIntoTable(t, xpath, doc);
                });
            }
            g.NormalizeColumnsAmountForEveryRow(ds);
            return ds;
        }

        void readTagIntoTable(Tbl table, string xpath, XmlDocument doc)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // Binds prefix "na" to the KML 2.2 namespace, so expressions such as //na:Placemark
            // can select KML elements; no other prefix is bound here.
            nsmgr.AddNamespace("na", "http://www.opengis.net/kml/2.2");

            var places = doc.SelectNodes(xpath, nsmgr);
            // Each selected node is cast to XmlElement, so the expression must select elements.
            foreach (XmlElement element in places)
            {
                var row = new Dictionary<string, string>();
                // HasChildNodes counts text nodes too, so <price>5</price> takes the else branch.
                // This branch is reached only by empty elements, whose InnerText is "".
                if (!element.HasChildNodes)
                {
                    string name = "";
                    name = element.Name.ToString();
                    AddNameValue(row, name, element.InnerText);
                    if (element.HasAttributes)
                    {
                        foreach (XmlAttribute xa in element.Attributes)
                        {
                            AddNameValue(row, xa.Name.ToString(), xa.Value.ToString());
                        }
                    }
                }
                else
                {
                    if (element.HasAttributes)
                    {
                        foreach (XmlAttribute xa in element.Attributes)
                        {
                            AddNameValue(row, xa.Name.ToString(), xa.Value.ToString());
                        }
                    }
                    // Each leaf element below it gives its text.
                    foreach (XmlNode leaf in element.SelectNodes(".//*[not(*)]"))
                    {
                        // For <Placemark
                        // id="p1"><name>A</name><Point><coordinates>1,2</coordinates></Point></Placemark>
                        // the row is {id: "p1", name: "A", coordinates: "1,2"}; a later leaf with
                        // a repeated name overwrites the earlier one.
                        AddNameValue(row, leaf.Name, leaf.InnerText);
                    }
                }
                table.data.Add(row);
            }
        }
        private void AddNameValue(Dictionary<string, string> row, string name, string value)
        {
            m.RunSafe(() =>
            {
                row[name] = value;
            });
        }
    }
