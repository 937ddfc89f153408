/*
 * Writes tables as .xlsx files by copying a template archive from the assets and replacing its
 * worksheet, shared-strings and styles parts. Every cell is a shared-string reference:
 * CreateSharedStrings gives each distinct header and value an index, CreateSheetData emits <c>
 * elements pointing at those indexes, and CreateSharedStringsXml lists the strings in index order.
 * Save picks the layout: one table goes to wp.filename, several tables go into one sheet when
 * C.AllFilesInOneSheet is set, and otherwise each table gets its own file in wp.foldername. The
 * async methods are run synchronously through AsyncHelpers.RunSync.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

public class ZipWriter : BaseFileOps, IWriter
{
 
    // dimension of document like A1:AB111
    public const string dataHead = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\" mc:Ignorable=\"x14ac\" xmlns:x14ac=\"http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac\"><dimension ref=\"{0}\"/><sheetViews><sheetView tabSelected=\"1\" workbookViewId=\"0\"></sheetView></sheetViews><sheetFormatPr defaultRowHeight=\"15\" x14ac:dyDescent=\"0.25\"/><sheetData>";
    /// <summary>
    /// Closes the sheetData and worksheet elements that dataHead opens.
    /// </summary>
    public const string dataEnd = "</sheetData><pageMargins left=\"0.7\" right=\"0.7\" top=\"0.75\" bottom=\"0.75\" header=\"0.3\" footer=\"0.3\"/></worksheet>";
    // row,spans
    public const string ROW = "<row r=\"{0}\" spans=\"1:{1}\" x14ac:dyDescent=\"0.25\">";
    // column,value
    public const string COL = "<c r=\"{0}\" t=\"s\"><v>{1}</v></c>";
    // sharedStrings.xml HEAD
    public const string sharedStringsHead = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" count=\"{0}\" uniqueCount=\"{1}\">";
    // sharedStringsValue count
    public const string sharedStringsValue = "<si><t>{0}</t></si>";
    /// <summary>
    /// Supplies the tag used in per-table file names and the column normalisation for datasets.
    /// </summary>
    private Gen g;

    public ZipWriter(Manager man) : base(man)
    {
        g = new Gen();
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    /// <summary>
    /// Builds the path from the folder, a backslash, the table name, an underscore and g.tag, and
    /// returns the message that Save collects.
    /// </summary>
    public async Task<string> CreateExcelFile(string outFolder, Tbl table, string sheetName = "sheet1")
    {
        var filename = string.Format("{0}\\{1}_{2}.xlsx", outFolder, table.name, g.tag);
        await CreateExcelFile(filename, table.data, sheetName);
        return "Saved into " + filename;
    }

    /// <summary>
    /// The assertions stop a null or empty table before any file is created. Shared strings are
    /// built before the sheet, so every cell can look up its index.
    /// </summary>
    public async Task CreateExcelFile(string outFile, List<Dictionary<string,string>> table, string sheetName = "sheet1")
    {
        Assertions.IsNotNull(table, "No data converted from input files.");
        Assertions.IsTrue(table.Count > 0, "No data converted from input files.");
        // SharedStrings contains all unique items in whole document
        var sharedStrings = CreateSharedStrings(table);
        int totalRows = 0;
        string sheetdata = CreateSheetData(table, sharedStrings,out totalRows);
        string sharedstrings = CreateSharedStringsXml(sharedStrings);
        await CreateExcelFile(outFile, sheetdata, sharedstrings, sheetName);
    }

    /// <summary>
    /// Shared strings are collected from every row of every table before the single sheet is built.
    /// </summary>
    public async Task SaveAllTablesInOneSheet(Dset ds, string filename)
    {
        Assertions.IsNotNull( ds.TotalCount > 0, "No data converted from input files.");
        // SharedStrings contains all unique items in whole document
        var sharedStrings = CreateSharedStrings(ds);
        string sharedstrings = CreateSharedStringsXml(sharedStrings);
        string sheetdata = CreateSheetData(ds, sharedStrings);
        await CreateExcelFile(filename, sheetdata, sharedstrings);
    }

    /// <summary>
    /// Writes one header row taken from the keys of the first row of the first table with rows, then
    /// every row of every table below it.
    /// </summary>
    private string CreateSheetData(Dset ds, Dictionary<string, int> sharedStrings)
    {
        // ds is passed through g.NormalizeColumnsAmountForEveryRow before its counts are read.
        g.NormalizeColumnsAmountForEveryRow(ds, true);
        ExcelOps eo = new ExcelOps();
        int totalRows = ds.TotalCount;
        Assertions.IsTrue(totalRows > 0, "No data converted from input files.");
        // The range spans MaxCols + 1 columns and one more row than TotalCount to allow for the
        // header, e.g. MaxCols 3 and 10 rows give "A1:D11".
        string dim = "A1:" + eo.ColumnAdress(ds.MaxCols + 1) + (totalRows + 1);

        StringBuilder sb = new StringBuilder(string.Format(dataHead, dim));
        // write headers
        int r = 1;
        int colNum = ds.MaxCols;
        {
            sb.AppendFormat(ROW, r, colNum);
            int c = 1;
            // Header cells come from the keys of the first row of AllDataRows, so the rows of the
            // other tables are laid out under those headers by position.
            foreach (var key in ds.AllDataRows().First().Keys)
            {
                var val = key == null ? string.Empty : key;
                if (sharedStrings.ContainsKey(val))
                {
                    int index = sharedStrings[val];
                    sb.AppendFormat(COL, eo.ColumnAdress(c) + r, index);
                }
                c++;
            }
            r++;
            sb.Append("</row>"); // close header
        }
        
        // loop tables and create data
        foreach (var values in ds.AllDataRows())
        {
            
            int c = 1; // excel columns start at 1
            sb.AppendFormat(ROW, r, colNum);
            // mark columns with strings
            
            foreach (var value in values.Values)
            {
                var val = value == null ? string.Empty : value;
                if (sharedStrings.ContainsKey(val))
                {
                    int index = sharedStrings[val];
                    sb.AppendFormat(COL, eo.ColumnAdress(c) + r, index);
                }
                else
                {
                    Logger.LogWeb(4, "Cannot find data into disctionary");
                }
                // Cells are placed by their position in each row's enumeration order. c advances
                // even when a value has no index, so a missing cell leaves a gap instead of
                // shifting the later cells left.
                c++;
            }
            r++;
            sb.Append("</row>"); // close row
            
        }
        sb.Append(dataEnd);
        return sb.ToString();
    }

    /// <summary>
    /// Writes a header row from the keys of table[0] at startrow, then one row per dictionary, e.g.
    /// 3 columns and 10 rows give the dimension "A1:C11" and nextRow 12 when startrow is 1.
    /// </summary>
    private string CreateSheetData(List<Dictionary<string, string>> table, Dictionary<string, int> sharedStrings, out int nextRow, int startrow = 1)
    {
        ExcelOps eo = new ExcelOps();

        Assertions.IsTrue(table.Count > 0, "No data converted from input files.");
        Assertions.IsTrue(table[0].Count > 0, "No data converted from input files.");

        string dim = "A1:" + eo.ColumnAdress(table[0].Count) + (table.Count+1);

        StringBuilder sb = new StringBuilder(string.Format(dataHead, dim));
        // write headers
        int r = startrow;
        // The spans attribute of every row uses the first row's column count.
        int colNum = table[0].Count;
       
        {
            sb.AppendFormat(ROW, r, colNum);
            int c = 1;
            foreach (var key in table[0].Keys)
            {
               
                var val = key == null ? string.Empty: key;
                // always fill headers in sharedStrings file, but not all of them will be found here...
                // if data row contains emptry cells
                if (sharedStrings.ContainsKey(val))
                {
                    int index = sharedStrings[val];
                    sb.AppendFormat(COL, eo.ColumnAdress(c) + r, index);
                }
                c++;
            }
            r++;
            sb.Append("</row>"); // close header
        }

        // loop tables and create data
        foreach (var values in table)
        {
            
            int c = 1; // excel columns start at 1
            sb.AppendFormat(ROW, r, colNum);
            // mark columns with strings
            foreach (var value in values.Values)
            {
                var val = value == null ? string.Empty : value;// to watch no null elements from source
                if (sharedStrings.ContainsKey(val))
                {
                    int index = sharedStrings[val];
                    sb.AppendFormat(COL, eo.ColumnAdress(c) + r, index);
                }
                // c advances for every value, found or not, so each value stays in the column that
                // matches its position among the row's values.
                c++;
            }

            r++;
            sb.Append("</row>"); // close row
        }
        sb.Append(dataEnd);
        // nextRow returns the next free row number, which is one past the last data row.
        nextRow = r;
        return sb.ToString();
    }
    
    public bool SupportManyTablesInOneFile
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Writes both count and uniqueCount as the number of distinct strings. It relies on keys
    /// enumerating in the order they were added, so that the nth &lt;si&gt; matches index n. Each
    /// string passes through Escape before it goes into the XML.
    /// </summary>
    private string CreateSharedStringsXml(Dictionary<string, int> sharedStrings)
    {
        StringBuilder sb = new StringBuilder(string.Format(sharedStringsHead, sharedStrings.Count, sharedStrings.Count));

        foreach (var str in sharedStrings.Keys)
        {
            sb.AppendFormat(sharedStringsValue, Escape(str));
        }
        sb.Append("</sst>");
        return sb.ToString();
    }


    /// <summary>
    /// Indexes start at 0 and follow first appearance, headers first, e.g. headers Name and Age
    /// with rows {Bob, 30} and {Ann, 30} give Name 0, Age 1, Bob 2, 30 3 and Ann 4. Null becomes
    /// the empty string, so an empty cell also gets an index.
    /// </summary>
    private Dictionary<string, int> CreateSharedStrings(List<Dictionary<string,string>> table)
    {
        
        
        Dictionary<string, int> sharedStrings = new Dictionary<string, int>();
        int i = 0;
        // put headers
        foreach (var key in table[0].Keys)
        {
            var val = key == null ? string.Empty : key;
            if( !sharedStrings.ContainsKey(val))
            {
                sharedStrings.Add(val, i);
                i++;
            }
        }

        foreach (var values in table)
        {
            
            foreach (var value in values.Values)
            {
                var val = value == null ? string.Empty : value;
                if (!sharedStrings.ContainsKey(val))
                {
                    sharedStrings.Add(val, i);
                    i++;
                }
            }
        }
        
        return sharedStrings;
    }

    /// <summary>
    /// Have to keep every unique string in the set
    /// </summary>
    /// <param name="ds"></param>
    /// <returns></returns>
    private Dictionary<string, int> CreateSharedStrings(Dset ds)
    {
        
        // Unlike the table version, each row's values are added before that row's keys, so the
        // header text of every table is indexed, not only that of the first.
        Dictionary<string, int> sharedStrings = new Dictionary<string, int>();
        int i = 0;
        foreach (var values in ds.AllDataRows())
        {
            foreach (var value in values.Values)
            {
                var val = value == null ? string.Empty : value;
                if (!sharedStrings.ContainsKey(val))
                {
                    sharedStrings.Add(val, i);
                    i++;
                }
            }
            foreach (var key in values.Keys)
            {
                var val = key == null ? string.Empty : key;
                if (!sharedStrings.ContainsKey(val))
                {
                    sharedStrings.Add(val, i);
                    i++;
                }
            }
        }
        return sharedStrings;
    }

    /// <summary>
    /// xl/styles.xml - default code sheme, used to visualize data
    /// </summary>
    /// <param name="outFile"></param>
    /// <param name="sheetdata"></param>
    /// <param name="sharedStrings"></param>
    /// <param name="sheetName"></param>
    /// <param name="style"></param>
    /// <returns></returns>
    public async Task CreateExcelFile(string outFile, string sheetdata, string sharedStrings, string sheetName = "sheet1", string style = "xcelCal/default-styles.xml")
    {
        // The template archive is copied to outFile first, and its parts are then replaced in
        // place.
        Assertions.AllNotNull("No Output data has been created from incoming file.", sheetdata, sharedStrings );
        CopyFileFromAssets("XTemplateZip", outFile);
        await WriteExcelXmlIntoArchive(outFile, sheetdata, sharedStrings, sheetName, style);
    }

    /// <summary>
    /// style file stores colors and styles
    /// </summary>
    /// <param name="sfi"></param>
    /// <param name="sheetdata"></param>
    /// <param name="sharedStrings"></param>
    /// <param name="sheetName"></param>
    /// <param name="style"></param>
    /// <returns></returns>
    async protected Task WriteExcelXmlIntoArchive(string file, string sheetdata,  string sharedStrings, string sheetName="sheet1", string style = "xcelCal/default-styles.xml")
    {
        // The archive is opened in Update mode on the file copied from the template. Disposing it
        // at the end writes the changed entries and closes the stream.
        FileStream stream = new FileStream(file, FileMode.Open);
        ZipArchive z = new ZipArchive(stream, ZipArchiveMode.Update);
        // write source data file
        var sn = "xl/worksheets/" + sheetName + ".xml";
        await WriteSingleFileIntoZip(sheetdata, z, sn);

        // write shared strings file
        await WriteSingleFileIntoZip( sharedStrings, z, @"xl/sharedStrings.xml");

        // write default styling or modified one specified in argument
        await WriteSingleFileIntoZip( ReadTextAsset(style), z, @"xl/styles.xml");

        z.Dispose();
    }

    

    /// <summary>
    /// Returns one "Saved into" line per written file. When the profile's r is not 5,
    /// Manager.Tiko25app is added to the results first.
    /// </summary>
    public string Save(Dset ds, WriterOptions wp)
    {
        StringBuilder sb = new StringBuilder();

        if (m.Profile.r != 5) { m.AppendResult(Manager.Tiko25app); }

        // save as one out file into one excel sheet
        // save as many xls files into output folder
        if (ds.tables.Count == 1)
        {
            Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
            // With exactly one table, the one-sheet option is not consulted and the table is
            // written to wp.filename.
            Tbl t = ds.tables[0];
            AsyncHelpers.RunSync(() => CreateExcelFile(wp.filename, t.data, "sheet1"));
            sb.AppendLine("Saved into " + wp.filename);
        }else if (m.O<bool>(C.AllFilesInOneSheet))
        {
            AsyncHelpers.RunSync(() => SaveAllTablesInOneSheet(ds, wp.filename));
            sb.AppendLine("Saved into " + wp.filename);
        }
        else
        {
            Assertions.NonEmptyString( wp.foldername, "Please select output folder for result files." );
            foreach (var t in ds.tables)
            {
                // Each table gets its own file inside wp.foldername, named from the table and
                // g.tag. The folder name must not be empty.
                sb.AppendLine(AsyncHelpers.RunSync(() => CreateExcelFile(wp.foldername, t, "sheet1")));
            }
        }
        
        return sb.ToString();

    }
}
