/*
 * Reads a JSON file and flattens its scalar values into rows that map a property name to its text.
 * If given an http or https address, it downloads the file first. A row is closed, and a new one
 * started, whenever a name already in it appears again, so repeated objects become successive
 * rows. ReadAndTransform resets and fills the shared data and row fields, so it must run before
 * GetTable or GetHeader. Those two pad every row to the union of keys seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

public class JsonIntoFlatData : BaseFileOps, IParser
{
	ObservableCollectionEx<string> files;
	List<Dictionary<string, string>> data;
	Dictionary<string, string> row;

	public Dset GetData(string f)
	{
	
		var path = f;
		if (f.StartsWith("http://") || f.StartsWith("https://"))
		{
			// A separate BaseFileOps does the download, and the local path it returns replaces the
			// address for both parsing and naming the set.
			var dl = new BaseFileOps(m);
			path = dl.downloadFile(f);
		}

		var ds = new Dset(Path.GetFileNameWithoutExtension(path));
		var t = new Tbl(path, GetJsonData(path));
		t.Schema = schema;
		ds.Add(t, false, false);
		return ds;
	}

	/// <summary>
	/// Chaining to the manager constructor first points files at the manager's input items, and
	/// this single-file collection then replaces them.
	/// </summary>
	public JsonIntoFlatData(string file, Manager man) : this(man)
	{
		files = new ObservableCollectionEx<string>();
		files.Add(file);
	}

	Dictionary<string, ColumnSchema> schema = new Dictionary<string, ColumnSchema>();
	public JsonIntoFlatData(Manager man) : base(man)
	{
		files = m.InputItems;
		data = new List<Dictionary<string, string>>();
		row = new Dictionary<string, string>();
	}

	public List<Dictionary<string, string>> GetJsonData(string file)
	{
		ReadAndTransform(file);
		return GetTable(out _);
	}

	public string ConvertToString(ITextBuilder builder, string file)
	{
		ReadAndTransform(file);

		var t = GetTable(out _);
		return builder.Transform(t);
	}

	public string ConvertFile(bool dry, ITextBuilder builder, string file)
	{
		ReadAndTransform(file);

		var t = GetTable(out _);
		var res = builder.Transform(t);

		if (!dry)
		{
			WriteToFile(OutFile, res);
			return "\r\nSaved into " + OutFile;
		}

		return CutPreview(res);
	}

	public string ConvertFileIntoFolder(bool dry, string of, string OutFileName, ITextBuilder builder, string file)
	{
		ReadAndTransform(file);

		var t = GetTable(out _);
		var res = builder.Transform(t);

		string result;

		//lets save file if it is not dry computation
		if (!dry)
		{
			try
			{
				WriteToFile(of, OutFileName, res);
				result = "\r\nsaved " + OutFileName;
			}
			catch (Exception ex)
			{
				result = "\r\nCannot save file " + OutFileName + "\r\n" + ex.Message;
			}
		}
		else
		{
			return CutPreview(res);
		}
		return result;
	}

	void ReadAndTransform(string file)
	{
		// Each file starts with no rows.
		data = new List<Dictionary<string, string>>();
		row = new Dictionary<string, string>();
		var json = readFileBody(file);
		JToken token = null;
		try
		{
			token = JToken.Parse(json);
		}
		catch (Exception e)
		{
			Assertions.Throw("Incoming file is not correct JSON file.\r\n" + e.Message);
		}
		Assertions.IsNotNull(token, "No data converted from input files.");

		// Every child of the root starts under the name root, which survives as a column only for
		// scalar values placed directly in a root array.
		foreach (var v in token)
		{
			ConvertJsonInto(new KeyValuePair<string, JToken>("root", v));
		}

		// The last row is added only here, because AddNameValue stores a row only when a name
		// repeats.
		if (row.Count > 0) data.Add(row);
	}

	/// <summary>
	/// A key missing from a row gets an empty string; for example, rows {a:1,b:2} and {a:3} become
	/// {a:1,b:2} and {a:3,b:""}.
	/// </summary>
	public List<Dictionary<string, string>> GetTable(out List<string> header)
	{
		var result = new List<Dictionary<string, string>>();
		header = GetHeader();
		foreach (var d in data)
		{
			var rowValues = new Dictionary<string, string>();
			foreach (var h in header)
			{
				if (d.ContainsKey(h)) rowValues.Add(h, d[h]);
				else rowValues.Add(h, "");
			}
			result.Add(rowValues);
		}
		return result;
	}

	public List<string> GetHeader()
	{
		var result = new List<string>();
		foreach (var d in data)
		{
			foreach (var k in d.Keys)
				if (!result.Contains(k)) result.Add(k);
		}
		return result;
	}
	
	public string OutFile
	{
		get; internal set;
	}
	public bool SupportManyTablesInOneFile => true;

	/// <summary>
	/// Example: for [{"a":1,"b":2},{"a":3}], a and b fill the first row; the second a finds a
	/// already present, so that row is stored and a new one holds a=3. string.Format renders
	/// numbers and dates in the current culture.
	/// </summary>
	public void AddNameValue(string Name, object Value)
	{
		if (row.ContainsKey(Name))
		{
			data.Add(row);
			row = new Dictionary<string, string>();
		}
		row.Add(Name, string.Format("{0}",Value));
	}

	/// <summary>
	/// The first value's type defines the column, and a later value of a different type turns the
	/// column into string.
	/// </summary>
	public void AddSchema(string Name, object val)
	{
		var t = val.GetType();
		if (!schema.ContainsKey(Name))
			schema.Add(Name, new ColumnSchema(Name, t));
		else
		{
			if (schema[Name].DataType != t)
				schema[Name] = new ColumnSchema(Name, "".GetType());
		}
	}

	protected void ConvertJsonInto(KeyValuePair<string, JToken> val)
	{
		// Errors go to the manager instead of propagating, so one failing token does not stop
		// conversion of its siblings.
		try
		{

			var token = val.Value;
			var name = val.Key;

			switch (token.Type)
			{
				case JTokenType.Date:
					AddNameValue(name, token.Value<DateTime>());
					break;
				case JTokenType.Null:
					AddNameValue(name, "");
					break;
				case JTokenType.Boolean:
					AddNameValue(name, token.Value<bool>());
					break;
				case JTokenType.Float:
					AddNameValue(name, token.Value<double>());
					break;
				case JTokenType.Integer:
					// If reading as Int64 throws, the value is kept in its general object form and
					// the exception is still passed to the manager.
					try
					{
						AddNameValue(name, token.Value<Int64>());
					}
					catch (Exception e)
					{
						AddNameValue(name, token.ToObject<object>());
						m.HandleException(e);
					}
					break;
				case JTokenType.String:
					AddNameValue(name, token.Value<string>());
					break;
				case JTokenType.Array:
					foreach (var tt in token.Value<JArray>())
						ConvertJsonInto(new KeyValuePair<string, JToken>(name, tt));
					break;
				// A property's value is converted under the property's own name, and object
				// members are likewise named only by key, not by path, so same-named nested keys
				// split rows.
				case JTokenType.Property:
					//property => value table
					foreach (var tt in token.Value<JProperty>())
						ConvertJsonInto(new KeyValuePair<string, JToken>(((JProperty)token).Name, tt));
					break;
				case JTokenType.Object:
					foreach (var prop in token.Value<JObject>())
						ConvertJsonInto(prop);
					break;
	
				default:
					Logger.LogWeb(4, "err:aaa nemozu znaiti typ:" + token.Type);
					break;
			}
		}
		catch (Exception e)
		{
			m.HandleException( e);
		}
	}
}

public class ColumnSchema
{
	public ColumnSchema() { }
	public ColumnSchema(string cname, Type type, int length = 0)
	{
		OriginalName = cname;
		DataType = type;
		Length = length;
	}

	public int Length { get; internal set; }
	public bool AllowDBNull { get; internal set; }
	public bool AutoIncrement { get; internal set; }
	public Int64 AutoIncrementSeed { get; internal set; }
	public Int64 AutoIncrementStep { get; internal set; }
	public Type DataType { get; internal set; }
	public string OriginalName { get; internal set; }
	public string Caption { get; internal set; }
	public bool Unique { get; internal set; }
}
