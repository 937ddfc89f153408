/*
 * An app that reads one table of an Access database and writes it out as JSON. Selecting an input
 * file fills the Tables list, from which the user picks the Table option. Run then reads that
 * table through AccessMdb, transforms it with JsonBuilder, asks for an output path and writes the
 * text there.
 */
using System.Collections.Generic;
using System.Windows;

public class AccessToJson : BaseAp,IAp
	{
		public AccessToJson(Manager m) : base(m) {}

		override public string AppName { get { return A.AccessToJson; } }

		/// <summary>
		/// On top of the base set, shows the table picker and the password box that feeds the
		/// FilePassword option read by AccessMdb.
		/// </summary>
		override public Dictionary<string, Visibility> GetViz()
		{
			var ret = base.GetViz();
			ret["TablesOps"] = Visibility.Visible;
			ret["FilePasswordVisible"] = Visibility.Visible;
			return ret;
		}

		override public Dictionary<string, object> GetOps()
		{
			var ret = base.GetOps();
			ret["FileType"] = "Ms Access database (*.mdb)|*.mdb";
			ret["OutFile"] = "Json file (*.json)|*.json";
			ret["OutFileExt"] = ".json";
		// Table starts empty, and AccessMdb.GetTable asserts a non-empty name, so Run fails until
		// a table has been picked.
		ret["Table"] = "";
			ret["Tables"] = new List<string>();

			return ret;
		}

		override public Dictionary<string, string> GetHash()
		{
			var ret = base.GetHash();

			ret["PickFile"] = string.Format("Select input Access file:");
			return ret;
		}
		override public void Run(Manager m, bool dry)
		{
			var p = new AccessMdb(m);
		var tableName = m.O<string>("Table");

		var dset = new Dset(tableName);
		// GetTable reads the first input file with the row limit enabled, and its rows become the
		// only table in the set.
		var table = new Tbl(tableName, p.GetTable(), true);
		dset.Add(table);

		var transformer = new JsonBuilder(m, false);
		var ret = transformer.Transform(dset, dry);

			var f = OutFile(m);
			WriteTextFile(f, ret, m);

			m.ShowResult("Saved into " + f);
		}
		override public void FileSelected(Manager m)
		{
			var p = new AccessMdb(m);
			// Raising the change for Opzz lets the UI pick up the table names just read from the
			// file.
			m.Opzz["Tables"] = p.ReadTablesList();
			m.OnPropertyChanged("Opzz");
		}

	public override string HelpUrl
	{
		get
		{
			return "http://www.converter-tools.example/2018/06/MsAccesstoJson.html";
		}
	}


}
