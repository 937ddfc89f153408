using System;
using System.Collections.Generic;

namespace Valdafen
{
    /// <summary>
    /// Wiki table output. Only the cell layout differs between wiki flavours; the row and cell
    /// markup comes from the tags.
    /// </summary>
    public class WikiBuilder : HtmlBuilder
    {
        internal string wikitype;

        public WikiBuilder(Tags theTags, string theWikitype, Manager m ) : base(theTags,  m, true, ConvTypes.FlatTable)
        {
            wikitype = theWikitype;
        }

        public override void MakeLine(System.Text.StringBuilder sb, Dictionary<string, string> cols)
        {
            AddIfNotEmpty(sb, tags.tr_begin);
            var i = 0;
            foreach (var c in cols.Keys)
            {
                i++;
                // For MediaWiki the last cell gets no td_end, so the row ends right after its
                // value. Other flavours close every cell.
                if (wikitype == Tags.MediaWiki)
                    if (i < cols.Keys.Count)
                        sb.AppendFormat("{1} {0} {2}", cols[c], tags.td_begin, tags.td_end);
                    else
                        sb.AppendFormat("{1} {0}", cols[c], tags.td_begin);
                else
                    sb.AppendFormat("{1} {0} {2}", cols[c], tags.td_begin, tags.td_end);
            }
            // Confluence rows get one more td_begin after the last cell.
            if (wikitype == Tags.Confluence)
                sb.Append(tags.td_begin);
            AddIfNotEmpty(sb, tags.tr_end);
        }

        public override void MakeHeader(System.Text.StringBuilder sb, Dictionary<string, string> cols)
        {
            AddIfNotEmpty(sb, tags.tr_begin);
            var i = 0;
            foreach (var c in cols.Keys)
            {
                i++;
                // Same rule for headers. The last MediaWiki header keeps a trailing space instead
                // of th_end.
                if (wikitype == Tags.MediaWiki)
                    if (i < cols.Keys.Count)
                        sb.AppendFormat("{1} {0} {2}", c, tags.th_begin, tags.th_end);
                    else
                        sb.AppendFormat("{1} {0} ", c, tags.th_begin);
                else
                    sb.AppendFormat("{1} {0} {2}", c, tags.th_begin, tags.th_end);
            }

            // Confluence header rows get one more th_begin after the last header.
            if (wikitype == Tags.Confluence)
                sb.Append(tags.th_begin);
            AddIfNotEmpty(sb, tags.tr_end);
            // Markdown's separator row follows the header, one end_header_row a column.
            if (!string.IsNullOrWhiteSpace(tags.end_header_row))
            {
                AddIfNotEmpty(sb, tags.tr_begin);
                foreach (var c in cols.Keys)
                    sb.AppendFormat("{1} {0} {2}", tags.end_header_row, tags.th_begin, tags.th_end);
                AddIfNotEmpty(sb, tags.tr_end);
            }
        }
    }

    public class XmlBuilder : BaseFileOps, ITextBuilder, IDSetBuilder, IWriter
    {
        private string tn;
        private Manager m;


        public string Log()
        {
            return "";
        }

        public XmlBuilder(string tableName)
        {
            this.tn = tableName;
        }

        public XmlBuilder(Manager man)
        {
            this.m = man;
        }

        public bool SupportManyTablesInOneFile => true;

        public bool OkToSaveAllInOneFile(Dset data)
        {
            return true;
        }

        /// <summary>
        /// Row counter i runs across all tables, so row indices keep rising from one table to the
        /// next.
        /// </summary>
        public string Transform(Dset d, bool dry)
        {
            Assertions.IsTrue(d.tables.Count > 0, "No data converted from input files.");
            var res = new XmlConnector(m);

            var i = 0;
            var g = new Gen();

            var ttag = "Table";

            if (string.IsNullOrWhiteSpace(d.sourceName))
                res.FileStart(ttag);
            else
                res.FileStart(ttag, d.sourceName);
            foreach (var t in d.tables)
            {
                var datatag = "Data";
                var linetag = "Row";
                // A sheet element wraps a table only when it has more than one row. A single-row
                // table's Row sits directly under the root.
                if (t.data.Count > 1)
                    res.WorkSheetStart(datatag, t.name);
                foreach (var line in t.data)
                {
                    res.StartRow(i, linetag);
                    res.addRow(i, line);
                    res.EndRow(i, linetag);
                    i++;
                }

                if (t.data.Count > 1)
                    res.WorkSheetEnd(datatag);
            }

            res.FileEnd(ttag);
            return res.ResultString();
        }

        public string Transform(List<Dictionary<string, string>> lines)
        {
            Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");

            var res = new XmlConnector(Manager.getInstance());
            // Headers are registered before any row so addRow names elements after the sanitized
            // column names.
            AddHeader(lines[0], res);
            var i = 0;

            var g = new Gen();
            // A null table name gives root File0. Spaces are dropped from the row tag, e.g.
            // "Orders Record" becomes OrdersRecord.
            res.FileStart(tn);
            foreach (var line in lines)
            {
                res.StartRow(i, tn + " Record");
                res.addRow(i, g.DicIntoList(line, true));
                res.EndRow(i, tn + " Record");
                i++;
            }

            res.FileEnd(tn);
            return res.ResultString();
        }

        private void AddHeader(Dictionary<string, string> ab, XmlConnector co)
        {
            var i = 0;
            foreach (var c in ab.Keys)
            {
                co.AddColHeader(i, c);
                i++;
            }
        }

        public string Save(Dset ds, WriterOptions wp)
        {
            Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
            var data = string.Empty;
            // Both checks run before WriteToFile, so nothing is written when either fails.
            Assertions.IsTrue(ds.tables[0].data.Count > 0, "No data converted from input files.");
            WriteToFile(wp.filename, Transform(ds, false));
            return "\r\nSaved into " + wp.filename;
        }
    }
}
