	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Xml.Linq;

	/// <summary>
	/// Encapsulates methods for reading docx files 
	/// </summary>
	public class ZipDocParser : BaseFileOps
	{
		// Fields
		private Manager m;
		private Gen g;
		// Ns
		private XNamespace ns = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="manager"></param>
		public ZipDocParser(Manager manager)
		{
			// Both fields are set here and used by the table readers; no base constructor taking
			// the manager is called.
			m = manager;
			g = new Gen();
		}

		public DocFile ParseDocFile(string f)
		{ return new DocFile() { tables = ParseTables(f) }; }

		/// <summary>
		/// zipInto XML
		/// </summary>
		/// <param name="z"></param>
		/// <returns></returns>
		public XDocument ZipIntoXML(ZipArchiveEntry z)
		{
			// Locals
			XDocument xml = null;

			// Read 
			using (Stream st = z.Open())
				xml = XDocument.Load(st);

			// Whatever
			return xml;
		}

		/// <summary>
		/// Parses given file
		/// </summary>
		/// <param name="file"></param>
		public XDocument ParseDoc(string file, string EntryPath)
		{
			// Zip into Document
			using ZipArchive zip = new ZipArchive(ReadStream(file));
			// Disposing the archive on return closes the stream; a missing entry gives a null that
			// ZipIntoXML then dereferences.
			return ZipIntoXML(zip.GetEntry(EntryPath));
		}


		/// <summary>
		/// Converts tables into list of DocTable objects
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		List<DocTable> ParseTables(string file)
		{
			// Locals
			List<DocTable> tables = new List<DocTable>();

			// Any failure opening the archive or finding the body is passed to the manager, and
			// the tables read so far are still returned.
			try
			{
				// Read File 
				Stream st = ReadStream(file);

				// Read
				ZipArchive zip = new ZipArchive(st);

				// Traverse all tables, using it's column schema
				foreach (XElement table in this.ZipIntoXML(zip.GetEntry("word/document.xml")).Root.Element(this.ns + "body").Elements(this.ns + "tbl"))
				{
					// A failure in one table is reported and skipped, so later tables are still
					// read.
					try
					{
						// Add to table creation 
						DocTable t = new DocTable();
						t.Data = new List<Dictionary<string, string>>();

						// Read table
						this.ReadTable(t, table);

						// Store in tables
						tables.Add(t);

					} // Try

					catch (Exception e)
					{ m.HandleException(e); }

				} // For

				// Kill streams
				st.Flush();
				// Disposing the archive also closes the stream it read from.
				zip.Dispose();

			} // Try

			catch (Exception ex)
			{ m.HandleException(ex); }

			// Whatever
			return tables;
		}


		/// <summary>
		/// Reads table values
		/// </summary>
		/// <param name="d"></param>
		/// <param name="table"></param>
		private void ReadTable(DocTable d, XElement table)
		{
			// A null table leaves the data list as an empty list.
			if (table == null)
				return;

			List<string> headers = new List<string>();

			// This replaces any list the caller assigned, so rows never carry over between tables.
			d.Data = new List<Dictionary<string, string>>();
			int r = 0;

			// Move row by row build dictionary of columns 
			foreach (XElement row in table.Elements(this.ns + "tr"))
			{
				// Skip the header.  
				// assumption: given that a 'row' exists & the first row is header
				var rowCell = new Dictionary<string, string>();

				int c = 0;
				foreach (var cell in row.Elements(this.ns + "tc"))
				{
					// With HeaderOn, the cells of the first row become the column names and that
					// row is not added as data.
					if (this.HeaderOn && r == 0)
						headers.Add(g.MakeValName(c, this.getTcValue(cell), "Column"));
					else
					{
						// A row wider than the header gets extra names; if the generated name
						// already exists, the alternative "Column1" plus the index is used
						// instead.
						if (c >= headers.Count)
							this.SafeAdd(headers, g.MakeValName(c, null, "Column"), "Column1" + c);

						// Keying by header means a repeated header name overwrites the earlier
						// cell in the same row.
						rowCell[headers[c]] = this.getTcValue(cell);
					}

					c++;

				} // End of Cell Cell (Columns)

				if (this.HeaderOn && r == 0)
				{ }
				else
					d.Data.Add(rowCell);

				r++;

			} // End of Row
		} // end of method



		/// <summary>
		/// This way we can extend to more complex format of data, e.g. Bool,Decimals etc
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		private string getTcValue(XElement c)
		{ return string.Format("{0}", c.Value); }

		/// <summary>
		/// Adds the item, or the alternative when the item is already present; the alternative
		/// itself is not checked for duplicates.
		/// </summary>
		public void SafeAdd(List<string> s, string item, string alt)
		{
			if (s.Contains(item))
			{
				s.Add(alt);
				return;
			}

			s.Add(item);
		}
	}
