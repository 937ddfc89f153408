/*
 * Sorts each table's rows in place by one column, using the manager options SelectedColumn,
 * SortType (Numeric, Date, or text otherwise) and SortDir. Transform stores the column and
 * direction in fields that the comparers read, so the comparers rely on Transform having set them
 * first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

public class Sort : ITransformer, IDsetFilter
{
	StringBuilder sb;
	Gen g;
	Manager m;
	bool ascending = true;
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

		ascending = m.O<string>("SortDir") == "Ascending";

		if (sortType == "Numeric")
		{
			lines.Sort(CompareDecimal);
		}else
			if (sortType == "Date")
			{
				lines.Sort(CompareDate);
		}
		else lines.Sort(CompareString);

		return lines;
	}

	public int CompareString(Dictionary<string, string> xRow, Dictionary<string, string> yRow)
	{
		// A row without the column is compared as an empty string.
		var x = xRow.TryGetValue(sortCol, out var xValue) ? xValue : "";
		var y = yRow.TryGetValue(sortCol, out var yValue) ? yValue : "";

		int result;
		// Descending swaps the operands rather than negating the result.
		if (ascending)
		{
			result = x.CompareTo(y);
		}
		else
			result = y.CompareTo(x);

		return result;
	}

	public int CompareDecimal(Dictionary<string, string> xRow, Dictionary<string, string> yRow)
	{
		var xText = xRow.TryGetValue(sortCol, out var xValue) ? xValue : "";
		var yText = yRow.TryGetValue(sortCol, out var yValue) ? yValue : "";

		Decimal x = Decimal.MinValue;
		Decimal y = Decimal.MinValue;

		// TryParse sets the value to zero on failure, so missing or non-numeric text sorts as 0;
		// for example, ascending, "-5" comes before "abc" and "abc" before "3".
		Decimal.TryParse(xText, out x);
		Decimal.TryParse(yText, out y);

		int result;
		if (ascending)
		{
			result = x.CompareTo(y);
		}
		else
			result = y.CompareTo(x);

		return result;
	}

	public int CompareDate(Dictionary<string, string> xRow, Dictionary<string, string> yRow)
	{
		var xText = xRow.TryGetValue(sortCol, out var xValue) ? xValue : "";
		var yText = yRow.TryGetValue(sortCol, out var yValue) ? yValue : "";

		DateTime x = DateTime.MinValue;
		DateTime y = DateTime.MinValue;

		// An unparsable date becomes DateTime.MinValue and sorts first when ascending.
		DateTime.TryParse(xText, out x);
		DateTime.TryParse(yText, out y);

		int result;
		if (ascending)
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
