/*
 * Reads and writes the XML-based Excel format through NPOI's XSSF classes, reusing Poi for naming,
 * parsing and metadata. Unlike Xls, Save has no one-sheet mode: each table always gets its own
 * sheet with a styled header row, and a table that throws is reported without stopping the others.
 * GetData loads the workbook and turns each sheet, in order, into a table of one Dset.
 */
using System;
using System.IO;
using System.Text;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;

public class Xlsx : Poi, IWriter, IParser
{
    public Xlsx(Manager man) :
     base(man)
    { }

    /// <summary>
    /// Uses the same 15-attempt naming scheme as the Xls version and returns null when no attempt
    /// gives a name the workbook accepts.
    /// </summary>
    public ISheet CreateSheet(XSSFWorkbook workbook, string name)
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

    public string Save(Dset ds, WriterOptions wp)
    {
        // Rows are normalized first so that key order matches the header across all tables.
        g.NormalizeColumnsAmountForEveryRow(ds, acrossAllTables: true);
        g.MakeSureTableNamesExists(ds, "Sheet");
        var sb = new StringBuilder();
        // The target file is truncated when it is opened, before any sheet is built.
        using (var fs = new FileStream(wp.filename, FileMode.Create))
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            ICellStyle headerCellStyle = workbook.CreateCellStyle();
            headerCellStyle.FillForegroundColor = NPOI.SS.UserModel.IndexedColors.Aqua.Index;
            headerCellStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;

            foreach (var t in ds.tables)
            {
                try
                {
                    SaveTable(t, workbook, headerCellStyle);
                }
                catch (Exception e)
                {
                    m.HandleException(e);
                }
            }

            SetAuthor(workbook);
            workbook.Write(fs);

        }
        sb.AppendLine("Saved into " + wp.filename);

        return sb.ToString();
    }

    /// <summary>
    /// Row 0 is the header and data starts at row 1. Each row's cells follow its dictionary key
    /// order.
    /// </summary>
    private void SaveTable(Tbl t, XSSFWorkbook workbook, ICellStyle headerCellStyle)
    {
        var sheet = CreateSheet(workbook, t.name);
        Assertions.IsNotNull(sheet, "Cannot create spreadsheet " + t.name);


        //headers are on first row

        CreateHeader(sheet, g.GetAllColumnsFromTable(t.data), headerCellStyle,t.name);

        int rowIndex = 1;
        foreach (var row in t.data)
        {

            IRow xlsxRow = sheet.CreateRow(rowIndex);
            int cellIndex = 0;
            foreach (var key in row.Keys)
            {
                xlsxRow.CreateCell(cellIndex).SetCellValue(row[key]);
                cellIndex++;

                // The same 255-cell limit as the legacy format applies here, so wider rows are cut
                // off.
                if (cellIndex >= 255) break;//Cannot have more than 255 columns
            }

            rowIndex++;
        }
    }

    /// <summary>
    /// The header is cut at 255 cells, and a note naming the table is added to the result text.
    /// </summary>
    private void CreateHeader(ISheet sheet, List<string> list, ICellStyle headerCellStyle,string name)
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
    /// Each sheet becomes one table of the returned Dset, in workbook order.
    /// </summary>
    public Dset GetData(string f)
    {
        XSSFWorkbook xssfwb;
        using (FileStream file = new FileStream(f, FileMode.Open, FileAccess.Read))
        {
            xssfwb = new XSSFWorkbook(file);
        }
        var dataset = new Dset(Path.GetFileNameWithoutExtension(f));//All the tables of the same file will have the same prefix of time
        for (int i = 0; i < xssfwb.NumberOfSheets; i++)
        {
            ISheet sheet = xssfwb.GetSheetAt(i);
            dataset.Add(ParseTable(sheet));
        }
        return dataset;
    }
}
