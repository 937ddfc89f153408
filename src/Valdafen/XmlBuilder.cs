/*
 * Builds XML text from tabular data through XmlConnector and saves it. The Dset form wraps all
 * tables in one Table root. The row-list form uses the table name given to the constructor as its
 * root and the first row's keys as column names. Save checks that there is data, then writes the
 * Dset form to the target file.
 */
using System;
using System.Collections.Generic;

namespace Valdafen
{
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

        public string Transform(Dset d, bool dry)
        {
            Assertions.IsTrue(d.tables.Count > 0, "No data converted from input files.");
            var res = new XmlConnector(m);

            var i = 0;

            var rootTag = "Table";

            if (string.IsNullOrWhiteSpace(d.sourceName))
                res.FileStart(rootTag);
            else
                res.FileStart(rootTag, d.sourceName);
            foreach (var t in d.tables)
            {
                var datatag = "Data";
                var linetag = "Row";
                // Only tables with more than one row get their own named Data element; a
                // single-row table puts its row straight under the root.
                if (t.data.Count > 1)
                    res.WorkSheetStart(datatag, t.name);
                foreach (var line in t.data)
                {
                    // i keeps counting across tables, and rows use their own dictionary keys as
                    // element names.
                    res.StartRow(i, linetag);
                    res.addRow(i, line);
                    res.EndRow(i, linetag);
                    i++;
                }

                if (t.data.Count > 1)
                    res.WorkSheetEnd(datatag);
            }

            res.FileEnd(rootTag);
            return res.ResultString();
        }

        public string Transform(List<Dictionary<string, string>> lines)
        {
            Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");

            // This form uses Manager.getInstance rather than the constructor's Manager, and a tn
            // left null makes the root File0 and the rows Record.
            var res = new XmlConnector(Manager.getInstance());
            // Keys of the first row become the column element names for all rows, matched by
            // position.
            AddHeader(lines[0], res);
            var i = 0;

            var g = new Gen();
            res.FileStart(tn);
            foreach (var line in lines)
            {
                // MakeValName strips the space, so a table named Orders gives OrdersRecord rows.
                res.StartRow(i, tn + " Record");
                res.addRow(i, g.DicIntoList(line, true));
                res.EndRow(i, tn + " Record");
                i++;
            }

            res.FileEnd(tn);
            return res.ResultString();
        }

        private void AddHeader(Dictionary<string, string> row, XmlConnector co)
        {
            var i = 0;
            foreach (var c in row.Keys)
            {
                co.AddColHeader(i, c);
                i++;
            }
        }

        public string Save(Dset ds, WriterOptions wp)
        {
            Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
            Assertions.IsTrue(ds.tables[0].data.Count > 0, "No data converted from input files.");
            WriteToFile(wp.filename, Transform(ds, false));
            return "\r\nSaved into " + wp.filename;
        }
    }
}
