/*
 * Builds one SQL CREATE TABLE script from converted rows. Transform gathers the column names
 * across all rows through Gen and writes an id column typed with the dialect's primary key type.
 * It then writes one text-typed column per name, then FileName and SheetName columns when the
 * Manager flags ask for them.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Action:1 Save Sql file with list of SQL commands 
/// </summary>
internal class CreateTable : ITextBuilder
{


   
    SqlDialect dia;
    Gen gen;
    string tableName;
    Manager manager;

    public string resExt()
    {
        return ".sql";
    }

    public string Log()
    {
        return "";
    }

    public CreateTable(string dialect, string tablename,Manager m)
    {
        dia = new SqlDialect(dialect);
        tableName = tablename;
        manager = m;

        gen = new Gen();
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {
        Assertions.IsNotNull(lines, "No data converted from input files.");
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");

        var sb = new StringBuilder();
        var cols=gen.GetAllColumnsFromTable(lines);
        
        // Square brackets wrap each identifier and any inner "]" is doubled, so table a]b gives
        // [a]]b] and its key column [a]]bId].
        sb.AppendFormat("CREATE TABLE [{0}] (\r\n  [{0}Id] " + dia.primaryKeyType,tableName.Replace("]", "]]"));

        foreach (var c in cols)
        {
            sb.AppendFormat("\r\n,[{0}] " + dia.fieldTextType, c.Replace("]", "]]"));
        }

        if (manager.AddFilenameField)
        {
            sb.AppendFormat("\r\n,[FileName] " + dia.fieldTextType );
        }

        if (manager.AddSheetnameField)
        {
            sb.AppendFormat("\r\n,[SheetName] " + dia.fieldTextType);
        }

        sb.AppendLine("\r\n);");

        return sb.ToString();
    }
  
 
}
