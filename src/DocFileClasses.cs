/*
 * Holds tables whose rows map column names to string values.
 */
using System.Collections.Generic;

public class DocFile
{
	internal List<DocTable> tables;
}

class DocTable
{
	public List<Dictionary<string, string>> Data { get; internal set; }
}
