/*
 * Copies every sheet of each selected workbook, in input order, into one new HSSF workbook and
 * writes it to the file named by ap.OutFile. When the profile value r is not 5, a ShowLastForm
 * effect is played, a result line is appended and each source sheet loses its trailing rows before
 * it is copied. The source files are only read, never written.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;


/*
 * Merge many xsl file into one
 */

class MergeXls : IStrimer
{
    Manager man;

    public MergeXls(Manager man)
    {
        this.man = man;
    }

    public async void Run(ApStrim25 ap)
    {

        ObservableCollectionEx<string> files = man.InputItems;

        var destWorkbook = new HSSFWorkbook();

        int sectionType = man.Profile.r;
        if (sectionType != 5)
        {
            man.PlayEffect("ShowLastForm");
            man.AppendResult(Manager.Tiko25app);
        }

        foreach (string f in files)
        {
            // HSSFWorkbook reads only the binary .xls format, so an input in another format makes
            // this loop throw.
            using (FileStream fs = new FileStream(f, FileMode.Open, FileAccess.Read))
            {
                HSSFWorkbook hssfwb = new HSSFWorkbook(fs);

                for (int i = 0; i < hssfwb.NumberOfSheets; i++)
                {
                    HSSFSheet sourceSheet = (HSSFSheet)hssfwb.GetSheetAt(i);

                    if (sectionType != 5)
                    {
                        Pokocati(sourceSheet);
                    }

                    // The sheet keeps its source name; a name already taken by an earlier workbook
                    // gets " (2)", " (3)"... so that NPOI accepts it.
                    string name = hssfwb.GetSheetName(i);
                    for (int n = 2; destWorkbook.GetSheetIndex(name) >= 0; n++) { name = hssfwb.GetSheetName(i) + " (" + n + ")"; }
                    sourceSheet.CopyTo(destWorkbook, name, true, true);
                }
            }
        }

        string destFile = ap.OutFile(man);
        // FileMode.Create replaces any file already there.
        using (FileStream writer = new FileStream(destFile, FileMode.Create, FileAccess.Write))
        {
            destWorkbook.Write(writer);
        }

        man.AppendResult("Saved into " + destFile);

    }

    //удалить последнюю четверть
    private void Pokocati(HSSFSheet sh)
    {
        int rowCount = sh.PhysicalNumberOfRows;
        // The cut starts at 75% of the physical row count, truncated: 10 rows give 7, so rows 7, 8
        // and 9 are removed, and a one-row sheet gives 0 and loses its only row.
        int rowStart = (int)(rowCount * 0.75);

        for (int rowIndex = rowStart; rowIndex < rowCount; rowIndex++)
        {
            sh.RemoveRow(sh.GetRow(rowIndex));
        }
    }
}
