/*
 * Pulls the tables out of an HTML string with regular expressions and turns each one into a
 * GTable, which is a list of rows keyed by column name plus a generated caption. ConvertHTMLTables
 * walks the table, th, tr and td matches in turn, and SaniVal turns each cell's inner HTML into
 * plain text. Column names come from th cells when a table has any, and otherwise from ColumnN.
 * The headers list is cleared for each table and grows as wider rows appear.
 */
using MixERP.Net.VCards.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Valdafen
{
    public class GTable
    {
        public GTable()
        {
            // data starts as an empty list, so rows can be added without a null check.
            data = new List<Dictionary<string, string>>();
        }

        public List<Dictionary<string, string>> data
        {
            get; set;
        }

        public string caption
        {
            get; set;
        }
    }

    public class HtmlTableParser : BaseFileOps
    {
        Gen g;
        Manager m;

        public HtmlTableParser(Manager man)
        {
            this.m = man;
            g = new Gen();
        }

        public List<GTable> ConvertHTMLTablesFromFile(string f)
        {
            return ConvertHTMLTables(readFileBody(f));
        }

        public List<GTable> ConvertHTMLTables(string HTML)
        {
            //Declarations    
            var res = new List<GTable>();
            List<string> headers = new List<string>();
            Dictionary<string, string> datarow = null;

            string table_pattern = @"<table[^>]*>(.*?)</table>";
            string th_pattern = @"<th\b[^>]*>(.*?)</th>";
            string tr_pattern = @"<tr[^>]*>(.*?)</tr>";
            string td_pattern = @"<td[^>]*>(.*?)</td>";


            bool is_th;
            int currentrow;
            int datarowindex;

            #region Resolve Table    
            // Singleline lets . cross line breaks, so a table, row or cell spanning lines still
            // matches, and the lazy (.*?) stops each match at the first closing tag.
            foreach (Match tablematch in Regex.Matches(HTML, table_pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline))
            {
                var gtable = new GTable();
                currentrow = 0;
                is_th = false;
                headers.Clear();

                #region Resolve Header    
                // Any <th> in a table makes all its th cells the header list, and the first tr is
                // then skipped as the header row. A <thead> is not a th cell.
                if (Regex.IsMatch(tablematch.Value, @"<th\b", RegexOptions.IgnoreCase))
                {
                    is_th = true;
                    foreach (Match headerrow in Regex.Matches(tablematch.Value, th_pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline))
                    {
                        headers.Add(SaniVal(headerrow.Groups[1].ToString()));
                    }
                }
                #endregion

                #region Resolve Rows    
                MatchCollection rows = Regex.Matches(tablematch.Value, tr_pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
                // A table with no tr is left out of the result and takes no caption number.
                if (rows.Count != 0 )
                {
                    foreach (Match rowmatch in rows)
                    {
                        if (currentrow == 0 & is_th)
                        {
                            currentrow++;
                            continue;   //Do not resolve th_tags if already resolved    
                        }

                        // Each tr gets a fresh row, and a tr with no td cells still adds an empty
                        // row.
                        datarow = new Dictionary<string, string>();
                        datarowindex = 0;
                        foreach (Match datamatch in Regex.Matches(rowmatch.Value, td_pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline))
                        {
                            // Cells past the known headers get ColumnN names, which are added to
                            // headers so later rows reuse them; e.g. the third cell under two th
                            // headers is named Column2.
                            var col = "Column" + datarowindex;
                            if (datarowindex >= headers.Count)
                                headers.Add(col);
                            else
                                col = headers[datarowindex].Or(col);
                            // Cells under duplicate header names share one key, so the later
                            // cell's text overwrites the earlier one.
                            datarow[col] = SaniVal(datamatch.Groups[1].ToString());
                            datarowindex++;
                        }
                        gtable.data.Add(datarow);
                        currentrow++;
                    }
                    // Captions number only the kept tables, starting at Table1.
                    gtable.caption = "Table" + (res.Count + 1);
                    res.Add(gtable);
                }
                #endregion
            }
            #endregion
            return res;
        }
        /// <summary>
        /// Regex variant of SaniVal that strips anything between &lt; and &gt;, then stray angle
        /// brackets, then trims, with no entity decoding; e.g. " &lt;b&gt;A&lt;/b&gt; " gives "A".
        /// </summary>
        public string SaniVal1(string html)
        {
            //match any character between "<" and ">"    
            string pattern = "<[^>]*?>";
            return Regex.Replace(html, pattern, "").Replace(">", "").Replace("<", "").Trim();
        }
        public string SaniVal(string html)
        {
            //match any character between "<" and ">"    
            var res = html.Trim();
            // This runs only when both brackets are present, and each piece BeSplitter yields for
            // the < > field is removed from the text.
            if (res.Contains(">") && res.Contains("<"))
            {
                var ssp = new BeSplitter();
                foreach(var f in ssp.Split(res, new Fld("t","<",">", true)))
                    res = res.Replace(f, "");
            }

            // Entities are decoded after stray brackets are removed, so "1 &lt; 2" comes out as "1
            // < 2".
            return WebUtility.HtmlDecode(res.Replace(">", "").Replace("<", "").Trim());
        }
    }
}
