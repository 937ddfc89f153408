/*
 * Turns an ExcelSheet, whose rows map cell addresses such as "B3" to text, into rows keyed by
 * column header. CreateAbDictionaryForHeaders first maps each column letter in the sheet to a
 * header name, CreateColumnDataDictionary re-keys every data row through that map, and CreateTable
 * pads the rows so they all carry the same keys. The other methods convert between cell addresses,
 * column letters and 1-based column numbers.
 */
using System.Collections.Generic;
using System;

public class ExcelOps
{
    private Manager m;
    public ExcelOps()
    {
        m = Manager.getInstance();
    }
    /// <summary>
    /// Creates rectangular table data from excel file
    /// </summary>
    /// <param name="s"></param>
    /// <param name="ab"></param>
    /// <returns></returns>
    public List<Dictionary<string, string>> CreateTable(ExcelSheet s, out Dictionary<string, string> ab, bool FirstRowIsHeader = true, bool ValuelizeCols = false)
    {
        // Each output row holds one entry per header in ab.Values, in that order, and a header
        // with no cell in that row gets an empty string.
        List<Dictionary<string, string>> retval = new List<Dictionary<string, string>>();
        ab = new Dictionary<string, string>();
        var cts = CreateColumnDataDictionary(s, out ab, FirstRowIsHeader);
        foreach(var r in cts)
        {
            Dictionary<string, string> row = new Dictionary<string, string>();
            foreach(var k in ab.Values)
            {
                if (r.ContainsKey(k))
                {
                    row[k] = r[k];
                }
                else
                {
                    // zeroize unexisting cells
                    row[k] = string.Empty;
                }
            }
            retval.Add(row);
        }

        return retval;
    }

    /// <summary>
    /// Returns one dictionary per data row, keyed by header name. The first row is skipped when it
    /// holds headers, and a row with no cell in a known column is dropped, so there can be fewer
    /// output rows than sheet rows.
    /// </summary>
    public List<Dictionary<string, string>> CreateColumnDataDictionary(ExcelSheet s, out Dictionary<string, string> ab, bool FirstRowIsHeader = true)
    {
        List<Dictionary<string, string>> retval = new List<Dictionary<string, string>>();
        // create headers
        ab = CreateAbDictionaryForHeaders(s, FirstRowIsHeader);
        
        bool isFirstRow = true;
        foreach (var row in s.Data)
        {
            
            if (!(isFirstRow && FirstRowIsHeader))
            {
                Dictionary<string, string> r = new Dictionary<string, string>();
                foreach (var key in row.RowData.Keys)
                {
                    ExcellCell cl = GetCellFromAddress(key);
                    // A B C - L M F etc
                    if (ab.ContainsKey(cl.col))
                    {
                        // Columns with the same header text share one key, so the later cell
                        // overwrites the earlier one.
                        r[ab[cl.col]] = row.RowData[key];
                    }
                    else
                    {
                        Logger.log(4, "column letter haven't found into AB, will skip it for now");
                    }
                }
                if (r.Keys.Count > 0)
                {
                    retval.Add(r);
                }
                
            }
            
            isFirstRow = false;
        }
        return retval;
    }
    
    /// <summary>
    /// Use case where header is first row
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    private Dictionary<string, string> CreateAbDictionaryForHeaders(ExcelSheet s, bool FirstRowIsHeader = true)
    {
        // A column's header is its first-row text when FirstRowIsHeader is set and that text is
        // not blank, otherwise "Column" plus its letter. Columns are gathered over all rows, so a
        // column D first seen in row 4 becomes "ColumnD".
        Dictionary<string, string> ab = new Dictionary<string, string>();
        bool isFirst = true;
        try
        {
            if( s.Data == null || s.Data.Count == 0)
            {
                return ab;
            }
            foreach (var row in s.Data)
            {
                if (row.RowData != null && row.RowData.Count != 0)
                {
                    foreach (var celladd in row.RowData.Keys)
                    {
                        ExcellCell cl = GetCellFromAddress(celladd);
                        if (!ab.ContainsKey(cl.col) && row.RowData.ContainsKey(celladd))
                        {
                            string val = row.RowData[celladd];
                            // generate dummy header
                            if (string.IsNullOrWhiteSpace(val) || !isFirst || !FirstRowIsHeader)
                            {
                                val = "Column" + cl.col;
                            }
                            ab.Add(cl.col, val);
                        }
                    }
                    // Set only after a row that has cells, so leading empty rows do not take the
                    // header role.
                    isFirst = false;
                }
            }
            
        }
        catch (Exception ex)
        {
            m.HandleException(ex);
        }
       
        return ab;
    }

    public string[] GetFirstRow(ExcelSheet s)
    {
        List<string> retval = new List<string>();
        Assertions.IsTrue(s.Data.Count > 0, "Excel is empty.");
        Dictionary<string, string> fs = s.Data[0].RowData;
        foreach (string k in fs.Keys)
        {
            retval.Add(fs[k]);
        }
        return retval.ToArray();
    }

    /// <summary>
    /// Returns the column letter of the first-row cell whose text equals header. When several
    /// match, the last one wins, and with no match it returns an empty string.
    /// </summary>
    public string GetColByHeader(string header, ExcelSheet s)
    {
        
        Assertions.IsTrue(s.Data.Count > 0, "Excel is empty.");
        string retval = string.Empty;
        Dictionary<string, string> fs = s.Data[0].RowData;
        foreach (string k in fs.Keys)
        {
            if (header == fs[k])
            {
               retval = GetCellFromAddress(k).col;
            }
        }
        return retval;
    }


    /// <summary>
    /// "AB12" splits at the first digit into col "AB", row 12 and colNum 28. The letters must be
    /// uppercase, and an address without digits makes Substring throw because pos is -1.
    /// </summary>
    public ExcellCell GetCellFromAddress(string address)
    {
        int pos = address.IndexOfAny("0123456789".ToCharArray());
        string letters = address.Substring(0, pos);
        int rownum = int.Parse(address.Substring(pos));
        ExcellCell retval = new ExcellCell() { col = letters, row = rownum, colNum = ColumnNumber(letters) };
        return retval;
    }

    /// <summary>
    /// 28 gives div 1 and mod 2, so "A"+"B" = "AB". 52 gives mod 0, which becomes 26 with div
    /// lowered to 1, so "AZ". The input must be at least 1.
    /// </summary>
    public string ColumnAdress(int col)
    {
        if (col <= 26)
        {
            return Convert.ToChar(col + 64).ToString();
        }
        int div = col / 26;
        int mod = col % 26;
        if (mod == 0) { mod = 26; div--; }
        return ColumnAdress(div) + ColumnAdress(mod);
    }

    /// <summary>
    /// Reads the letters as base 26 with A = 1, so "AB" gives 2*1 + 1*26 = 28.
    /// </summary>
    public int ColumnNumber(string colAdress)
    {
        int[] digits = new int[colAdress.Length];
        for (int i = 0; i < colAdress.Length; ++i)
        {
            digits[i] = Convert.ToInt32(colAdress[i]) - 64;
        }
        int mul = 1; int res = 0;
        for (int pos = digits.Length - 1; pos >= 0; --pos)
        {
            res += digits[pos] * mul;
            mul *= 26;
        }
        return res;
    }

}
