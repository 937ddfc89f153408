/*
 * Splits delimited text into lines and fields, honouring double-quoted fields that may contain
 * delimiters. The delimiters are a comma by default or come from the constructor, and the column
 * and value helpers all go through SplitOneLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CsvOp : ICsvOp
{
	public string[] NewLineSplit = new string[] { "\r\n", "\n" };
	public CsvOp(char[] delimiters)
	{
		delims = new List<char>(delimiters);
	}
	public CsvOp()
	{
		delims = new List<char> { ',' };
	}
	/// <summary>
	/// Header fields come from the first non-empty line; text with no lines fails the assertion.
	/// </summary>
	public string[] GetCols(string body)
	{
		var lines = body.Split(NewLineSplit, StringSplitOptions.RemoveEmptyEntries);
		Assertions.IsTrue(lines.Length != 0, "File seems to be empty.");
		return SplitOneLine(lines[0]).ToArray();
	}
	public int GetColIndexByName(string topline, string colValue)
	{
		var index = SplitOneLine(topline).IndexOf(colValue);
		Assertions.IsTrue(index >= 0, "Column " + colValue + " cannot be found into header:\r\n" + topline);
		return index;
	}
	/// <summary>
	/// Returns "" when the line has fewer than col + 1 fields.
	/// </summary>
	public string getColValue(string line, int col)
	{
		string ret = "";
		var sp = SplitOneLine(line);
		if (sp.Count > col)
		{
			ret = sp[col];
		}
		return ret;
	}

	List<char> delims;
	/// <summary>
	/// A quote makes the scan jump to the closing quote, so delimiters inside it are not split on.
	/// For example, a,"b,c", yields a and "b,c". The trailing delimiter leaves begin at the line
	/// end, so no empty last field is added.
	/// </summary>
	public List<string> SplitOneLine(string line)
	{
		List<string> ret = new List<string>();
		var begin = 0;
		for (var i = 0; i < line.Length; i++)
		{
			if (delims.Contains(line[i]))
			{
				ret.Add(line.Substring(begin, i - begin));
				begin = i + 1;

			}
			if (line[i] == '\"')
			{
				i++;
				while (i < line.Length && line[i] != '\"')
					i++;
			}
		}

		if (begin < line.Length)
		{
			ret.Add(line.Substring(begin, line.Length - begin));
		}

		// Blank fields become "", and fully quoted fields lose their outer quotes and have doubled
		// quotes unescaped: "x""y" becomes x"y, and "" becomes "".
		var rets = new List<string>();
		foreach (var s in ret)
		{

			if (s == null ||  string.IsNullOrWhiteSpace( s.Trim()))
			{
				rets.Add("");
			}
			else if (s.StartsWith("\"") && s.EndsWith("\""))
			{
				if (s.Length > 2)
				{
					rets.Add(s.Substring(1, s.Length - 2).Replace("\"\"", "\""));
				}
				else
				{
					rets.Add("");
				}
			}
			else {
				rets.Add(s);
			}
		}
		return rets;
	}

	public string[] BodySplit(string body)
	{
		return body.Split(NewLineSplit, StringSplitOptions.RemoveEmptyEntries);
	}
}
