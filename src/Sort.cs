using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

public class Sort : ITransformer, IDsetFilter
{
	StringBuilder sb;
	Gen g;
	Manager m;
	bool AscIfTrue = true;
	string sortCol = String.Empty;

	public Sort(Manager man)
	{
		sb = new StringBuilder();
		g = new Gen();
		m = man;
	}

	public string Log()
	{
		return sb.ToString();
	}

	/// <summary>
	/// sorts rows by the selected column
	/// </summary>
	public List<Dictionary<string, string>> Transform(List<Dictionary<string, string>> lines)
	{
		sortCol = m.O<string>("SelectedColumn");
		Assertions.NonEmptyString(sortCol, "Please select column to sort by.");

		string sortType = m.O<string>("SortType");

		// Any value other than "Ascending" sorts descending.
		AscIfTrue = m.O<string>("SortDir") == "Ascending" ? true : false;

		if (sortType == "Numeric")
		{
			// Unparseable or missing values become 0 after TryParse, so they sort among real
			// zeros, not at the start.
			lines.Sort(CompareDecimal);
		}else
			if (sortType == "Date")
			{
				// Unparseable or missing dates become DateTime.MinValue and sort first in
				// ascending order.
				lines.Sort(CompareDate);
		}
		else lines.Sort(CompareString);

		return lines;
	}

	public int CompareString(Dictionary<string, string> x1, Dictionary<string, string> y1)
	{
		var x = x1.TryGetValue(sortCol, out var x8) ? x8 : "";
		var y = y1.TryGetValue(sortCol, out var y8) ? y8 : "";

		int result;
		if (AscIfTrue)
		{
			// CompareTo on strings is culture-sensitive.
			result = x.CompareTo(y);
		}
		else
			result = y.CompareTo(x);

		return result;
	}

	public int CompareDecimal(Dictionary<string, string> x1, Dictionary<string, string> y1)
	{
		var x3 = x1.TryGetValue(sortCol, out var x8) ? x8 : "";
		var y3 = y1.TryGetValue(sortCol, out var y8) ? y8 : "";

		Decimal x = Decimal.MinValue;
		Decimal y = Decimal.MinValue;

		Decimal.TryParse(x3, out x);
		Decimal.TryParse(y3, out y);

		int result;
		if (AscIfTrue)
		{
			result = x.CompareTo(y);
		}
		else
			result = y.CompareTo(x);

		return result;
	}

	public int CompareDate(Dictionary<string, string> x1, Dictionary<string, string> y1)
	{
		var x3 = x1.TryGetValue(sortCol, out var x8) ? x8 : "";
		var y3 = y1.TryGetValue(sortCol, out var y8) ? y8 : "";

		DateTime x = DateTime.MinValue;
		DateTime y = DateTime.MinValue;

		DateTime.TryParse(x3, out x);
		DateTime.TryParse(y3, out y);

		int result;
		if (AscIfTrue)
		{
			result = x.CompareTo(y);
		}
		else
			result = y.CompareTo(x);

		return result;
	}

	public Dset Process(Dset d, bool dry)
	{
		foreach (var t in d.tables)
		{
			t.data = Transform(t.data);
		}
		return d;
	}
}
