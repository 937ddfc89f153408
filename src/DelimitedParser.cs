/*
 * Turns delimited text into a list of rows, each a dictionary from column name to value. Line and
 * field splitting go to the ICsvOp, which is a CsvOp unless another one is passed in. With
 * HeaderOn, the first non-blank line becomes the header that names the columns.
 */
using System.Collections.Generic;
using System.Linq;

public class DelimitedParser : BaseFileOps
{
	private ICsvOp op;

	public List<string> header = new List<string>();

	public DelimitedParser(ICsvOp Ops=null)
	{
		op = new CsvOp(); if (Ops != null) { op = Ops; }
	}


	/// <summary>
	/// If readDataAfter occurs past the start of the body, parsing begins one character after its
	/// last occurrence. A marker found at position 0, or not at all, leaves the body whole.
	/// </summary>
	public List<Dictionary<string, string>> linesFromFile(string s, bool validNames = false, string readDataAfter = null, int skipLines = 0)
	{

		var body = readFileBody(s);
		if (readDataAfter != null)
		{
			var pos= body.LastIndexOf(readDataAfter);
			if (pos > 0) {
				body = body.Substring(pos + readDataAfter.Length + 1);
			}
		}
		return linesFromData(validNames, skipLines, body);
	}

	public List<Dictionary<string, string>> linesFromData(bool validNames, int skipLines, string body)
	{
		var ret = new List<Dictionary<string, string>>();

		var lines = op.BodySplit( body);
		var i = 0;
		foreach (var line in lines)
		{
			if (!string.IsNullOrWhiteSpace(line))
		{
			if (HeaderOn && i == 0)
			{
					header = op.SplitOneLine(line);
					i++;
					continue;
			}
			else if (i < skipLines)
			{
					i++;
				continue;
			}
			var d = new Dictionary<string, string>();
				var sp = op.SplitOneLine(line);
				var j = 0;
			foreach (var v in sp)
			{
				// Fields beyond the header, or all fields without HeaderOn, are named Column0,
				// Column1 and so on by position. A repeated header name overwrites the earlier
				// value in the same row.
				var colNam = "Column" + j;
				if (HeaderOn && j < header.Count)
				{
					if (validNames)
					{
						colNam = g.MakeValName(j, header[j], "Column");
					}
					else
					{
						colNam = header[j];
					}

				}

				d[colNam] = v;
				j++;
			}
			ret.Add(d);

			i++;
			}
		}

		return ret;
	}


}
