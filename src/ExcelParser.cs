using System.Collections.Generic;
using System.IO;

public class ExcelParser : IParser
{
    Manager m;
    public ExcelParser(Manager m) { this.m = m; }
    public Dset GetData(string f) {
        // get name of file
        var name = Path.GetFileNameWithoutExtension(f);
        // create new parent root Dset
        var fileData = new Dset(name);
        // parse excel file to get its document structure
        Telvaza.Excel.ZipExcelParser ze = new Telvaza.Excel.ZipExcelParser(m);
        Telvaza.Excel.ExcelFile excelFile = ze.ParseExcelData(f);

        Assertions.IsTrue(excelFile.sheets.Count > 0, "Can't find datasheets into this Excel file.");
        foreach (var sheet in excelFile.sheets)
        {
            //append all datasheets
            ExcelOps eo = new ExcelOps();
            Dictionary<string, string> cols; // indexed by sheet
            // The Opzz option must hold a bool, or the cast throws.
            var data = eo.CreateTable(sheet, out cols, (bool)m.Opzz["FirstRowIsHeader"], false);
            // Each table is named after the file and the sheet, so sheets with the same name in
            // different files stay distinct.
            Tbl sheetTable = new Tbl(name + " " + sheet.sheetName, data, true);
            fileData.Add(sheetTable, false, false);
        }
        return fileData;
    }
}
