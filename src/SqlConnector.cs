using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// The column types of one SQL dialect: "tsql", "mysql", "sqlite" or "oracle"; any other name
/// gives plain types that each of them accepts.
/// </summary>
public class SqlDialect
{
    public string primaryKeyType;
    public string fieldTextType;

    public SqlDialect(string dialect)
    {
        switch (dialect)
        {
            case "mysql":
                primaryKeyType = "INT AUTO_INCREMENT PRIMARY KEY";
                fieldTextType = "TEXT";
                break;
            case "sqlite":
                primaryKeyType = "INTEGER PRIMARY KEY AUTOINCREMENT";
                fieldTextType = "TEXT";
                break;
            case "oracle":
                primaryKeyType = "NUMBER GENERATED ALWAYS AS IDENTITY PRIMARY KEY";
                fieldTextType = "NVARCHAR2(2000)";
                break;
            case "tsql":
                primaryKeyType = "INT IDENTITY(1,1) PRIMARY KEY";
                fieldTextType = "NVARCHAR(MAX)";
                break;
            default:
                primaryKeyType = "INTEGER PRIMARY KEY";
                fieldTextType = "TEXT";
                break;
        }
    }
}

/// <summary>
/// Writes SQL text into one buffer, in the dialect the options choose ("tsql", "mysql", "sqlite"
/// or "oracle"; plain SQL when none is set): column headers are registered before rows, then
/// CREATE TABLE, INSERT heads and value rows follow.
/// </summary>
public class SqlConnector
{
    public bool firstValLine = true;
    readonly string dialect;
    readonly SqlDialect dia;
    readonly Gen g = new Gen();
    readonly StringBuilder res = new StringBuilder();
    readonly List<string> keys = new List<string>();
    readonly List<string> cols = new List<string>();
    string tableName;

    public SqlConnector(Manager m)
    {
        dialect = new[] { "tsql", "mysql", "sqlite", "oracle" }.FirstOrDefault(d => m.O<bool>(d)) ?? "";
        dia = new SqlDialect(dialect);
    }

    string Q(string name)
    {
        switch (dialect)
        {
            case "mysql": return "`" + name + "`";
            case "oracle": return "\"" + name + "\"";
            default: return "[" + name + "]";
        }
    }

    /// <summary>The SQL written so far; before any statement, the registered columns' definitions.</summary>
    public string ResultString()
    {
        if (res.Length == 0)
            return string.Join(",\r\n", cols.Select(c => Q(c) + " " + dia.fieldTextType));
        return res.ToString();
    }

    public void ClearResult()
    {
        res.Clear();
    }

    public void AddRaw(string text)
    {
        res.Append(text);
    }

    public void WriteComment(params string[] lines)
    {
        res.AppendLine().AppendLine("-- " + string.Join(" ", lines));
    }

    /// <summary>Registers a column; returns its name made safe for SQL.</summary>
    public string AddColHeader(int col, object name)
    {
        var cn = g.MakeValName(col, name + "", "Col");
        while (cols.Contains(cn))
            cn = cn + col;
        keys.Add(name + "");
        cols.Add(cn);
        return cn;
    }

    public void CreateTable(Tbl t, bool startInsert)
    {
        tableName = g.MakeValName(0, t.name, "Table");
        WriteCreate(t.Schema);
        if (startInsert)
            res.Append(InsertIntoFrontPart(t));
    }

    public void CreateTable(string fileName, string tableName, bool startInsert)
    {
        this.tableName = g.MakeValName(0, string.IsNullOrEmpty(fileName) ? tableName : fileName + "_" + tableName, "Table");
        WriteCreate(null);
        if (startInsert)
            res.Append(InsertIntoFrontPart(null));
    }

    void WriteCreate(Dictionary<string, ColumnSchema> schema)
    {
        res.AppendFormat("CREATE TABLE {0} (", Q(tableName));
        for (int i = 0; i < cols.Count; i++)
        {
            res.AppendFormat("{0}\r\n  {1} {2}", i == 0 ? "" : ",", Q(cols[i]), ColType(schema, i));
        }
        res.Append("\r\n);\r\n");
    }

    string ColType(Dictionary<string, ColumnSchema> schema, int i)
    {
        ColumnSchema cs = null;
        if (schema == null || !(schema.TryGetValue(cols[i], out cs) || schema.TryGetValue(keys[i], out cs)) || cs == null || cs.DataType == null)
            return dia.fieldTextType;
        if (cs.DataType == typeof(int) || cs.DataType == typeof(long) || cs.DataType == typeof(short))
            return dialect == "oracle" ? "NUMBER(19)" : "INTEGER";
        if (cs.DataType == typeof(decimal) || cs.DataType == typeof(double) || cs.DataType == typeof(float))
            return dialect == "oracle" ? "NUMBER" : "DECIMAL(28,8)";
        return dia.fieldTextType;
    }

    public string InsertIntoFrontPart(Tbl t)
    {
        if (t != null)
            tableName = g.MakeValName(0, t.name, "Table");
        return "INSERT INTO " + Q(tableName) + " (" + string.Join(",", cols.Select(Q)) + ") VALUES";
    }

    public void StartRow(int row)
    {
        res.Append(firstValLine ? "\r\n(" : "\r\n,(");
        firstValLine = false;
    }

    /// <summary>The row's values as comma-separated SQL literals, in the order of the headers.</summary>
    public void addRow(int row, Dictionary<string, string> values, Tbl t)
    {
        var vals = values.Values.ToList();
        for (int i = 0; i < keys.Count; i++)
        {
            string v;
            if (!values.TryGetValue(keys[i], out v))
                v = i < vals.Count ? vals[i] : null;
            res.Append(i == 0 ? "" : ",").Append(Literal(v));
        }
    }

    string Literal(string v)
    {
        if (v == null)
            return "NULL";
        // MySQL reads a backslash in a string as an escape.
        if (dialect == "mysql")
            v = v.Replace("\\", "\\\\");
        return (dialect == "tsql" ? "N'" : "'") + v.Replace("'", "''") + "'";
    }

    public void EndRow(int row)
    {
        res.Append(")");
    }

    /// <summary>T-SQL takes at most 1000 rows in one VALUES list.</summary>
    public bool is1Kbreak()
    {
        return dialect == "tsql";
    }
}
