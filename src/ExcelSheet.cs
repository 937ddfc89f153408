/*
 * A parsed worksheet, holding its rows in Data along with internal sheet metadata.
 */
using System.Collections.Generic;
public class ExcelSheet
{

		public List<ExcelRow> Data
		{
			get;
			internal set;
		}

		internal string id;

		internal List<string> sharedStrings;

		internal string sheetName;

		internal string[] dimension;

		public ExcelSheet()
		{

		}

}
