/*
 * Reads and writes dBase tables for the tool's data sets, where each row is a dictionary of column
 * name to text. On writing, Save passes each table to WriteData, which uses
 * MakeSureHeadersAreLessThanMax to rename keys so they fit DbfColumn's 11-character limit,
 * declares every column as Character and then writes the records followed by the header. On
 * reading, ReadTable builds one header per file column and a schema from each column's type, then
 * turns each non-deleted record into a row of text values. Warnings from reading gather in the
 * shared log until Log returns them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;

public class Dbf : IWriter
{
	Manager m;
	StringBuilder log;
	/// <summary>
	/// maxName matches the 11-character name limit enforced by DbfColumn.Name; max caps both a
	/// column's declared width and the length of each stored cell.
	/// </summary>
	Gen g; const int maxName = 11, max = 254;
	public Dbf(Manager man) { log = new StringBuilder(); m = man; g = new Gen(); }
	public bool SupportManyTablesInOneFile { get { return false; } }
	public bool OkToSaveAllInOneFile(Dset data) { return true; }
	/// <summary>
	/// Works in two passes: the first fixes one code per distinct key at its first sighting, so a
	/// name keeps the same code in every row; the second rebuilds each row under those codes, and
	/// keys a row lacks stay absent.
	/// </summary>
	List<Dictionary<string, string>> MakeSureHeadersAreLessThanMax(List<Dictionary<string, string>> table)
	{
		List<Dictionary<string, string>> ret = new List<Dictionary<string, string>>();
		Dictionary<string, string> headermap = new Dictionary<string, string>();
		int unknown = 0;
		foreach (Dictionary<string, string> line in table)
		{
			int ix = 0;
			foreach (string name in line.Keys)
			{
				if (!headermap.ContainsKey(name))
				{
					string code = g.MakeValName(ix, name);

					if (name.Length > maxName)
					{
						// The digit count of the counter decides how much of the name survives.
						// Example: a 15-character name with unknown = 0 keeps 9 characters plus
						// "0"; with unknown = 12 it keeps 8 characters plus "12", so codes stay at
						// 10 characters.
						int unlen = string.Concat(unknown).Length;
						code = name.Substring(0, maxName - 1 - unlen) + unknown;
						unknown++;
					}
					headermap[name] = code;
				}
				ix++;
			}
		}
		foreach (Dictionary<string, string> line in table)
		{
			Dictionary<string, string> normKeys = new Dictionary<string, string>();
			foreach (string name in headermap.Keys)
			{
				string conv = headermap[name];
				if (line.ContainsKey(name)) { normKeys[conv] = line[name]; }
			}
			ret.Add(normKeys);
		}
		return ret;
	}
	public void WriteData(string filename, Tbl t)
	{
		m.RunSafe(() => {
			List<Dictionary<string, string>> table = t.data;
			List<Dictionary<string, string>> normtable = MakeSureHeadersAreLessThanMax(table);
			// Checked before the file is opened, so an empty table creates no file.
			Assertions.IsTrue(normtable.Count > 0, "No data converted from input files.");
			DbfFile dbfFile = new DbfFile(Encoding.UTF8);
			dbfFile.Open(filename, FileMode.OpenOrCreate);
			List<string> colOrder = new List<string>();
			Dictionary<string, int> maxWidth = g.MaxLen(normtable);
			foreach (string label in g.GetAllColumnsFromTable(normtable))
			{
				// A column whose widest value is empty still gets width 1, and widths above 254
				// are capped at 254.
				int wid = maxWidth[label] > 0 ? maxWidth[label] : 1;
				string lab = label;
				// Keeps 11 characters starting from the second one, so the name passes DbfColumn's
				// length check.
				if (label.Length > maxName) { lab = label.Substring(1, maxName); }
				dbfFile.Header.AddColumn(new DbfColumn(lab, DbfColumn.DbfColumnType.Character, wid > max ? max : wid, 0));
				// colOrder fixes the order of the header columns, so record slot i holds the value
				// of header column i.
				colOrder.Add(label);
			}
			foreach (Dictionary<string, string> line in normtable)
			{
				DbfRecord dr = new DbfRecord(dbfFile.Header);
				dr.AllowDecimalTruncate = true;
				// Values past the declared columns are logged and dropped rather than written.
				for (int i = 0; i < line.Count; i++)
				{
					if (i < colOrder.Count)
					{
						string v = line[colOrder[i]];
						v = g.StripUnicode(v);
						// Example: a 300-character cell is stored as its first 254 characters.
						dr[i] = v.Length > max ? v.Substring(0, max) : v;
					}
					else { Logger.LogWeb(Logger.Priority.DEBUG, "dbf-write:Field is outside of array!"); }
				}
				dbfFile.Write(dr);
			}
			dbfFile.WriteHeader();
			dbfFile.Close();
		});
	}

	/// <summary>
	/// Starts as a Character column of width ln capped at 254. If the table's schema knows the
	/// name, the type code replaces it; Empty, Object and DBNull keep the default. DbfColumn then
	/// forces Integer to length 4, Date to 8 and Boolean to 1.
	/// </summary>
	public DbfColumn CreateColumn(string name, Tbl t, int ln)
	{
		DbfColumn ret = new DbfColumn(name, DbfColumn.DbfColumnType.Character, ln > max ? max : ln, 0);
		m.RunSafe(() => {
			if (t.Schema.ContainsKey(name))
			{
				ColumnSchema colSchema = t.Schema[name];
				switch (Type.GetTypeCode(colSchema.DataType))
				{
					case TypeCode.Empty:
						break;
					case TypeCode.Object:
						break;
					case TypeCode.DBNull:
						break;
					case TypeCode.Boolean:
						// Boolean can use the two-argument constructor, which throws only for
						// Number, Float and Character.
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Boolean);
						break;
					case TypeCode.Char:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Character, 1, 0);
						break;
					case TypeCode.SByte:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Integer, 1, 0);
						break;
					case TypeCode.Byte:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Integer, 1, 0);
						break;
					case TypeCode.Int16:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Integer, 1, 0);
						break;
					case TypeCode.UInt16:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Integer, 1, 0);
						break;
					case TypeCode.Int32:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Integer, 1, 0);
						break;
					case TypeCode.UInt32:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Integer, 1, 0);
						break;
					case TypeCode.Int64:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Integer, 1, 0);
						break;
					case TypeCode.UInt64:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Integer, 1, 0);
						break;
					case TypeCode.Single:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Float, 1, 0);
						break;
					case TypeCode.Double:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Float, 1, 0);
						break;
					case TypeCode.Decimal:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Float, 1, 0);
						break;
					case TypeCode.DateTime:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Date, 1, 0);
						break;
					case TypeCode.String:
						ret = new DbfColumn(name, DbfColumn.DbfColumnType.Character, ln > max ? max : ln, 0);
						break;
					default:
						Logger.LogWeb(Logger.Priority.DEBUG, "Dbf::CreateColumn::not recognised type:" + colSchema.ToString());
						break;
				}
			}
		});
		return ret;
	}

	//drop-in replacement for excel
	public List<Dictionary<string, string>> ReadData(string fs) { return ReadTable(fs).data; }

	public Tbl ReadTable(string fs)
	{
		Tbl ret = new Tbl(Path.GetFileNameWithoutExtension(fs));
		DbfFile f = new DbfFile(Encoding.UTF8);
		f.Open(fs, FileMode.Open);
		List<string> headers = new List<string>();
		for (int i = 0; i < f.Header.ColumnCount; i++)
		{
			string name = f.Header[i].Name;
			// Binary and Memo columns still get a header, so that headers[i] keeps matching record
			// column i in the read loop below.
			if(f.Header[i].ColumnType == DbfColumn.DbfColumnType.Binary || f.Header[i].ColumnType == DbfColumn.DbfColumnType.Memo)
			{
				g.AddHeader(name, headers); //this way we can adjust to original file
				log.AppendLine("WARNING: Excluding Binary/Memo field '" + name + "'");
			}
			else
			{
				g.AddHeader(name, headers);
			}

			// Every column defaults to a string schema; the switch overrides it with decimal for
			// Number and Float, int for Integer, bool and DateTime.
			ret.Schema[name] = new ColumnSchema(name,typeof(string),0);

			switch (f.Header[i].ColumnType)
			{
				case DbfColumn.DbfColumnType.Character:
					break;
				case DbfColumn.DbfColumnType.Memo:
					break;
				case DbfColumn.DbfColumnType.Binary:
					break;
				case DbfColumn.DbfColumnType.Number:
					ret.Schema[name] = new ColumnSchema(name, typeof(decimal), 0);
					break;
				case DbfColumn.DbfColumnType.Boolean:
					ret.Schema[name] = new ColumnSchema(name, typeof(bool), 0);
					break;
				case DbfColumn.DbfColumnType.Date: ret.Schema[name] = new ColumnSchema(name, typeof(DateTime), 0); break;
				case DbfColumn.DbfColumnType.Integer: ret.Schema[name] = new ColumnSchema(name, typeof(int), 0); break;
				case DbfColumn.DbfColumnType.Float: ret.Schema[name] = new ColumnSchema(name, typeof(decimal), 0); break;
				default:
					ret.Schema[name] = new ColumnSchema(name, typeof(string), 0);
					break;
			}
		}
		DbfRecord record = new DbfRecord(f.Header);
		// A single record object is reused for every read, and deleted records are skipped.
		while (f.ReadNext(record))
		{
			if (!record.IsDeleted)
			{
				Dictionary<string, string> line = new Dictionary<string, string>();
				for (int i = 0; i < record.ColumnCount; i++)
				{
					string v = string.Empty;
					// Character text is trimmed, dates are formatted with DateTime.ToString, and
					// numbers pass through FormatNumber; if any conversion throws, the raw trimmed
					// text is used instead.
					try {
						if (record.Column(i).ColumnType == DbfColumn.DbfColumnType.Character) { v = record[i].Trim(); }
						else if (record.Column(i).ColumnType == DbfColumn.DbfColumnType.Date) { DateTime d = record.GetDateValue(i); v = d.ToString(); }
						else if (IsNumeric(record.Column(i).ColumnType)) { v = FormatNumber(record[i]); }//leadings zeros ruin jsonpath array reductions!
						else { v = record[i].Trim(); }
					}
					catch(Exception ex) {
						Logger.log(4, "Error parsing dbf field:",ex.ToString());
						v = record[i].Trim(); }
					line.Add(headers[i], v);
				}
				ret.data.Add(line);
			}
		}
		f.Close();
		return ret;
	}

	public bool IsNumeric(DbfColumn.DbfColumnType t) { return t==DbfColumn.DbfColumnType.Integer||t==DbfColumn.DbfColumnType.Float||t==DbfColumn.DbfColumnType.Number; }

	public string Log() { return log.ToString(); }

	/// <summary>
	/// Examples: "007" gives "7", "000" gives "0", "0.50" trims to ".5" and becomes "0.5", and
	/// "0.000" trims to ".", loses the dot and becomes "0".
	/// </summary>
	public static string FormatNumber(string sNumber)
	{
		//needed for jsonpath to work.
		if (sNumber == null || sNumber.Trim() == "") { return ""; }
		// With no decimal point only leading zeros go, because trailing zeros are significant;
		// "100" stays "100".
		if (sNumber.IndexOf('.') == -1)
		{
			sNumber = sNumber.Trim().TrimStart("0".ToCharArray());
			if (sNumber == "") { sNumber = "0"; }
			return sNumber;
		}

		string ret = sNumber;
		ret = ret.Trim().Trim("0".ToCharArray());
		if (ret != "" && ret[ret.Length - 1] == '.') { ret = ret.Substring(0, ret.Length - 1); }
		if (ret.Length > 0 && ret[0] == '.') { ret = "0" + ret; }
		if (ret == "") { ret = "0"; }
		return ret;
	}
	/// <summary>
	/// Writes a single file when AllAsOneFile is set or there is only one table, and in that case
	/// only the first table is written. Otherwise each non-empty table gets its own file in the
	/// folder and each empty one is reported as skipped. Returns a summary with one CRLF-separated
	/// line per outcome.
	/// </summary>
	public string Save(Dset ds, WriterOptions wp)
	{
		Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
		g.NormalizeColumnsAmountForEveryRow(ds, true);
		string ret = string.Empty;
		if (wp.AllAsOneFile || ds.tables.Count == 1)
		{
			Assertions.IsTrue(ds.tables[0].data.Count > 0, "No data converted from input files.");
			WriteData(wp.filename, ds.tables[0]);
			ret = "\r\nSaved into " + wp.filename;
		}
		else
		{
			Assertions.NonEmptyString(wp.foldername, "Please select output folder for result files.");
			// This local shadows the field; its tag is the suffix of every file name, so table
			// Orders becomes Orders_<tag>.dbf.
			Gen g = new Gen();
			string tag = "_" + g.tag + ".dbf";
			ret += "\r\nFiles saved into " + wp.foldername;
			foreach (Tbl t in ds.tables)
			{
				if (t.data.Count > 0)
				{
					// The path is joined with a backslash separator.
					WriteData(wp.foldername + "\\" + t.name + tag, t);
					ret += "\r\nCreated " + t.name + tag;
				}
				else { ret += "\r\nSkipped empty table  " + t.name; }
			}
		}
		return ret;
	}
}
