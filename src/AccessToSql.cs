/*
 * Configures and runs a conversion from an Access .mdb file to SQL text. GetViz, GetOps and
 * GetHash each start from the base dictionaries and override entries that show the table,
 * all-tables, SQL and password controls, set the file filters and label the preview and save
 * buttons. FileSelected fills the "Tables" option from the chosen file so that a table can be
 * picked. Run then reads either all tables or that one table from the first input item, removes
 * empty rows and hands the set to the SQL builder.
 */
using System.Collections.Generic;
using System.Windows;

 public class AccessToSql : BaseAp, IAp {


    public AccessToSql(Manager m) : base(m)
    {
    }

    public override string AppName { get { return "Access to Sql"; } }
    public override Dictionary<string, Visibility> GetViz()
    {
       var viz = base.GetViz();
        viz["TablesOps"] = Visibility.Visible;       
        viz[C.AllTables] = Visibility.Visible;
        viz["SqlOptions"] = Visibility.Visible;
        viz["SaveResultOp"] = Visibility.Visible;
        viz["AnalyzeOp"] = Visibility.Visible;
        // The generic run button is collapsed; this view relies on the analyze and save entries
        // made visible above.
        viz["RunButton"] = Visibility.Collapsed;
        viz["FilePasswordVisible"] = Visibility.Visible;
        return viz;
    }

    public override Dictionary<string, object> GetOps()
    {
        var ops = base.GetOps();

        ops["FileType"] =  "Ms Access database (*.mdb)|*.mdb";
        ops["OutFile"] = "Sql file (*.sql)|*.sql";
        ops["OutFileExt"] = ".sql" ;
        ops["Table"] ="";
        ops["Tables"]= new List<string>();
        // Run reads only the first input item, so only one input file can be selected.
        ops["MultipleInputSelect"] = false;
        
        return ops;
    }
    public override Dictionary<string, string> GetHash()
    {
        var hash = base.GetHash();
        hash["PickFile"] = $"Select input Access file:";
        hash["PickFile"] = $"Select Access file:";

        hash["Analyze"] = "Preview SQL";
        hash["SaveText"] = "Save SQL";

        return hash;
    }

    public override void Run(Manager m, bool dry)
    {
        Assertions.IsTrue(m.InputItems.Count > 0, "Please select Access file first");
        var mdb = new AccessMdb(m);
        var file = m.InputItems[0];

        // Starts as an empty set named after the file, so "C:\data\shop.mdb" gives "shop". When
        // AllTables is set, this set is replaced entirely by GetDset.
        Dset rez = new Dset(System.IO.Path.GetFileNameWithoutExtension(file));
        if (m.O<bool>("AllTables"))
            rez = mdb.GetDset(file);
        else
        {
            var table = m.O<string>("Table");
            Assertions.NonEmptyString(table,
                "Please select table on 'Options' step 2 \r\n " +
                "or check Convert All tables if you want to convert all tables.");
            rez.Add(mdb.GetOneTable(table, file));
        }

        // Empty rows are removed before SQL is built. The dry flag is passed to the builder helper
        // unchanged.
        RemoveEmptyRows removeEmptyRows = new RemoveEmptyRows();
        var filtered = removeEmptyRows.Process(rez);
            IDSetBuilder sqb = new SqlDsetBuilder(m);
            RunDSetBuilderWithUnlockPromptOnSave(sqb, filtered, dry);

  

    }


    public override void FileSelected(Manager m)
    {
        var mdb = new AccessMdb(m);
        var tables = mdb.ReadTablesList();
        // Replaces the table list and raises a change notice for "Opzz" so that bound controls
        // re-read the options.
        m.Opzz["Tables"] = tables;
        m.OnPropertyChanged("Opzz");
     
    }
    public override string HelpUrl
    {
        get
        {
            return "http://www.converter-guides.example/2018/12/ms-access-to-sql-covert-mdb-file-into.html";
        }
    }
}
