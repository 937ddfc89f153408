/*
 * Converts a list of Excel files into one text. Each file is parsed, every sheet goes through
 * CreateTableFromSheet, and the pieces are appended after the style text. Subclasses override
 * CreateTableFromSheet to choose the output format; the base version adds nothing.
 */
using System.Collections.Generic;

    public class ExcelintoBase : BaseFileOps
    {
        internal ObservableCollectionEx<string> files;
        internal Tags tags;
        internal string wikitype;
        internal string style="";
        internal ExcelOps op;

        public ExcelintoBase(ObservableCollectionEx<string> files, string topStyle = "")
        {
            this.files = files;
            style = topStyle;
            m = Manager.getInstance();
            this.op = new ExcelOps();
        }
        public string OutFile { get; internal set; }

        public string ConvertFile(bool dry, bool returnFullText = false)
        {
            string ret = "";
            var sb = new System.Text.StringBuilder(style);
            foreach (var item in files)
            {
                var parser = new Telvaza.Excel.ZipExcelParser(m);
                var parsed = parser.ParseExcelData(item);
                // Every file must yield at least one sheet.
                Assertions.IsTrue(parsed.sheets.Count > 0, "Can't find datasheets into this Excel file.");
                foreach (var sh in parsed.sheets)
                {
                    sb.Append(CreateTableFromSheet(sh, item));
                }
            }            
            if (returnFullText)
            {
                ret = sb.ToString();
            }
            else
            {
                ret = CutPreview(sb.ToString());
            }
            // A real run writes the full text, never the preview, to OutFile, which must be set
            // beforehand, and returns only the saved-path message.
            if (!dry)
            {
                WriteToFile(OutFile, sb.ToString());
                ret = "\r\nSaved into " + OutFile;
            }

            return ret;
        }
        public virtual string CreateTableFromSheet(ExcelSheet sh, string filename = "")
        {
            return "";
        }

        /// <summary>
        /// Values come out in the dictionary's key enumeration order.
        /// </summary>
        public List<string> DicValsIntoList(Dictionary<string, string> line)
        {
            var ret = new List<string>();
            foreach (var item in line.Keys)
            {
                ret.Add(line[item]);
            }
            return ret;

        }

    }
