	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml.Linq;

	/// <summary>
	/// Converts to flat data
	/// </summary>
	public class XmlIntoFlatData : BaseFileOps
	{
		// Fields
		private ObservableCollectionEx<string> files;
		/// <summary>
		/// Read from the options in the constructor.
		/// </summary>
		private bool ExcessiveLines;
		private List<Dictionary<string, string>> data;
		private Dictionary<string, string> row;
		private bool dataOn;

		/// <summary>
		/// Default Ctor
		/// </summary>
		public XmlIntoFlatData(Manager m)
		{
			data = new List<Dictionary<string, string>>();
			row = new Dictionary<string, string>();
			// Only m is stored by the base; this constructor does not pass it, so m comes from
			// elsewhere.
			this.ExcessiveLines = m.O<bool>("ExcessiveLines");
		}

		/// <summary>
		/// Ctor with Files
		/// </summary>
		/// <param name="files"></param>
		public XmlIntoFlatData(ObservableCollectionEx<string> files, Manager m) : this(m)
		{ this.files = files; }

		/// <summary>
		/// Converts
		/// </summary>
		/// <returns></returns>
		public List<Dictionary<string, string>> GetXmlData()
		{ return GetXmlData(m.InputItems[0]); }

		/// <summary>
		/// Converts
		/// </summary>
		/// <returns></returns>
		public List<Dictionary<string, string>> GetXmlData(string f)
		{
			this.ReadAndTransform(f);
			return this.GetTable(out _);
		}

		/// <summary>
		/// Converts
		/// </summary>
		/// <returns></returns>
		public string ConvertFile(bool dry, ITextBuilder builder)
		{
			// Read and Convert
			var dataTable = this.ReadAndTransform(m.InputItems[0]);

			// Serialize
			var j = builder.Transform(dataTable);

			// Save in File
			if (!dry)
			{
				this.WriteToFile(this.OutFile, j);
				return "\r\nSaved into " + OutFile;
			}
			else
				return this.CutPreview(j);

		} // ConvertFile 

		/// <summary>
		/// Reads and Transform
		/// </summary>
		/// <param name="f"></param>
		/// <returns></returns>
		List<Dictionary<string, string>> ReadAndTransform(string f)
		{
			// Each read starts with no rows
			data = new List<Dictionary<string, string>>();
			row = new Dictionary<string, string>();

			// Read as XDoc
			this.ReadXDocument(f);

			// Convert
			XElement root = this.ReadXDocument(f).Root;
			// The last partial row is added only when it has at least one value.
			this.ConvertXmlToTable(root);
			if (row.Count > 0)
				data.Add(row);

			// Generate Table
			return this.GetTable(out _);
		}

		/// <summary>
		/// Gets Table
		/// </summary>
		/// <returns></returns>
		List<Dictionary<string, string>> GetTable(out List<string> header)
		{
			// Every row gets every header column, with blanks for the missing ones, so all rows
			// share one key order.
			List<Dictionary<string, string>> table = new List<Dictionary<string, string>>();

			// All Rows
			header = this.GetHeader();
			foreach (var r in data)
			{
				// EnsureOrder
				Dictionary<string, string> orderedRow = new Dictionary<string, string>();
				foreach (var h in header)
				{
					if (r.ContainsKey(h))
						orderedRow.Add(h, r[h]);
					else
						orderedRow.Add(h, "");
				}

				table.Add(orderedRow);
			}

			return table;
		}

		/// <summary>
		/// Returns only header
		/// </summary>
		/// <returns></returns>
		public List<string> GetHeader()
		{
			// Store
			List<string> header = new List<string>();

			// All Rows
			foreach (var r in data)
			{
				// The header keeps the first-seen order of the keys across all rows.
				foreach (string k in r.Keys)
				{
					if (!header.Contains(k))
						header.Add(k);
				}
			}

			return header;
		}

		/// <summary>
		/// Output File name
		/// </summary>
		public string OutFile { get; internal set; }

		/// <summary>
		/// Adds Name and Value
		/// </summary>
		/// <param name="Name"></param>
		/// <param name="Value"></param>
		public void AddNameValue(string Name, string Value)
		{
			try
			{
				// Empty or whitespace-only names and values are dropped, so blank cells never
				// reach the table.
				if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Value))
					return;

				// A repeated key starts a new row; for example, a second "item_id" ends the row
				// that holds the first one.
				if (row.ContainsKey(Name))
					this.NewRow();

				row[Name] = Value;
			}
			catch (Exception e)
			{ m.HandleException(e); }
		}

		/// <summary>
		/// New row, save old one
		/// </summary>
		public void NewRow()
		{
			data.Add(row);
			row = new Dictionary<string, string>();
		}

		/// <summary>
		/// Converts given xml root into table 
		/// </summary>
		/// <param name="root"></param>
		/// <param name="parent"></param>
		protected void ConvertXmlToTable(XElement root, string parent = "")
		{
			// Leaf names are the parent name plus the leaf name, for example "order_id"; at the
			// top level the parent is empty, giving "_id".
			foreach (XElement childEle in root.Elements())
			{
				// Add attributes into name value pair
				this.AddAttributes(childEle);

				// Check if node has no child elements
				if (!childEle.HasElements)
				{
					string name = EleName(childEle);
					this.AddNameValue(parent + "_" + name, childEle.Value);
				}
				else
				{ this.ConvertXmlToTable(childEle, EleName(childEle)); }
			} // Foreach
		}

		// Fetch Name from Element
		private static string EleName(XElement ele) { return ele.Name.LocalName.ToString(); }

		// Add Attribute into name value pair
		private void AddAttributes(XElement ele)
		{
			// Check if node has any attributes
			if (ele.HasAttributes)
			{
				// Attributes use the element's own name, for example "item_type", not the parent
				// name.
				string nodeName = EleName(ele);
				foreach (XAttribute xAtt in ele.Attributes())
					this.AddNameValue(nodeName + "_" + xAtt.Name.LocalName.ToString(), xAtt.Value.ToString());

			}
		}

	}
