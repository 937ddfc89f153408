/*
 * Reads and writes OziExplorer waypoint files. GetData skips the four-line file header, reads the
 * comma-separated rows by position and maps them into named columns, converting the OLE date and
 * blanking the -777 altitude. Save writes either the first table into one file or each table into
 * its own .wpt file. Transform renders rows from their lat, lon, time and ele keys, and ParseDate
 * turns the time back into an OLE date number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valdafen
{
    class Wpt : IParser, IWriter
    {
        readonly Manager m;
        readonly Gen g;
        readonly BaseFileOps bop;
        /// <summary>
        /// With false here, one table goes to each file; OkToSaveAllInOneFile agrees only for zero
        /// or one table.
        /// </summary>
        public bool SupportManyTablesInOneFile => false;
        public const string format = "\r\n, ,{0},{1},{2},,1,,,,{3},,,,{4}";
        /// <summary>
        /// Row template for writing, where {0} is latitude, {1} longitude, {2} the OLE date and {3}
        /// elevation; all other fields are fixed.
        /// </summary>
        public const string newFormat = "\r\n1,1, {0}, {1},{2},  0, 0, 3,         0,     65535,, 0, 0,    0,   {3}, 6, 0,17,0,10.0,2,,,,570";
        public const string header = "OziExplorer Waypoint File Version 1.1\r\nWGS 84\r\nReserved 2\r\ngarmin";
        public Wpt(Manager m)
        {
            this.m = m;
            g = new Gen();
            bop = new BaseFileOps(m);
        }

        public Dset GetData(string f)
        {
            var span = Path.GetFileName(f);
            var result = new Dset(span);
            var lines = new List<Dictionary<string, string>>();
            // Changes the Manager's shared FirstRowIsHeader option to false before parsing, and
            // the change stays on the Manager afterwards.
            m.Opzz["FirstRowIsHeader"] = false;
            var dParser = new DelimitedParser(null);


            var linesFromFile = dParser.linesFromFile(f, false, null, /*don't omit the header - skip the file header which is 4 lines FIXED*/4);

            AddData(linesFromFile, lines, m, span);

            result.Add(new Tbl(span, lines), false, false);

            return result;
        }

        private void AddData(List<Dictionary<string, string>> inp, List<Dictionary<string, string>> outp, Manager m, string fileName)
        {
            int i = 0;
            foreach (var d in inp)
            {
                // Unless Profile.r is 5, reading stops once i passes a quarter of the row count;
                // with 20 rows, rows 0 to 5 are kept, six in all.
                if (m.Profile.r != 5 && i > inp.Count / 4)
                    return;
                var line = new Dictionary<string, string>();

                // Fields are taken by position from the parser's ColumnN keys, and a missing
                // column gives an empty string.
                line["Name"] = g.SafeVal(d, "Column1", "");
                line["Latitude"] = g.SafeVal(d,"Column2", "");
                line["Longitude"] = g.SafeVal(d, "Column3", "");
                line["Date"] = ProcessDate(g.SafeVal(d, "Column4", ""));
                line["Description"] = g.SafeVal(d, "Column10", "");
                line["Altitude"] = ProcessAltitude(g.SafeVal(d, "Column14", ""));
                line["FileName"] = fileName;

                outp.Add(line);
                i++;
            }
        }

        private string ProcessAltitude(string v)
        {
            // -777 is compared after trimming, so " -777" is also blanked; any other value is
            // returned untrimmed.
            if(v.Trim() == "-777")
                return "";
            return v;
        }

        /// <summary>
        /// Reads an OLE Automation date (days since 1899-12-30, invariant decimals) and returns
        /// it in round-trip ISO 8601 form. E.g. 2.5 gives 1900-01-01T12:00:00.0000000. Blank or
        /// unparsable input gives an empty string.
        /// </summary>
        private string ProcessDate(string v)
        {
            var selected = "";
            if (!string.IsNullOrWhiteSpace(v) && double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double a))
            {
                // Numbers that FromOADate cannot represent raise ArgumentException instead of
                // giving an empty string.
                selected = DateTime.FromOADate(a).ToString("o");
            }
            return selected;
        }

        public string Save(Dset ds, WriterOptions wop)
        {
            var sb = new StringBuilder();
            // In single-file mode only tables[0] is written, so that table must exist; any further
            // tables are not written.
            if (wop.AllAsOneFile || wop.FolderNameIsEmpty)
            {
                bop.WriteToFile(wop.filename, Transform(ds.tables[0]));
                sb.AppendLine("saved into " + wop.filename);
            }
            else
            {
                foreach (var ta in ds.tables)
                {
                    // Per-table file names join the folder, the table name and Gen's tag with a
                    // .wpt extension, giving one file per table.
                    var fn = wop.foldername + "\\" + ta.name + "-" + g.tag + ".wpt";
                    bop.WriteToFile(fn, Transform(ta));
                    sb.AppendLine(fn + " created.");
                }
            }
            return sb.ToString();
        }

        private string Transform(Tbl t)
        {
            var sb = new StringBuilder(header);
            foreach (var d in t.data)
            {
                // A row with no time gets an empty date field, and any missing key gives an empty
                // field.
                sb.AppendFormat(newFormat, g.SafeVal(d, "lat",""), g.SafeVal(d, "lon",""), ParseDate(g.SafeVal(d, "time","")), g.SafeVal(d,"ele",""));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Inverse of ProcessDate: days since 1899-12-30 as a fractional number with invariant
        /// decimals. E.g. 1900-01-01 12:00 gives 2.5. Unparsable input gives an empty string.
        /// </summary>
        public string ParseDate(string date)
        {
            var selected = "";
            if (!string.IsNullOrWhiteSpace(date) && DateTime.TryParse(date, out var a))
            {
                // Subtracting the OLE epoch keeps the time of day as the fraction, and the
                // invariant culture writes a dot as the decimal separator.
                selected = (a - new DateTime(1899, 12, 30)).TotalDays.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return selected;
        }

        public bool OkToSaveAllInOneFile(Dset data)
        {
            return data.tables.Count < 2;
        }
    }
}
