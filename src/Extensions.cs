/*
 * Keeps a registry of file format descriptors under M.Forma, each pairing a display name with an
 * extension, and three Dset filters. ChangeFilter rewrites each row through a delegate,
 * UnionFilter merges all tables into one table named Data, and UnwrapQuotes strips one pair of
 * surrounding double quotes from values and optionally from column names. Each filter implements
 * Process and Log; all three return an empty log and ignore the dry flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;

    #region Registry
    public static class M
    {
        #region Forma
        /// <summary>
        /// Each method builds a new FileFormatInfo from a display name and an extension written
        /// without a leading dot.
        /// </summary>
        public static class Forma
        {
            public static FileFormatInfo Powershell() { return new FileFormatInfo("Powershell", "ps1"); }

            public static FileFormatInfo Markdown() { return new FileFormatInfo("Markdown", "md"); }
            public static FileFormatInfo Anki() { return new FileFormatInfo("Anki", "apkg"); }
            public static FileFormatInfo Qfx() { return new FileFormatInfo("qfx", "qfx"); }
            public static FileFormatInfo Pdf() { return new FileFormatInfo("Pdf", "pdf"); }
            public static FileFormatInfo Excel() { return new FileFormatInfo("Excel", "xlsx"); }
            /// <summary>
            /// Both the display name and the extension are "940".
            /// </summary>
            public static FileFormatInfo mt940() { return new FileFormatInfo("940", "940"); }



           

            /// <summary>
            /// This shares the display name "Excel" with Excel(); only the extension differs, xls
            /// rather than xlsx.
            /// </summary>
            public static FileFormatInfo Excel97() { return new FileFormatInfo("Excel", "xls"); }

            public static FileFormatInfo Qif() { return new FileFormatInfo("Qif", "qif"); }

            public static FileFormatInfo Csv() { return new FileFormatInfo("Csv", "csv"); }

            public static FileFormatInfo Json() { return new FileFormatInfo("Json", "json"); }

            public static FileFormatInfo Proto() { return new FileFormatInfo("Protobuf", "proto"); }

            public static FileFormatInfo Xml() { return new FileFormatInfo("Xml", "xml"); }

            public static FileFormatInfo Sqlite() { return new FileFormatInfo("Sqlite", "sqlite"); }

            public static FileFormatInfo Word() { return new FileFormatInfo("Word", "docx"); }
            public static FileFormatInfo Sql() { return new FileFormatInfo("Sql", "sql"); }
            public static FileFormatInfo Powerpoint() { return new FileFormatInfo("Powerpoint", "pptx"); }
            public static FileFormatInfo Html() { return new FileFormatInfo("Html", "html"); }
            public static FileFormatInfo Opml() { return new FileFormatInfo("Opml", "opml"); }
            public static FileFormatInfo Vcf() { return new FileFormatInfo("Vcf", "vcf"); }
            public static FileFormatInfo Mat() { return new FileFormatInfo("MatLab File", "mat"); }
            public static FileFormatInfo Gpx() { return new FileFormatInfo("Gpx", "gpx"); }
            public static FileFormatInfo Kml() { return new FileFormatInfo("Kml", "kml"); }
            public static FileFormatInfo Db() { return new FileFormatInfo("Paradox Db", "db"); }
            public static FileFormatInfo Wpt() { return new FileFormatInfo("Wpt", "wpt"); }
            internal static FileFormatInfo Freemind()
            {
                return new FileFormatInfo("Freemind MindMap", "mm");
            }
            /// <summary>
            /// The extension here is "vxd".
            /// </summary>
            public static FileFormatInfo Visio() { return new FileFormatInfo("Visio", "vxd"); }
            public static FileFormatInfo Text() { return new FileFormatInfo("Text", "txt"); }
            internal static FileFormatInfo Lvm() { return new FileFormatInfo("Labview lvm", "lvm"); }
            /// <summary>
            /// Any has an empty display name and uses "*" as its extension.
            /// </summary>
            public static FileFormatInfo Any() { return new FileFormatInfo("", "*"); }

            public static FileFormatInfo Tab() { return new FileFormatInfo("Tab", "tab"); }
            public static FileFormatInfo Ini() { return new FileFormatInfo("Ini", "ini"); }

            public static FileFormatInfo Dbf() { return new FileFormatInfo("Dbf", "dbf"); }
            public static FileFormatInfo Tsv() { return new FileFormatInfo("Tsv", "tsv"); }
            public static FileFormatInfo Rss() { return new FileFormatInfo("Rss", "rss"); }
            public static FileFormatInfo Tcx() { return new FileFormatInfo("Tcx", "tcx"); }
            public static FileFormatInfo Tdms() { return new FileFormatInfo("Tdms", "tdms"); }
            public static FileFormatInfo Fbx() { return new FileFormatInfo("Fbx", "fbx"); }
          
            public static FileFormatInfo Arff() { return new FileFormatInfo("Arff", "arff"); }


            public static FileFormatInfo Odt() { return new FileFormatInfo("Odt", "odt"); }
            public static FileFormatInfo Dfx() { return new FileFormatInfo("Dfx", "dfx"); }
            /// <summary>
            /// The extension value contains a space, so it is not a dotted file suffix like the
            /// others.
            /// </summary>
            public static FileFormatInfo SqlServer() { return new FileFormatInfo("SqlServer", "sql server"); }
            public static FileFormatInfo Zip() { return new FileFormatInfo("Zip", "zip"); }
            public static FileFormatInfo Ics() { return new FileFormatInfo("Ics", "ics"); }
            public static FileFormatInfo Gnucash() { return new FileFormatInfo("Gnucash", "gnucash"); }
            public static FileFormatInfo Accdb() { return new FileFormatInfo("Accdb", "accdb"); }
            public static FileFormatInfo Xbel() { return new FileFormatInfo("Xbel", "xbel"); }
            public static FileFormatInfo Jpg() { return new FileFormatInfo("Jpg Image", "jpg"); }
            public static FileFormatInfo Dcm() { return new FileFormatInfo("Dcm file", "dcm"); }
            public static FileFormatInfo Javascript() { return new FileFormatInfo("Javascript", "js"); }
            public static FileFormatInfo Geojson() { return new FileFormatInfo("Geojson", "geojson"); }
            public static FileFormatInfo Xsd() { return new FileFormatInfo("Xsd", "xsd"); }
            public static FileFormatInfo Yaml() { return new FileFormatInfo("Yaml", "yaml"); }
            public static FileFormatInfo Rdl() { return new FileFormatInfo("Rdl", "rdl"); }

            public static FileFormatInfo Contact() { return new FileFormatInfo("Contact", "contact"); }

            public static FileFormatInfo Mdb() { return new FileFormatInfo("mdb", "mdb"); }
            public static FileFormatInfo Mbox() { return new FileFormatInfo("Mbox", "mbox"); }
            public static FileFormatInfo Ofx() { return new FileFormatInfo("Ofx", "ofx"); }
            public static FileFormatInfo Cod() { return new FileFormatInfo("COD", "cod"); }
            public static FileFormatInfo ACH() { return new FileFormatInfo("ACH", "ach"); }
            public static FileFormatInfo LaTex() { return new FileFormatInfo("LaTex", "tex"); }


        }//Forma
        #endregion

    }//M

    #endregion


    /* ChangeFilter */
    public class ChangeFilter : IDsetFilter
    {
        /// <summary>
        /// Delegate called once per row; the row it returns replaces the original in the output
        /// list.
        /// </summary>
        ChangeRecord change;

        public ChangeFilter(ChangeRecord ch)
        {
            change = ch;
        }

        public string Log()
        {
            return "";
        }

        /// <summary>
        /// Each table's row list is replaced in place, and the same Dset instance is returned.
        /// </summary>
        public Dset Process(Dset d, bool dry)
        {
            foreach (var t in d.tables)
            {
                t.data = Process(t.data);
            }

            return d;
        }

        /// <summary>
        /// The delegate receives the original row dictionaries in order, so it may change and
        /// return the same instance or return a new one.
        /// </summary>
        List<Dictionary<string, string>> Process(List<Dictionary<string, string>> data)
        {
            List<Dictionary<string, string>> ret = new List<Dictionary<string, string>>();

            foreach (var r in data)
            {
                ret.Add(this.change(r));
            }
            return ret;
        }
    }/* ChangeFilter */



    public class UnionFilter : IDsetFilter
    {

        /// <summary>
        /// Defaults to true, so rows the comparer treats as equal are dropped unless the
        /// constructor turns this off.
        /// </summary>
        private bool dedup = true;

        public UnionFilter(bool RemoveDuplicates=true)
        {
            dedup = RemoveDuplicates;
        }

        public string Log()
        {
            return "";
        }

        /// <summary>
        /// The result is a new Dset holding one table named "Data"; names and other properties of
        /// the input tables are not carried over.
        /// </summary>
        public Dset Process(Dset d, bool dry)
        {
            string name = "Data";
            Dset ret = new Dset(name);
            Tbl t = new Tbl(name);

            ret.Add(t); //add to dset

            var comparer = new DictionaryComparer();


            // Tables are merged in order; with dedup, tables [A,B] and [B,C] give [A,B,C], and
            // without it they give [A,B,B,C]; LINQ Union also drops duplicates within a single
            // table.
            foreach (var tx in d.tables) {

                if (dedup)
                    t.data = t.data.Union(tx.data, comparer).ToList();
                else
                    t.data = t.data.Concat(tx.data).ToList();
            }

            return ret;
        }
    }// UnionFilter


    /* UnwrapQuotes */
    public class UnwrapQuotes : IDsetFilter
    {
        /// <summary>
        /// When true, which is the constructor's default, column names are unwrapped as well as
        /// values.
        /// </summary>
        bool ColumnNamesToo;

        public UnwrapQuotes(bool AndColumnNamesToo = true) {
            ColumnNamesToo = AndColumnNamesToo;
        }

        public string Log()
        {
            return "";
        }
        public Dset Process(Dset a, bool dry)
        {
            foreach (var t in a.tables)
            {
                t.data = ProcessTable(t);
            }

            return a;
        }

        public string removeWraps(string v)
        {
            // A lone quote both starts and ends with a quote, so the general branch would empty it
            // and then call Remove at index -1; it is mapped to empty here.
            if (v == "\"")
                return "";

            // Only one outer pair is removed, so "\"\"abc\"\"" becomes "\"abc\""; null and
            // whitespace-only values come back unchanged.
            if (!string.IsNullOrWhiteSpace(v) && v.StartsWith("\"") && v.EndsWith("\"")) {
                v = v.Remove(0, 1);
                v = v.Remove(v.Length - 1, 1);
            }
                

            return v;
        }

        private List<Dictionary<string, string>> ProcessTable(Tbl t)
        {
            

            var list = new List<Dictionary<string, string>>();
            foreach (var r in t.data)
            {
                Dictionary<string, string> row = new  Dictionary<string,string>();

                // With column unwrapping, keys such as "Name" and "\"Name\"" map to the same key,
                // and whichever the row enumerates later overwrites the other.
                foreach(var c in r.Keys)
                {
                    string col = c;
                    if (ColumnNamesToo)
                        col = removeWraps(c);

                    row[col] = removeWraps(r[c]);
                }

                list.Add(row);
            }

            return list;
        }
    }//UnwrapQuotes
