/*
 * Writes each Excel sheet as SQL text through a fresh SqlConnector: a start comment, the column
 * headers, a table named from the file name and sheet name, one row per table line, a closing
 * semicolon and an end comment.
 */
using System.Collections.Generic;
using Telvaza.Excel;
using System.IO;

class ExcelIntoSql : ExcelintoBase
{
    public ExcelIntoSql(ObservableCollectionEx<string> files):base(files)
    {

    }


    public override string CreateTableFromSheet(ExcelSheet sh, string filepath)
    {
        var con = new SqlConnector(m);
        
        con.WriteComment("Start of", sh.sheetName);
        var columns = new Dictionary<string, string>();
        var lines = op.CreateTable(sh, out columns, HeaderOn, false);
        
        AddHeader(columns, con);
        con.CreateTable(Path.GetFileNameWithoutExtension(filepath), sh.sheetName, true);
        int i = 0;
        foreach (var item in lines)
        {

            con.StartRow(i);
            con.addRow(i, item, null);
            con.EndRow(i);
            i++;
            
        }
        con.AddRaw(";");

        con.WriteComment("End of", sh.sheetName);
        return con.ResultString();
    }

    void AddHeader(Dictionary<string, string> columns, SqlConnector con)
    {
        int i = 0;
        foreach (var item in columns.Values)
        {
            // Without a header row each column still gets an empty header, so the header count
            // matches the column count.
            if (HeaderOn)
            {
                con.AddColHeader(i, item);
            }
            else
            {
                con.AddColHeader(i, "");
            }
            i++;
        }
    }

}
