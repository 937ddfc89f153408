/*
 * Converts every listed Excel file into one XML text through XmlConnector, with one file element
 * per workbook, one worksheet element per sheet and one record element per data row. The
 * FirstRowIsHeader option is passed to CreateColumnDataDictionary for each sheet. ConvertFile
 * returns a preview of the text and, unless dry is true, also writes the full text to OutFile.
 */
using Valdafen;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Linq.Expressions;

namespace Telvaza
{
    class ExcelIntoXml:BaseFileOps
    {
        ObservableCollectionEx<string> files;
        CsvOp op;

        /// <summary>
        /// Reads the same option that ConvertFile passes to CreateColumnDataDictionary for each
        /// sheet.
        /// </summary>
        public bool HeaderOn { get { return (bool)m.Opzz["FirstRowIsHeader"]; } }
        public ExcelIntoXml(ObservableCollectionEx<string> files, Manager manager) {
            this.files = files;
            m = manager;
            op = new CsvOp();
        }

        public string OutFile
        {
            get;
            internal set;
        }
        internal string ConvertFile(bool dry)
        {
            string res = "";
            StringBuilder xml = new StringBuilder();
            Excel.ZipExcelParser parser = new Excel.ZipExcelParser(m);
            ExcelOps ops = new ExcelOps();
            XmlConnector xc = new XmlConnector(m);
            foreach (string f in files)
            {
                string filename = Path.GetFileNameWithoutExtension(f);
                Excel.ExcelFile xlsx = parser.ParseExcelData(f);
                // ParseExcelData reports its own errors and returns an empty sheet list, so a file
                // that cannot be read reaches this check with zero sheets.
                Assertions.IsTrue(xlsx.sheets.Count > 0, "Can't find datasheets into this Excel file.");
                xc.FileStart(filename);
                int sheetnum = 0;
                foreach (ExcelSheet sheet in xlsx.sheets)
                {
                    Dictionary<string, string> columns;
                    List<Dictionary<string, string>> rows = ops.CreateColumnDataDictionary(sheet,out columns,(bool)m.Opzz["FirstRowIsHeader"]);
                    // The tag combines the sheet index and the sheet name. The same tag with
                    // "Record" appended names every row element of that sheet.
                    string sheetTag = xc.MakeValName(sheetnum, sheet.sheetName,"Sheet");
                    xc.WorkSheetStart(sheetTag,"");
                    int rowIndex = 0;
                    foreach (var item in rows)
                    {
                        // CreateColumnDataDictionary has already dropped the header row, so every
                        // dictionary is a data row.
                        xc.StartRow(rowIndex, sheetTag+"Record");
                        xc.addRow(rowIndex, item,false);
                        xc.EndRow(rowIndex, sheetTag + "Record");
                        rowIndex++;
                    }
                    xc.WorkSheetEnd(sheetTag);
                    sheetnum++;
                }
                xc.FileEnd(filename);
            }

            if (!dry)
            {
                // The file receives the full text. Only the returned preview is cut below.
                WriteToFile(OutFile, xc.ResultString());
            }
            res = xc.ResultString();
            // For example, a 60000-character result returns its first 50240 characters followed by
            // the note naming the output file.
            if (res.Length > 50240)
            {
                res = res.Substring(0, 50240) + "\r\n...\r\n\r\n\r\n XML is to big for preview... Click on Save button to store complete result " + m.Rez("OutFile", "");
            }
            return res;
        }

        /// <summary>
        /// Each column key becomes an element name wrapped around its value, and all of them sit
        /// inside one tr element.
        /// </summary>
        private void MakeLine(StringBuilder sb, Dictionary<string, string> cols)
        {
            sb.AppendLine("\t<tr>");
            foreach(string item in cols.Keys)
            {
                sb.AppendFormat("\t\t<{1}>{0}</{1}>", cols[item], item);
            }
            sb.AppendLine("\t</tr>");
        }
    }
}
