/*
 * Builds one multi-row INSERT INTO statement from converted rows. Transform writes the column list
 * that Gen gathers across all rows, and adds FileName and SheetName when the Manager flags are
 * set. It then appends one VALUES tuple per row from MakeLine, joined by commas and closed with a
 * semicolon.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Action:2 Save Sql file with list of SQL commands, will be transformed into:
/// </summary>
/// 
internal class InsertInto : ITextBuilder
{
  
    SqlDialect dia;
    Gen gen;
    string tableName;
    Manager manager;

    public InsertInto(string dialect, string tablename,Manager m)
    {
        dia = new SqlDialect(dialect);
        tableName = tablename;
        manager = m;

        gen = new Gen();
    }

    public string Log()
    {
        return "";
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {
        Assertions.IsNotNull(lines, "No data converted from input files.");
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");

        var cols = gen.GetAllColumnsFromTable(lines);
        var sb = new StringBuilder();
    
        // The table name is bracketed with any "]" doubled, the same rule applied to each column
        // name below.
        sb.AppendFormat("\r\n INSERT INTO [{0}] ( ", tableName.Replace("]", "]]"));
        // The first flag keeps a comma off the first item; every later item is prefixed with one.
        bool first = true;
        foreach (var c in cols)
        {
            if (first)
            {
                sb.AppendFormat("[{0}]",c.Replace("]", "]]"));
                first = false;
            }
            else
            {
                sb.AppendFormat(",[{0}]", c.Replace("]", "]]"));
            }
        }

        if (manager.AddFilenameField)
        {
            sb.AppendFormat(",[FileName]" );
        }

        if (manager.AddSheetnameField)
        {
            sb.AppendFormat(",[SheetName]" );
        }

        sb.AppendLine(") VALUES ");

        first = true;
        foreach (var row in lines)
        {
            
            var line=MakeLine(row);
            if (first)
            {
                sb.Append(line);
                first = false;
            }
            else
            {
                sb.Append("," + line);
            }
            
        }
        sb.AppendLine(";");
        return sb.ToString();
    }


    /// <summary>
    /// Writes every value of the row as a quoted string with single quotes doubled, so O'Neil
    /// becomes 'O''Neil'. Values follow the dictionary's own enumeration order; the column list
    /// built in Transform is not consulted here.
    /// </summary>
    public string MakeLine(Dictionary<string, string> row)
    {
        var sb = new StringBuilder();
        sb.Append("(");
        
        bool first=true;
        foreach (var val in row.Values)
        {
            if (first)
            {
                sb.AppendFormat("'{0}'",val.Replace("'","''"));
                first = false;
            }
            else
            {
                sb.AppendFormat(",'{0}'", val.Replace("'", "''"));
            }
        }
        sb.Append(")\r\n");
        return sb.ToString();
    }

}
