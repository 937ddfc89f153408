/*
 * Reads and writes Microsoft Access databases over OLE DB, serving as both a parser and a writer
 * for the converter. Each read or write builds its connection string from the file extension and
 * the FilePassword option. It then hands table filling, schema reading and table saving to the
 * OleDbOps helper that the constructor creates. Input methods read the first selected input item,
 * and GetTable also needs the Table option to be set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;

public class AccessMdb : IParser,IWriter
{
	Manager m;
	OleDbOps db;
	public bool SupportManyTablesInOneFile { get { return true; } }

	public AccessMdb(Manager m)
	{
		this.m = m;
		db = new OleDbOps(m);
	}
	/// <summary>
	/// Returns just the rows of the table named by the Table option, read from the first input
	/// file. It passes true so the percentage limit in GetOneTable can apply.
	/// </summary>
	public List<Dictionary<string, string>> GetTable()
	{
		Assertions.IsTrue(m.InputItems.Count > 0, "Please select Access file first");
		var path2file = m.InputItems[0];
		var table = m.O<string>("Table");
		Assertions.NonEmptyString(table, "Please select table on 'Options' step 2");

		return GetOneTable(table, path2file, true).data;
	}

	public Dset GetDset(string filepath, bool tiko25 = true)
	{
		return db.GetDset(filepath, tiko25,ConnectionString(filepath)); 
	}
	/// <summary>
	/// Loads one table into a Tbl with its rows and schema. Any exception is handed to
	/// m.HandleException, and the Tbl built up to that point is what gets returned.
	/// </summary>
	public Tbl GetOneTable(string table, string filepath, bool tiko25 = true)
	{
		var t = new Tbl(table);

		try
		{
			// Closing brackets are doubled so the name stays inside the bracket quotes: a table
			// named a]b is queried as [a]]b].
			var quotedTable = table.Trim().Replace("]", "]]");
			var sql = String.Format("SELECT * FROM [{0}]", quotedTable);
			// When tiko25 is true and Profile.r is anything other than 5, only the TOP 25 PERCENT
			// of the rows are read.
			if (!(m.Profile.r == 5) & tiko25)
			{
				sql = String.Format("SELECT TOP 25 PERCENT * FROM [{0}]", quotedTable);
			}
			using var connection = new OleDbConnection(ConnectionString(filepath));
			var adapter = new OleDbDataAdapter(sql, connection);
			connection.Open();
			var set = new DataSet();
			// The DataSet table takes the requested table's name, and the single fill result is
			// read back as Tables[0].
			adapter.Fill(set, table);
			var dataTable = set.Tables[0];
			db.FillData(table, t.data, set, dataTable);



			var Schema = new Dictionary<string, ColumnSchema>();
			db.FillSchema(t, dataTable, Schema);
			connection.Close();
		}
		catch (Exception ex)
		{
			m.HandleException(ex);
		}


		return t;
	}

	public string ConnectionString(string path2file)
	{
		// The Jet provider is used for .mdb files and ACE for .accdb, in any case.
		var connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path2file;
		if (Path.GetExtension(path2file).ToLower() == ".accdb")
		{
			connStr = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source="  + path2file;
		}
		// A non-blank FilePassword adds a password clause, so data.mdb with password x gives
		// ...;Data Source=data.mdb;Jet OLEDB:Database Password=x;
		var pass = m.O<string>("FilePassword");
		if (!string.IsNullOrWhiteSpace(pass))
		{
			connStr +=  string.Format(";Jet OLEDB:Database Password={0};",pass);
		}
		return connStr;
	}
	public List<string> ReadTablesList()
	{
		Assertions.IsTrue(m.InputItems.Count > 0, "Please select file first");
		var path2file = m.InputItems[0];
		return db.ReadTablesList(path2file,ConnectionString(path2file));
	}

	/// <summary>
	/// Passes tiko25 as false, whereas GetDset passes its optional argument, which defaults to
	/// true.
	/// </summary>
	public Dset GetData(string f)
	{
		return db.GetDset(f, false, ConnectionString(f));
	}

	/// <summary>
	/// Writes each non-empty table of the set into the target file through a single open
	/// connection. A missing target is first created by copying the EmptyMdb asset, so there is a
	/// database to open.
	/// </summary>
	public string Save(Dset ds, WriterOptions wp)
	{
		BaseFileOps b = new BaseFileOps(m);
		if (!File.Exists(wp.filename))
		{
			b.CopyFileFromAssets("EmptyMdb",wp.filename);
		}
		using var connection = new OleDbConnection(ConnectionString(wp.filename));
		connection.Open();
		foreach (var t in ds.tables)
		{
			// A table with no rows is skipped. Tables with 127 or more fields are rejected.
			if (t.data.Count == 0) continue;
			// Only the first row's key count is checked: 126 fields pass, 127 do not.
			Assertions.IsTrue(t.data[0].Count < 127, t.name + " cannot be saved because amount of fields is above limit allowed by MsAccess.");
			db.SaveTable(t, connection);
		}
		connection.Close();
		return "Saved into " + wp.filename;
	}
	public bool OkToSaveAllInOneFile(Dset data)
	{
		return true;
	}
}
