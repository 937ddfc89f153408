using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

public class RemoveDuplicates :  ITransformer, IDsetFilter
{
	StringBuilder sb;
	Gen g;
	public RemoveDuplicates(Manager m)
	{
		sb = new StringBuilder();
		g = new Gen();
	}

	public string Log()
	{
		return sb.ToString();
	}

	/// <summary>
	/// returns only distinct rows
	/// </summary>
	public List<Dictionary<string, string>> Transform(List<Dictionary<string, string>> lines)
	{
		return Transform(lines, true);
	}

	/// <summary>
	/// returns only distinct rows
	/// </summary>
	public List<Dictionary<string, string>> Transform(List<Dictionary<string, string>> lines, bool dry)
	{
		var result = new List<Dictionary<string, string>>();
		int i = 1;

		foreach (var line in lines)
		{
			// Each row is checked against all kept rows, so the cost grows quadratically.
			if (g.FindAll(line, result).Count() > 0)
			{
				if (dry)
				{
					sb.AppendFormat("\r\n found duplicate line {0}.", i);
				}
				else
				{
					sb.AppendFormat("\r\n removed duplicate line {0}.", i);
				}
			}
			else
			{
				result.Add(line);
			}
			i++;
		}

		return result;
	}

	/// <summary>
	/// same as transofrm, but returns Dset, can be used inside of filters pipeline
	/// </summary>
	public Dset Process(Dset a, bool dry)
	{
		sb.Clear();
		foreach (var t in a.tables)
		{
			t.data = Transform(t.data, dry);
		}
		return a;
	}
}
