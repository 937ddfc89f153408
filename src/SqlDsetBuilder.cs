/*
 * Normalizes row columns through Gen, then appends each table's SQL from SqlBuilder followed by a
 * blank line.
 */
using System.Text;

public class SqlDsetBuilder : IDSetBuilder
{
	Manager m;

	public SqlDsetBuilder(Manager m)
	{
		this.m = m;
	}

	public string Transform(Dset data, bool dry)
	{
		var allEmpty = true;
		int i = 0;
		Gen g = new Gen();

		g.NormalizeColumnsAmountForEveryRow(data, true);

		var sb = new StringBuilder();
		foreach (var t in data.tables)
		{
			if (t.data.Count > 0) allEmpty = false;
			var builder = new SqlBuilder(g.MakeValName(i, t.name, "table"), m);
			sb.AppendLine(builder.Transform(t));
			i++;
			sb.AppendLine();
		}
		// Fails when no table has rows, including an empty set.
		Assertions.IsFalse(allEmpty, "No data converted from input files.");
		return sb.ToString();
	}
}
