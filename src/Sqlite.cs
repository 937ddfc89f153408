/*
 * Reads SQLite files into the app's tables and writes tables back into them. Reading lists the
 * tables from sqlite_master and loads each through GetDataTable, which opens a fresh connection
 * per query and returns null after reporting any failure. FillData turns every value into a string
 * and FillSchema records each column's properties. Saving copies a blank template when the target
 * file is missing, skips tables whose names already exist, and inserts rows one statement at a
 * time. For streaming, every table is loaded whole into a DataTable and wrapped in a
 * DataTableStrimReader that the caller steps through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

/*
 * Writes dataset into sqlite database
 */
public class Sqlite : IParser, IWriter ,IStrimReader
{
    Manager m;
    BaseFileOps bf;
    Gen g;

    /// <summary>
    /// Several tables can go into one file, and OkToSaveAllInOneFile agrees for any dataset.
    /// </summary>
    public bool SupportManyTablesInOneFile { 
        get { return true; }
    }

    public Sqlite(Manager m)
    {
        this.m = m;
        g = new Gen();
        bf = new BaseFileOps(m);
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    public List<Dictionary<string, string>> GetTable()
    {
        string tableName = m.O<string>("Table");

        Assertions.IsTrue(m.InputItems.Count > 0, "Please select Sqlite file first");
        // Only the first selected input is read.
        string pathToFile = m.InputItems[0]; //only SQLIte
        Assertions.NonEmptyString(tableName, "Please select table on 'Options' step 2");

        Tbl t = GetOneTable(tableName, pathToFile, true);

        return t.data;
    }

    public Dset GetDset(string filepath, bool tiko25)
    {
        Dset ret = new Dset(Path.GetFileNameWithoutExtension(filepath));
        try
        {
            List<string> listTable = ReadTablesList(filepath);
            foreach (string table in listTable)
            {
                Tbl resTable = new Tbl(table);
                string sql = "SELECT * FROM [" + table + "]";
                if (m.Profile.r != 5 && tiko25)
                {
                    sql = "SELECT * FROM [" + table + "]";
                }
                // A failed query yields null, which makes FillData throw; the catch below then
                // ends the loop, and the dataset keeps only the tables read so far.
                DataTable dt = GetDataTable(sql, filepath);
                FillData(table, resTable.data, dt);
                FillSchema(resTable, dt, resTable.Schema);
                ret.Add(resTable, false, false);
            }
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return ret;
    }

    /// <summary>
    /// Runs any query against the file and names the resulting table; errors leave it empty.
    /// </summary>
    public Tbl GetSQL(string sql, string filepath, string name)
    {
        Tbl ret = new Tbl(name);
        try
        {
            DataTable dt = GetDataTable(sql, filepath);
            FillData(name, ret.data, dt);
            Dictionary<string, ColumnSchema> schema = new Dictionary<string, ColumnSchema>();
            FillSchema(ret, dt, schema);
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return ret;
    }


    public Tbl GetOneTable(string table, string filepath, bool tiko25)
    {
        Tbl ret = new Tbl(table);
        try
        {
            // The name is quoted as a SQLite identifier with inner double quotes doubled: my"t
            // becomes "my""t".
            DataTable dt = GetDataTable("Select * from \"" + table.Replace("\"", "\"\"") + "\" ;", filepath);
            FillData(table, ret.data, dt);
            Dictionary<string, ColumnSchema> schema = new Dictionary<string, ColumnSchema>();
            FillSchema(ret, dt, schema);
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return ret;
    }

    private static void FillSchema(Tbl ret, DataTable dTable, Dictionary<string, ColumnSchema> schema)
    {
        foreach (DataColumn column in dTable.Columns)
        {
            ColumnSchema cs = new ColumnSchema(column.ColumnName, column.DataType, 0);
            cs.Unique = column.Unique;
            cs.AllowDBNull = column.AllowDBNull;
            cs.AutoIncrement = column.AutoIncrement;
            cs.AutoIncrementSeed = column.AutoIncrementSeed;
            cs.AutoIncrementStep = column.AutoIncrementStep;
            cs.Caption = column.Caption;
            // Add throws on a repeated column name, leaving the error to the caller's catch.
            schema.Add(column.ColumnName, cs);
        }
        ret.Schema = schema;
    }

    private static void FillData(string table, List<Dictionary<string, string>> res, DataTable dTable)
    {
        // DBNull values format as empty strings.
        foreach (DataRow row in dTable.Rows)
        {
            Dictionary<string, string> record = new Dictionary<string, string>();
            foreach (DataColumn dcol in dTable.Columns)
                record[dcol.ColumnName] = String.Format("{0}", row[dcol]);
            res.Add(record);
        }
    }

    public string ConnectionString(string path2file)
    {
        return "Data Source = " + path2file;
    }

    public List<string> ReadTablesList()
    {
        //File, input
        Assertions.IsTrue(m.InputItems.Count > 0, "Please select file first");
        return ReadTablesList(m.InputItems[0]);
    }

    public List<string> ReadTablesList(string filepath)
    {
        //File, input
        Assertions.NonEmptyString(filepath, "Please select file first");

        List<string> tables = new List<string>();

        // Only entries of type table are listed, sorted by name; views and indexes are left out,
        // while SQLite's own tables such as sqlite_sequence are included when present.
        string sql = @"SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY 1";

        // A failed query returns null here, and the loop below then throws to the caller.
        DataTable dt = GetDataTable(sql, filepath);

        foreach (DataRow row in dt.Rows)
        {
            tables.Add(row.ItemArray[0].ToString());
        }
        return tables;
    }

    public Dset GetData(string f)
    {
        return GetDset(f, false);
    }

    public DataTable GetDataTable(string sql, String file)
    {
        try
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection cnn = new SQLiteConnection(ConnectionString(file)))
            {
                cnn.Open();
                using (SQLiteCommand mycommand = new SQLiteCommand(sql, cnn))
                {
                    using (SQLiteDataReader reader = mycommand.ExecuteReader())
                    {
                        dt.Load(reader);
                        // Returning inside the using blocks still disposes the reader, command and
                        // connection.
                        return dt;
                    }
                }
            }
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return null;
    }

    public string Save(Dset ds,WriterOptions wp)
    {
        List<string> tables=new List<string>();
        // An existing file is scanned first so that tables already in it are not created again.
        if ( File.Exists (wp.filename))
        {
            tables = ReadTablesList(wp.filename);
        } else
        {
            // A new file starts as a copy of the bundled blank database.
            this.bf.CopyFileFromAssets("blank.sqlite",  wp.filename);
        }

        StringBuilder sb = new StringBuilder();

        using (SQLiteConnection conn = new SQLiteConnection(ConnectionString(wp.filename)))
        {
            conn.Open();
            foreach (Tbl t in ds.tables)
            {
                sb.Append(SaveTable(t, conn, tables));
            }
            conn.Close();
        }

        sb.AppendLine("\r\nSaved into" + wp.filename);
        return sb.ToString();
    }

    private string SaveTable2(Tbl table, SQLiteConnection c)
    {
        string res = "";
        try
        {
            string fileName = g.MakeValName(table.index, table.name, "table");
            SqlBuilder b = new SqlBuilder(m);
            string sql = b.CreateTable(table);
            res = "\r\n"+fileName + " table created. " + Exec(sql, c).ToString() + " rows imported.";
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return res;
    }


    private string SaveTable(Tbl t, SQLiteConnection con, List<string> tables)
    {
        string res = "";
        try
        {
            // A table without rows is skipped and adds nothing to the report.
            if (t.data.Count > 0)
            {

                // The check uses the names read before saving began, and compares them
                // case-sensitively.
                if (tables.Contains(t.name))
                {
                    res += "\r\n" + t.name + " table already exists into sqlite file.Delete table into sqlite and rerun the app to import new data.";
                }
                else
                {
                    SqlBuilder b = new SqlBuilder(m);
                    string sql = b.CreateTable(t);
                    Exec(sql, con);

                    res = "\r\n" + t.name + " created. ";

                    // Inserts run one by one without a transaction; an exception stops the rest,
                    // and the row count is not reported.
                    List<string> inserts = b.CreateInserts(t);
                    foreach (string s in inserts)
                    {
                        Exec(s, con);
                    }
                    res += inserts.Count + " rows imported;";
                }
            }
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }
        return res;
    }

    /// <summary>
    /// Returns the affected row count; errors are not caught here.
    /// </summary>
    public int Exec(string sql, SQLiteConnection cnn)
    {
        DbCommand command = new SQLiteCommand(cnn);
        command.CommandText = sql;
        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// Reachable only through IStrimReader; each table is read fully before the next status
    /// message.
    /// </summary>
    DStrim IStrimReader.GetData(string f) //reads sqlite into itself
    {
        DStrim ret = new DStrim(m, null);
        FileStrim df = new FileStrim(f);
        ret.files.Add(df);
        foreach (string table in ReadTablesList(f))
        {
            m.PlayEffect("Status", "Reading " + table);
            DataTable dt = GetDataTable("Select * from [" + table+"];", f);
            TblStrim res = new TblStrim(table, table, df, new DataTableStrimReader(dt,m));
            df.tables.Add(res);
        }
        return ret;
    }

    /// <summary>
    /// Sqlite itself produces no records: Current logs and returns null, and MoveNext always
    /// reports the end; records come from the per-table readers.
    /// </summary>
    public object Current()
    {
        Logger.log(4, "IE001");
        return null;

    }

    public bool MoveNext()
    {
        Logger.log(4, "IE002");
        return false;
    }

    public void Reset()
    {
        Logger.log(4, "IE003");
    }
}

/// <summary>
/// Steps through the rows of a loaded DataTable, giving each as a record mapping column names to
/// string values; the profile value r decides how many rows are readable.
/// </summary>
public class DataTableStrimReader : IStrimReader
{
    DataTable t;
    /// <summary>
    /// Index of the current row; -1 means before the first.
    /// </summary>
    int current;
    Manager m;

    public DataTableStrimReader(DataTable t1, Manager man)
    {
        t = t1;
        current = -1;
        m = man;
    }

    public object Current()
    {
        StrimRecord r = new StrimRecord();
        r.body = new Dictionary<string, string>();

        // Current reads the row at the current index; MoveNext moves from -1 to the first row.
        DataRow row = t.Rows[current];
        // Each row becomes a new dictionary keyed by column name, with DBNull formatted as an
        // empty string.
        Dictionary<string, string> pr = row.Table.Columns.Cast<DataColumn>().
            ToDictionary(c => c.ColumnName, c => string.Format("{0}", row[c]));

        r.body = pr;

        return r;
    }

    /// <summary>
    /// Logs and returns null; data comes from the table handed to the constructor.
    /// </summary>
    public DStrim GetData(string f)
    {
        Logger.log(4, "IE004");
        return null;
    }

    public bool MoveNext()
    {
        // The index advances even past the end, so later calls keep returning false until Reset.
        current++;
        int len = t.Rows.Count;
        if (m.Profile.r != 5)
        {
            // When the profile value is not 5, the readable rows are capped at floor(25%)+1 and at
            // most 100, and never pass the row count. For example, 40 rows allow 11, 1000 rows
            // allow 100 and an empty table none.
            double max = Math.Floor(((len) * 0.25)) +1;
            // max passes 100 only when there are at least 400 rows, so the cap of 100 never
            // exceeds the row count.
            if (max > 100)
            {
                len = 100;
            }
            else
            {
                len = Math.Min(len, (int)(max));
            }
        }
        // MoveNext advances first, so with the cap len it reports rows 0 to len-1.
        return (current < len);
    }

    public void Reset()
    {
        // Going back to -1 lets the rows be read again from the first.
        current = -1;
    }
}
