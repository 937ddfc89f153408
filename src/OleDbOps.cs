/*
 * Moves tables between the app's Tbl model and an OLE DB data source given by a connection string.
 * GetDset first lists the source's tables through ReadTablesList, which opens and closes its own
 * connection, then reads each one with SELECT * over a single shared connection. FillData turns
 * every value into a string and FillSchema turns every column into a ColumnSchema. SaveTable goes
 * the other way, running the CREATE and INSERT statements from SqlBuilder one by one through Exec.
 * Errors go to HandleException and are not rethrown, so callers get whatever was read before a
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Data.OleDb;
using NPOI.SS.Formula.Functions;
using NPOI.POIFS.Properties;

public class OleDbOps
{
    Manager m;

    public OleDbOps(Manager m)
    {
        this.m = m;
    }

    /// <summary>
    /// Each statement runs on its own and a failure is only reported, so a failed CREATE still lets
    /// the inserts be tried and one failed insert does not stop the rest.
    /// </summary>
    public void Exec(string sql, OleDbConnection con)
    {
        try
        {
            OleDbCommand command = new OleDbCommand(sql, con);
            command.ExecuteNonQuery();
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
    }

    public void SaveTable(Tbl t, OleDbConnection con)
    {
        try
        {
            SqlBuilder b = new SqlBuilder(m);
            string sql = b.CreateTable(t);
            Exec(sql, con);

            List<string> inserts = b.CreateInserts(t);
            foreach (string s in inserts)
            {
                Exec(s, con);
            }
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
    }

    public List<string> ReadTablesList(string filepath, string connStr)
    {
        List<string> ret = new List<string>();
        try
        {
            Assertions.NonEmptyString(filepath, "Please select file first");

            DbProviderFactory factory = DbProviderFactories.GetFactory("System.Data.OleDb");
            DataTable table = null;

            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = connStr;
                // The fourth restriction filters the Tables schema collection by table type, so
                // only entries of type Table are listed.
                string[] restrictions = { null, null, null, "Table" };
                connection.Open();
                table = connection.GetSchema("Tables", restrictions);
            }
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Column 2 of the OLE DB Tables schema is TABLE_NAME.
                ret.Add(table.Rows[i][2].ToString());
            }

        }
        catch (Exception e)
        {
            m.HandleException(e);

        }
        return ret;
    }



    public Dset GetDset(string filepath, bool tiko25, string connStr)
    {
        Dset ret = new Dset(Path.GetFileNameWithoutExtension(filepath));
        try
        {
            List<string> listTable = ReadTablesList(filepath, connStr);
            OleDbConnection oleDbConnection = new OleDbConnection(connStr);
            oleDbConnection.Open();
            foreach (string table in listTable)
            {
                // Each table has its own try, so one unreadable table is skipped and the others
                // still load.
                try
                {
                    Tbl resTable = new Tbl(table);
                    OleDbDataAdapter oleda = new OleDbDataAdapter(string.Format("SELECT * FROM [{0}]",table), oleDbConnection);
                    DataSet ds = new DataSet();
                    oleda.Fill(ds, table);
                    DataTable dt = ds.Tables[0];
                    FillData(table, resTable.data, ds, dt);
                    FillSchema(resTable, dt, resTable.Schema);
                    ret.Add(resTable, false, false);
                } catch (Exception e) {
                    m.HandleException(e);
                }
            }
            oleDbConnection.Close();
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return ret;
    }

    public void FillSchema(Tbl tbl, DataTable dTable, Dictionary<string, ColumnSchema> schema)
    {
        try
        {
            foreach (DataColumn column in dTable.Columns)
            {
                ColumnSchema cs = new ColumnSchema(column.ColumnName, column.DataType, 0);
                cs.Unique = column.Unique;
                cs.AllowDBNull = column.AllowDBNull;
                cs.AutoIncrement = column.AutoIncrement;
                cs.AutoIncrementSeed = column.AutoIncrementSeed;
                cs.AutoIncrementStep = column.AutoIncrementStep;
                // A repeated column name makes Add throw; the remaining columns are skipped, but
                // Schema is still set to what was collected.
                schema.Add(column.ColumnName, cs);
            }
        } catch (Exception e)
        {
            m.HandleException(e);
        }
        tbl.Schema = schema;
    }

    public void FillData(string table, List<Dictionary<string, string>> res, DataSet dtSet, DataTable dTable)
    {
        // The TrimData option is read once per call and applies to every field.
        bool trimPadding = m.O<bool>("TrimData");
        foreach (DataRow row in dtSet.Tables[table].Rows)
        {
            Dictionary<string, string> record = new Dictionary<string, string>();
            foreach (DataColumn dcol in dTable.Columns)
            {
                // Formatting a DBNull gives an empty string, so null fields become "".
                string value = String.Format("{0}", row[dcol]);
                if (trimPadding)
                {
                    value = value.Trim();
                }
                record[dcol.ColumnName] = value;
            }
            res.Add(record);
        }
    }
}
