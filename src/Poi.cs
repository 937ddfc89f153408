/*
 * Shared spreadsheet logic for the Xls and Xlsx classes, built on NPOI's common ISheet and ICell
 * interfaces. Reading goes ParseTable, then GetCellVal and SetSchema for each cell, and produces a
 * Tbl of string rows keyed by header names together with a per-column type schema. Writing uses
 * CreateSpreadSheetName and clearName to build legal sheet names and SetAuthor to fill workbook
 * metadata. The Manager and the Gen helper are shared by these methods and by the subclasses, and
 * FormulaError persists across calls on the same instance.
 */
using System.Collections.Generic;
using System;
using NPOI.SS.UserModel;

public class Poi
{



    public Manager m;
    public Gen g;

    string[] invalidChars = new string[] { ":", "\\", "/", "?", "*", "[", "]" };// These characters are prohibited to use in excel sheet name.
    public Poi(Manager man)
    {






        m = man;
        g = new Gen();


    }

    /// <summary>
    /// att is the retry number used by CreateSheet. Attempt 0 returns the cleaned name, with names
    /// longer than 29 characters cut to 20 characters plus att and g.tagNoDashShort. Any later
    /// attempt ignores the name and returns "data" followed by att and g.tagNoDashShort.
    /// </summary>
    public string CreateSpreadSheetName(string suggestname, int att)
    {
        var clearedname = clearName(suggestname);
        if (clearedname.Length > 29)
        {
            clearedname = clearedname.Substring(0, 20) + att + g.tagNoDashShort;
        }
        if (att == 0)
            return clearedname;
        else
            return "data" + att + g.tagNoDashShort;//Cannot find spreadsheet data
    }

    /// <summary>
    /// A blank or null name becomes "data" plus g.tagNoDashShort. Any other name is trimmed and has
    /// every prohibited character removed, so a name made only of those characters comes back
    /// empty.
    /// </summary>
    public string clearName(string nm)
    {
        if (string.IsNullOrWhiteSpace(nm))
        {
            return "data" + g.tagNoDashShort;
        }
        else
        {
            var clearedname = nm.Trim();
            foreach (var c in invalidChars)
            {
                clearedname = clearedname.Replace(c, "");
            }
            return clearedname;
        }
    }

    /// <summary>
    /// Both workbook formats get the same value C.cw as author, description or comments, and title.
    /// Any other IWorkbook type is left unchanged.
    /// </summary>
    public void SetAuthor(NPOI.SS.UserModel.IWorkbook workbook)
    {
        m.RunSafe(() =>
        {
            if (workbook is NPOI.XSSF.UserModel.XSSFWorkbook)
            {
                NPOI.XSSF.UserModel.XSSFWorkbook xssfwkb = (NPOI.XSSF.UserModel.XSSFWorkbook)workbook;
                NPOI.POIXMLProperties xmlProps = xssfwkb.GetProperties();
                NPOI.CoreProperties coreProps = xmlProps.CoreProperties;
                coreProps.Creator = C.cw;
                coreProps.Description = C.cw;
                coreProps.Title = C.cw;
            }
            else if (workbook is NPOI.HSSF.UserModel.HSSFWorkbook)
            {
                NPOI.HSSF.UserModel.HSSFWorkbook hssfwkb = (NPOI.HSSF.UserModel.HSSFWorkbook)workbook;
                NPOI.HPSF.SummaryInformation si = hssfwkb.SummaryInformation;
                if (si != null)
                {
                    si.Author = C.cw;
                    si.Comments = C.cw;
                    si.Title = C.cw;
                }
                else
                {


                    // An .xls file may have no summary stream, so fresh summary and document
                    // summary sets are created and attached to the workbook.
                    NPOI.HPSF.DocumentSummaryInformation dsi = NPOI.HPSF.PropertySetFactory.CreateDocumentSummaryInformation();
                    NPOI.HPSF.SummaryInformation si1 = NPOI.HPSF.PropertySetFactory.CreateSummaryInformation();
                    si1.Author = C.cw /* set the author */;
                    si1.Comments = C.cw;
                    si1.Title = C.cw;
                    hssfwkb.DocumentSummaryInformation = dsi;
                    hssfwkb.SummaryInformation = si1;
                }
            }
        });

    }

    public bool SupportManyTablesInOneFile
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Always accepts the data; the argument is not inspected.
    /// </summary>
    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }


    /// <summary>
    /// Builds one Tbl from a sheet: rows become string dictionaries and the schema gets an entry
    /// for each key the first time a cell supplies it. The header map is shared across rows, so a
    /// column first met without a header gets a generated key, and later rows reuse it.
    /// </summary>
    public Tbl ParseTable(ISheet sheet)
    {
        var t = new Tbl();
        var header = new Dictionary<int, string>();
        {
            m.RunSafe(() =>
            {

                {
                    t.name = sheet.SheetName;
                }



                // LastRowNum is the last row index, so the bound is inclusive; rows that GetRow
                // returns null for are skipped.
                for (int row = 0; row <= sheet.LastRowNum; row++)
                {
                    // Each row runs in its own m.RunSafe call, nested inside the call for the
                    // whole sheet.
                    m.RunSafe(() =>
                    {

                        if (sheet.GetRow(row) != null) //null is when the row only contains empty cells 
                        {
                            // Only row 0 can be a header, and only when
                            // m.O<bool>("FirstRowIsHeader") is true; otherwise row 0 is read as
                            // data.
                            if ((row == 0) && m.O<bool>("FirstRowIsHeader"))
                            {
                                foreach (ICell c in sheet.GetRow(row).Cells)
                                {
                                    header[c.ColumnIndex] = g.MakeValName(c.ColumnIndex, GetCellVal(c));
                                }
                            }
                            else
                            {
                                var rd = new Dictionary<string, string>();
                                foreach (ICell c in sheet.GetRow(row).Cells)
                                {
                                    string key;
                                    if (header.ContainsKey(c.ColumnIndex))
                                    {
                                        key = header[c.ColumnIndex];
                                    }
                                    else
                                    {
                                        // Column 3 with no header cell gets a key built by
                                        // g.MakeValName from 3 and "Col3".
                                        key = g.MakeValName(c.ColumnIndex, "Col" + c.ColumnIndex);
                                        header[c.ColumnIndex] = key;
                                    }
                                    rd[key] = GetCellVal(c);
                                    if (!t.Schema.ContainsKey(key))
                                    {
                                        // Columns whose first cell is blank get no schema entry
                                        // here, so a later row with a typed cell in that column
                                        // can still supply one.
                                        SetSchema(c, t, key);
                                    }


                                }
                                // Rows keep only the cells that exist, so rows in one table may
                                // have different key sets.
                                t.data.Add(rd);
                            }
                        }
                    });
                }
            });
        }
        return t;
    }



    /// <summary>
    /// Maps NPOI cell types to CLR types: numeric to double, string to string, and formula or
    /// boolean to bool. Blank, error and other types add nothing. The caller checks that the key is
    /// absent, because Add would throw on a duplicate.
    /// </summary>
    private void SetSchema(ICell c, Tbl t, string key)
    {


        m.RunSafe(() =>
        {
            switch (c.CellType)
            {
                case NPOI.SS.UserModel.CellType.Numeric:
                    {
                        t.Schema.Add(key, new ColumnSchema(key, 3.14.GetType(), 0));
                        break;
                    }
                case NPOI.SS.UserModel.CellType.String:
                    {

                        t.Schema.Add(key, new ColumnSchema(key, "".GetType(), 0));
                        break;
                    }
                case NPOI.SS.UserModel.CellType.Formula:
                case NPOI.SS.UserModel.CellType.Boolean:
                    {
                        t.Schema.Add(key, new ColumnSchema(key, true.GetType(), 0));
                        break;
                    }
                default:
                    {
                        break;
                    }

            }

        });





    }

    /// <summary>
    /// Returns the cell's value as text, or "" for blank, unhandled or failing cells.
    /// Date-formatted numbers use DateCellValue, and formulas return their formula text rather than
    /// a computed result.
    /// </summary>
    public string GetCellVal(ICell c)
    {
        var res = "";
        m.RunSafe(() =>
        {
            switch (c.CellType)
            {
                case NPOI.SS.UserModel.CellType.Blank:
                    res = "";
                    break;
                case NPOI.SS.UserModel.CellType.Boolean:
                    res = string.Format("{0}", c.BooleanCellValue);
                    break;
                case NPOI.SS.UserModel.CellType.Numeric:
                    // A date-formatted number is a date.
                    res = DateUtil.IsCellDateFormatted(c) ? string.Format("{0}", c.DateCellValue) : string.Format("{0}", c.NumericCellValue);
                    break;
                case NPOI.SS.UserModel.CellType.String:
                    res = string.Format("{0}", c.StringCellValue);
                    break;
                case NPOI.SS.UserModel.CellType.Formula:
                    {
                        // The message is shown only for the first formula cell met by this
                        // instance, because FormulaError is set and never cleared in these
                        // classes.
                        if (FormulaError == false)
                        {
                            m.AppendResult("Formulas detected into excel file." +
                                    "Please convert all formulas into values before converting.\r\n");
                            m.PlayEffect("OpenUrl", "http://www.datatools.example/2019/11/turn-excel-formulas-into-values.html");
                            FormulaError = true;
                        }
                        res = string.Format("{0}", c.CellFormula);
                        break;

                    }

                default:
                    break;
            }
        });
        return res;
    }

    /// <summary>
    /// Removes rows from index floor(0.75 × PhysicalNumberOfRows) up to PhysicalNumberOfRows - 1.
    /// For example, 100 physical rows gives a start of 75 and removes indices 75 to 99.
    /// </summary>
    public void Pokocati(ISheet sh)
    {
        m.RunSafe(() =>
        {
            int amountOfRows = sh.PhysicalNumberOfRows;
            int startOfKock = (int)(amountOfRows * 0.75);

            for (int i = startOfKock; i < amountOfRows; i++)
            {
                sh.RemoveRow(sh.GetRow(i));
            }
        });
    }
    /// <summary>
    /// Shared by every GetCellVal call on the instance, so it spans all sheets and files parsed
    /// with this object.
    /// </summary>
    public bool FormulaError;
}
