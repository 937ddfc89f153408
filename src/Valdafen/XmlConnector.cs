/*
 * Writes XML text into one StringBuilder through a fixed call order: FileStart, then an optional
 * WorkSheetStart, rows built by StartRow, addRow and EndRow, WorkSheetEnd, FileEnd, and finally
 * ResultString. Element names come from MakeValName, which keeps only ASCII letters and digits and
 * falls back to the prefix plus an index. fileTag, sheetsCount and filesCount tie each closing tag
 * to its opening one. Column headers added by AddColHeader name the cells of the list form of
 * addRow until WorkSheetEnd clears them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Valdafen
{
    public class XmlConnector
    {
        public Manager manager;
        readonly StringBuilder res = new StringBuilder();
        Dictionary<string, string> colhash = new Dictionary<string, string>();
        private int sheetsCount = 0;
        private int filesCount = 0;
        List<string> cols = new List<string>();
        bool firstValLine = true;
        bool firstValCell = true;
        public string[] forbiddenChars = new string[] { "", ""/* Non-Breakable Space HTML Number Character */, "" };
        private string fileTag;
        public const string colpref = "col";
        public XmlConnector(Manager m)
        {
            this.manager = m;
        }

        public string ResultString()
        {
            return res.ToString();
        }

        public void WriteComment(params string[] s)
        {
            // The lines inside the comment are written as given.
            res.AppendLine("\r\n<!--");
            foreach (var ss in s)
                res.AppendLine(ss);
            res.AppendLine("-->");
        }   

        /// <summary>
        /// Each column index may be added only once per sheet, because a repeated index makes
        /// Dictionary.Add throw.
        /// </summary>
        internal void AddColHeader(int col, object p)
        {
            var val = MakeValName(col, p + "", colpref);
            cols.Add(val);
            colhash.Add(colpref + col, val);
        }

        /// <summary>
        /// E.g. (3, "First Name", "col") gives FirstName, (3, "2nd", "col") gives col32nd, and (3,
        /// "#", "col") gives col3, since a name may not be empty or start with a digit.
        /// </summary>
        public string MakeValName(int col, string str, string pref)
        {
            var n = pref + col;
            try
            {
                if (string.IsNullOrWhiteSpace(str)) //catch if empty string
                    return n;
                var rgx = new Regex("[^a-zA-Z0-9]");
                str = rgx.Replace(str, ""); //leve just digits and letters 
                if (string.IsNullOrWhiteSpace(str)) //catch if empty string after replace
                    return n;
                if (Regex.IsMatch(str, @"^\d"))
                    str = n + str;

            }
            catch (Exception xc)
            {
                return n;
            }

            return str;
        }

        internal void StartRow(int row, string p)
        {
            res.AppendLine();
            // Row tags are indented one tab and named from p, using Line plus the sheet count only
            // when p has no letters or digits; firstValCell is reset for each row.
            if (firstValLine)
            {
                res.AppendFormat("\r\n\t<{0}>", MakeValName(sheetsCount, p, "Line"));
                firstValLine = false;
            }
            else
                res.AppendFormat("\r\n\t<{0}>", MakeValName(sheetsCount, p, "Line"));
            firstValCell = true;
        }

        internal void Cell(int row, int col, object p)
        {
        }

        internal void EndRow(int row, string p)
        {
            res.AppendFormat("\r\n\t</{0}>", MakeValName(sheetsCount, p, "Line"));
        }

        internal void WorkSheetStart(string p, string name = "")
        {
            // A sheet tag equal to the root tag gets Sheet appended, e.g. a root named Data and a
            // sheet named Data give DataSheet; FileStart must run first so that fileTag is set.
            var sheetTag = MakeValName(sheetsCount, p, "Sheet");
            if (string.IsNullOrWhiteSpace(name))
                res.AppendFormat("\r\n<{0}>", sheetTag == fileTag ? sheetTag + "Sheet" : sheetTag);
            else
                res.AppendFormat("\r\n<{0} name=\"{1}\">", sheetTag == fileTag ? sheetTag + "Sheet" : sheetTag, System.Security.SecurityElement.Escape(name));
            // WorkSheetEnd reads sheetsCount - 1, so each start needs its matching end before the
            // next start.
            sheetsCount++;
        }

        internal void FileStart(string p)
        {
            fileTag = MakeValName(filesCount, p, "File");
            res.AppendFormat("<{0}>", fileTag);
            filesCount++;
        }
        internal void FileStart(string p, string filename)
        {
            fileTag = MakeValName(filesCount, p, "File");
            // SecurityElement.Escape turns quotes, ampersands and angle brackets in the name into
            // entities, which keeps the attribute well formed.
            res.AppendFormat("<{0} name=\"{1}\">", fileTag, System.Security.SecurityElement.Escape(filename));
            filesCount++;
        }

        internal void FileEnd(string p)
        {
            // The closing tag is rebuilt from filesCount - 1, so FileEnd must get the same p as
            // the matching FileStart.
            fileTag = MakeValName(filesCount - 1, p, "File");
            res.AppendFormat("\r\n</{0}>", fileTag);
        }

        internal void WorkSheetEnd(string p)
        {
            var sheetTag = MakeValName(sheetsCount - 1, p, "Sheet");
            res.AppendFormat("\r\n</{0}>", sheetTag == fileTag ? sheetTag + "Sheet" : sheetTag);
            // Headers and row flags are reset so the next sheet starts without this sheet's column
            // names.
            colhash = new Dictionary<string, string>();
            firstValLine = true;
            firstValCell = true;
            cols = new List<string>();
        }

        internal void addRow(int row, List<string> rw, bool addCdata = false)
        {
            if (rw == null)
                return;
            int j = 0;
            foreach (var c in rw)
            {
                string n = colpref + j;
                var value = NullToEmpty(c);
                // Cells beyond the registered headers are named colN by position, e.g. the fourth
                // cell with two headers is col3.
                if (j < cols.Count)
                    n = NullToEmpty(cols[j]);

                // Values containing a quote, angle bracket or ampersand are wrapped in CDATA
                // rather than escaped; all other values are written as is.
                if (value.IndexOf("\"") >= 0 || value.IndexOf("<") >= 0 || value.IndexOf(">") >= 0 || value.IndexOf("&") >= 0)
                {
                    res.AppendFormat("\r\n\t\t<{0}><![CDATA[{1}]]></{0}>", n, value);
                    addCdata = false;
                }
                else
                    res.AppendFormat("\r\n\t\t<{0}>{1}</{0}>", n, value);
                j++;
            }
        }
        public string NullToEmpty(string q)
        {
            // Formatting turns null into an empty string and leaves other strings unchanged.
            return string.Format("{0}", q);
        }
        /// <summary>
        /// Element names come from the keys. Where a key needs a numeric fallback, the column index
        /// supplies it, e.g. column 2 with key "9a" gives col29a.
        /// </summary>
        internal void addRow(int row, Dictionary<string, string> rw, bool addCdata = false)
        {
            int j = 0;
            foreach (var c in rw.Keys)
            {
                var n = MakeValName(j, c, colpref);
                var value = NullToEmpty(rw[c]);
                if (value.IndexOf("\"") >= 0 || value.IndexOf("<") >= 0 || value.IndexOf(">") >= 0 || value.IndexOf("&") >= 0)
                {
                    res.AppendFormat("\r\n\t\t<{0}><![CDATA[{1}]]></{0}>", n, value);
                    addCdata = false;
                }
                else
                    res.AppendFormat("\r\n\t\t<{0}>{1}</{0}>", n, value);
                j++;
            }
        }

        int tables
        {
            get; set;
        }
    }
}
