/*
 * Reads an XML file into a Dset named after the file, with one table per tag name given to the
 * constructor. Every element with that name anywhere in the document becomes one row, and which
 * values it gets depends on whether it has child elements. After all tags are read,
 * g.NormalizeColumnsAmountForEveryRow runs over the whole set.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Linq;

    public class TagsToTables : IParser
    {
        Manager m;
        string[] tagNames;
        BaseFileOps b;
        Gen g;
        /// <summary>
        /// Each tag name in tagNames becomes a table named after that tag.
        /// </summary>
        public TagsToTables(Manager m, params string[] tagNames)
        {
            this.m = m;
            this.tagNames = tagNames;
            b = new BaseFileOps(m);
            g = new Gen();
        }

        public Dset GetData(string f)
        {
            var n = Path.GetFileNameWithoutExtension(f);
            Dset ds = new Dset(n);
            XDocument x = b.ReadXDocument(f);

            foreach (string tagName in this.tagNames)
            {
                m.RunSafe(() =>
                {
                    var t = ds.AddNewTable(tagName);
                    readTagIntoTable(t, tagName, x);
                });
            }
            g.NormalizeColumnsAmountForEveryRow(ds);

            return ds;
        }

        void readTagIntoTable(Tbl table, string tagName, XDocument x)
        {

            // XName.Get with a bare name matches only elements in no namespace.
            foreach (XElement xr in x.Descendants(XName.Get(tagName)))
            {
                var row = new Dictionary<string, string>();
                if (!xr.HasElements)
                {
                    string name = xr.Name.LocalName.ToString();
                    // For <price currency="EUR">5</price> the row is {price: "5", currency:
                    // "EUR"}; an attribute with the same name as the element overwrites the text.
                    AddNameValue(row, name, xr.Value);
                    if (xr.HasAttributes)
                    {
                        foreach (XAttribute xa in xr.Attributes())
                        {
                            AddNameValue(row, xa.Name.LocalName.ToString(), xa.Value.ToString());
                        }
                    }
                }
                else
                {
                    // Child elements contribute nothing: <item id="3"><a>x</a></item> gives {id:
                    // "3"}, and an element with children but no attributes still adds an empty
                    // row.
                    if (xr.HasAttributes)
                    {
                        foreach (XAttribute xa in xr.Attributes())
                        {
                            AddNameValue(row, xa.Name.LocalName.ToString(), xa.Value.ToString());
                        }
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
