/*
 * Produces SQL text by driving a SqlConnector. Column headers are registered one by one with
 * AddColHeader, then CreateTable or InsertIntoFrontPart is called, then each row goes through
 * StartRow, addRow and EndRow. ResultString returns what the connector collected. The class offers
 * a table definition alone, a full script for a Tbl or for a plain row list, and a list of
 * single-row INSERT statements.
 */
using System.Collections.Generic;
using System.Text;

public class SqlBuilder:ITextBuilder 
{
    string tn;
    Manager man;
    Gen g;

    public string resExt()
    {
        return ".sql";
    }
    public string Log()
    {
        return "";
    }

    /// <summary>
    /// Chains to the Manager constructor first; tn is read only by the row-list Transform.
    /// </summary>
    public SqlBuilder(string tableName, Manager m):this(m)
    {
         tn = tableName;
    }


    public SqlBuilder(Manager m)
    {
        man = m;
        g = new Gen();
    }

    public string CreateTable(Tbl t)
    {
        var sb = new StringBuilder();
        man.RunSafe(() =>
        {
            if (t.data.Count > 0)
            {
                var co = new SqlConnector(man);
                // Rows are normalized before the header is taken from the first row's keys.
                g.NormalizeColumnsAmountForEveryRow(t, true);
                AddHeader(t.data[0], co);
                co.CreateTable(t,false);
                sb.Append(co.ResultString());
            }
        });
        return sb.ToString();
    }

    public string Transform(Tbl t)
    {
        var sb = new StringBuilder();
        var co = new SqlConnector(man);
        
        if (t.data.Count > 0)
        {
            AddHeader(t, co);
            co.CreateTable(t, true);
            int lineNumber = 0;
            foreach (var l in t.data)
            {
                co.StartRow(lineNumber);
                co.addRow(lineNumber, l, t);
                co.EndRow(lineNumber);
                lineNumber++;

                // lineNumber counts rows since the last break and is raised before this test. So
                // when is1Kbreak holds, a GO separator and a fresh INSERT head follow every 999th
                // row, firstValLine is reset and counting restarts at 0.
                if (co.is1Kbreak() && lineNumber > 998)
                {
                    co.AddRaw("\r\nGO\r\n" + co.InsertIntoFrontPart(t));
                    co.firstValLine = true;
                    lineNumber = 0;
                }
            }
        }

        sb.Append(co.ResultString());
        return sb.ToString()+";";
    }

    /// <summary>
    /// AddColHeader can return a name other than the key. When the schema has an entry under the
    /// key but not under that name, the entry is copied, so either name finds it.
    /// </summary>
    private void AddHeader(Tbl t, SqlConnector co)
    {
        int i = 0;

        foreach (var k in t.data[0].Keys)
        {
            string columnName = co.AddColHeader(i, k);
            if (t.Schema != null)
            {
                if (t.Schema.ContainsKey(k) && !t.Schema.ContainsKey(columnName))
                {
                    t.Schema.Add(columnName, t.Schema[k]);
                }
            }
            i++;
        }
    }

    public string Transform(List<Dictionary<string, string>> lines)
    {
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");

        var co = new SqlConnector(man);
        AddHeader(lines[0], co);
        co.CreateTable("", tn, true);

        int rowNumber = 0;
        foreach (var l in lines)
        {
            co.StartRow(rowNumber);
            co.addRow(rowNumber, l, null);
            co.EndRow(rowNumber);
            rowNumber++;
        }
        return co.ResultString();
    }

    public void AddHeader(Dictionary<string, string> row, SqlConnector co)
    {
        int i = 0;
        foreach (var k in row.Keys)
        {
            co.AddColHeader(i, k);
            i++;
        }
    }

    /// <summary>
    /// ClearResult empties the shared connector first, so each call returns just one statement of
    /// the form head(values);.
    /// </summary>
    string CreateInsert(int row, string insertHead, Dictionary<string,string> l, SqlConnector co)
    {
        co.ClearResult();
        co.AddRaw(insertHead + "(");
        co.addRow(row, l, null);
        co.AddRaw(");");
        return co.ResultString();
    }



    public List<string> CreateInserts(Tbl t)
    {
        var inserts = new List<string>();
        var co = new SqlConnector(man);
        if (t.data.Count > 0)
        {
            AddHeader(t.data[0], co);
            string insertHead=co.InsertIntoFrontPart(t);
            int rowNumber = 0;
            foreach (var l in t.data)
            {
                inserts.Add(CreateInsert(rowNumber, insertHead, l,co));

                rowNumber++;
            }
        }
        return inserts;
    }


}
