/*
 * Reads and writes the legacy binary Excel format through NPOI's HSSF classes, reusing the naming,
 * parsing and metadata helpers of Poi. Save normalizes the dataset, then writes either every table
 * into one sheet or each table into its own sheet. Each sheet gets a styled header in row 0 and
 * one row per data dictionary, capped at 255 cells. GetData loads the whole workbook and parses
 * each sheet in order into one Dset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;


public class Xls : Poi, IWriter, IParser
{
    public Xls(Manager man) :
     base(man)
    { }

    public string Save(Dset ds, WriterOptions wp)
    {
        // Called before anything is written, so every row can be written by key order alone.
        g.NormalizeColumnsAmountForEveryRow(ds, acrossAllTables: true);
        g.MakeSureTableNamesExists(ds, "Sheet");
        var sb = new StringBuilder();
        // FileMode.Create truncates an existing file before the workbook is built.
        using (var fs = new FileStream(wp.filename, FileMode.Create))
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            ICellStyle headerCellStyle = workbook.CreateCellStyle();
            headerCellStyle.FillForegroundColor = NPOI.SS.UserModel.IndexedColors.Aqua.Index;
            headerCellStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;

            // In one-sheet mode, the header comes from the first table with rows, and the rows of all
            // tables follow it in order. Row 0 is the header, so data starts at row 1.
            if (m.O<bool>(C.AllFilesInOneSheet))
            {
                SaveAllTablesInOneSheet(ds, workbook, headerCellStyle);
            }
            else
            {
                // A failing table goes to m.HandleException, and the remaining tables are still
                // written.
                foreach (var t in ds.tables)
                {
                    try
                    {
                        SaveTableInSeparateSheet(t, workbook, headerCellStyle);
                    }
                    catch (Exception e)
                    {
                        m.HandleException(e);
                    }
                }
            }


            SetAuthor(workbook);

            // Metadata is set before Write, so it is included in the saved stream.
            workbook.Write(fs);
        }
        sb.AppendLine("Saved into " + wp.filename);
        return sb.ToString();
    }

    private void SaveAllTablesInOneSheet(Dset d, HSSFWorkbook workbook, ICellStyle headerCellStyle)
    {


        // The sheet is named after the dataset's source, not after any table.
        var sheet = CreateSheet(workbook, d.sourceName);

        // headers are on first row, from the first table that has rows
        var t = d.tables.Find(x => x.data.Count > 0) ?? d.tables[0];

        CreateHeader(sheet, g.GetAllColumnsFromTable(t.data), headerCellStyle,t.name);
        int rowIndex = 1;

        // rowIndex carries on across tables, so the rows of each table follow those of the one
        // before it with no gap or extra header. Cells are placed by each row's own key order and
        // are not matched against the header names.
        foreach (var oneOfTheTables in d.tables)
        {

            m.RunSafe(() =>
            {


                foreach (var row in oneOfTheTables.data)
                {

                    IRow sheetRow = sheet.CreateRow(rowIndex);
                    int cellIndex = 0;
                    foreach (var key in row.Keys)
                    {
                        sheetRow.CreateCell(cellIndex).SetCellValue(row[key]);
                        cellIndex++;
                        // After the cell at index 254 is written, the count reaches 255 and the
                        // rest of the row is dropped.
                        if (cellIndex >= 255) break;//Cannot have more than 255 columns
                    }

                    rowIndex++;
                }




            });
        }
    }

    /// <summary>
    /// Tries up to 15 names: attempt 0 uses the cleaned table name and later attempts use
    /// CreateSpreadSheetName's generated "data" names. A duplicate or invalid name makes NPOI
    /// throw, which moves on to the next attempt, and null comes back if every attempt fails.
    /// </summary>
    public ISheet CreateSheet(HSSFWorkbook workbook, string name)
    {
        var clearedname = name;
        for (int att = 0; att < 15; att++)
        {
            try
            {

                clearedname = CreateSpreadSheetName(clearedname, att);
                ISheet sheet = workbook.CreateSheet(clearedname);
                return sheet;
            }
            catch (Exception e)
            {
                if (att > 10) clearedname = "Data" + g.tagNoDashShort;
                else clearedname = clearedname + g.tagNoDashShort;

                Logger.LogWeb(10, "att#" + att + clearedname + e.ToString());



            }
        }
        return null;
    }

    private void SaveTableInSeparateSheet(Tbl t, HSSFWorkbook workbook, ICellStyle headerCellStyle)
    {

        var sheet = CreateSheet(workbook, t.name);
        // CreateSheet returns null after 15 failed attempts, which this check catches.
        Assertions.IsNotNull(sheet, "Cannot create spreadsheet " + t.name);


        //headers are on first row

        CreateHeader(sheet, g.GetAllColumnsFromTable(t.data), headerCellStyle, t.name);

        int rowIndex = 1;
        foreach (var row in t.data)
        {

            IRow sheetRow = sheet.CreateRow(rowIndex);
            int cellIndex = 0;
            foreach (var key in row.Keys)
            {
                sheetRow.CreateCell(cellIndex).SetCellValue(row[key]);
                cellIndex++;

                if (cellIndex >= 255) break;//Cannot have more than 255 columns
            }

            rowIndex++;
        }
    }

    /// <summary>
    /// Writes the column names into row 0 with the shared fill style. At most 255 cells are
    /// written, and the user is told the table name when columns are dropped.
    /// </summary>
    private void CreateHeader(ISheet sheet, List<string> list, ICellStyle headerCellStyle, string name)
    {
        IRow headerRow = sheet.CreateRow(0);
        int cellIndex = 0;
        foreach (var h in list)
        {
            ICell cell = headerRow.CreateCell(cellIndex);
            cell.SetCellValue(h);
            cell.CellStyle = headerCellStyle;
            cellIndex++;
            if (cellIndex >= 255) { m.AppendResult(name+" has too many columns.In Old Excel format amount of columns cannot be more than 255."); break; };

        }
    }



    /// <summary>
    /// The file stream is closed once the workbook is loaded; parsing then runs on the in-memory
    /// workbook.
    /// </summary>
    public Dset GetData(string f)
    {
        HSSFWorkbook workbook;
        using (FileStream file = new FileStream(f, FileMode.Open, FileAccess.Read))
        {
            workbook = new HSSFWorkbook(file);
        }
        var dataset = new Dset(Path.GetFileNameWithoutExtension(f));//All the tables of the same file will have the same prefix of time
        for (int i = 0; i < workbook.NumberOfSheets; i++)
        {
            ISheet sheet = workbook.GetSheetAt(i);
            dataset.Add(ParseTable(sheet));
        }
        return dataset;
    }
}
