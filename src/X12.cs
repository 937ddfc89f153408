using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using OopFactory.X12.Parsing;
using OopFactory.X12.Parsing.Model;

/// <summary>
/// Reads an X12 file into a Dset, one table per interchange or per size-limited chunk of
/// transactions.
/// </summary>
public class X12 : IParser
{
	Manager m;
	XmlIntoFlatData x;
	Gen g;
	public X12(Manager man) { m = man; x = new XmlIntoFlatData(m); g = new Gen(); }


	public void AddFileToDs(Dset d, string path, string name = "Data")
	{
		m.RunSafe(() => {
			x = new XmlIntoFlatData(m); // its rows pile up across calls: one instance a part
			d.Add(new Tbl(name, x.GetXmlData(path)));
		});
		File.Delete(path); // the part's temporary file
	}

	public Dset GetData(string filepath)
	{
		string name = Path.GetFileNameWithoutExtension(filepath);
		Dset ret = new Dset(name);
		// This byte limit is used twice: files up to it are parsed whole, and larger files are
		// split into chunks kept below it.
		int maxSizeBytes = 10241440;
		//Parse the X12 file using a Reader or a Parse method
		// Use ParseMultiple in case there are many interchanges in one file
		// The Reader will iterate over a group of interchanges.
		// The Reader can also iterate over a group of functional groups or Transaction sets
		bool throwExceptionOnSyntaxErrors = false;
		X12Parser parser = new X12Parser(throwExceptionOnSyntaxErrors);

		string tempfilepath = System.IO.Path.GetTempFileName();

		// Parser warnings are only written to the debug log.
		parser.ParserWarning += new X12Parser.X12ParserWarningEventHandler(parser_ParserWarning);

		byte[] buffer = new byte[6];
		Encoding encoding;
		using (FileStream reader = new FileStream(filepath, FileMode.Open, FileAccess.Read))
		{
			reader.Read(buffer, 0, 6);
			reader.Close();
		}
		// ASCII text in UTF-16LE has zero bytes at odd offsets, so it is read as Encoding.Unicode;
		// anything else is read as UTF-8. A file under six bytes leaves zeros in the buffer, so a
		// one-byte file counts as UTF-16.
		encoding = (buffer[1] == 0x00 && buffer[3] == 0x00 && buffer[5] == 0x00) ? Encoding.Unicode : Encoding.UTF8;
		if (new FileInfo(filepath).Length <= maxSizeBytes)
		{
			using (FileStream reader = new FileStream(filepath, FileMode.Open, FileAccess.Read))
			{
				List<Interchange> interchanges = parser.ParseMultiple(reader, encoding);
				if (interchanges.Count >= 1)
				{
					using (FileStream temp = new FileStream(tempfilepath, FileMode.Create))
					{
						interchanges.First().Serialize(temp);
					}
					// The first interchange keeps the file name; the later ones are named name1,
					// name2 and so on.
					AddFileToDs(ret, tempfilepath, name);
				}
				else File.Delete(tempfilepath); // no interchange: the temp file is unused
				if (interchanges.Count > 1)
				{
					for (int i = 1; i < interchanges.Count; i++)
					{
						tempfilepath = System.IO.Path.GetTempFileName();
						using (FileStream temp = new FileStream(tempfilepath, FileMode.Create))
						{
							interchanges[i].Serialize(temp);
						}
						AddFileToDs(ret, tempfilepath, name + i);
					}
				}
			}
		}
		else
		{
			using (FileStream reader = new FileStream(filepath, FileMode.Open, FileAccess.Read))
			{
				X12StreamReader xreader = new X12StreamReader(reader, encoding);
				X12FlatTransaction transactions = xreader.ReadNextTransaction();
				X12FlatTransaction next = xreader.ReadNextTransaction();
				int i = 1;
				// An empty first transaction string marks the end of the stream.
				while (!string.IsNullOrEmpty(next.Transactions.First()))
				{
					// Consecutive transactions are merged only while they share the ISA and GS
					// segments and their combined size stays under the limit. A single transaction
					// over the limit still becomes a chunk of its own.
					if (transactions.GetSize() + next.GetSize() < maxSizeBytes &&
						transactions.IsaSegment == next.IsaSegment &&
						transactions.GsSegment == next.GsSegment)
					{
						transactions.Transactions.AddRange(next.Transactions);
					}
					else
					{
						File.Delete(tempfilepath); // the start's unused temp file; a later one is already deleted
						tempfilepath = System.IO.Path.GetTempFileName();
						using (FileStream temp = new FileStream(tempfilepath, FileMode.Create))
						{
							// The chunk text is parsed again so it can be serialized as an
							// interchange.
							parser.ParseMultiple(transactions.ToString()).First().Serialize(temp);
						}
						transactions = next;
						AddFileToDs(ret, tempfilepath, name + i);
						i++;
					}
					next = xreader.ReadNextTransaction();
				}
				// Added last one.
				using (FileStream temp = new FileStream(tempfilepath, FileMode.Create))
				{
					// The pending chunk goes to the latest temp path: the one from the last flush,
					// or the one created at the start if nothing was flushed.
					parser.ParseMultiple(transactions.ToString()).First().Serialize(temp);
				}
				AddFileToDs(ret, tempfilepath, name + i);
			}
		}
		return ret;
	}

	void parser_ParserWarning(object sender, X12ParserWarningEventArgs args)
	{
		Logger.LogWeb(Logger.Priority.DEBUG, args.Message);
	}

}
