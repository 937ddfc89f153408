/*
 * Reads Access tables and saves them as XML. The option dictionaries set .mdb input, .xml output
 * and a single file, and show the table, all-tables and password controls. FileSelected loads the
 * table names. Run reads all tables or the selected one from the first input item and passes them
 * to the XML builder. Unlike the Access to SQL path, empty rows are not removed first.
 */
using Valdafen;
using System;
using System.Collections.Generic;
using System.Windows;

public class MdbToXml : BaseAp, IAp {


    public MdbToXml(Manager m) : base(m)
    {
    }

    public override string AppName { get { return "Mdb to Xml"; } }
    public override Dictionary<string, Visibility> GetViz()
    {
        var viz = base.GetViz();
    
        viz["TablesOps"] = Visibility.Visible;         
        // The key here is the literal "AllTables", the same name Run reads with
        // m.O<bool>("AllTables").
        viz["AllTables"] = Visibility.Visible;  
        viz["SaveResultOp"] = Visibility.Visible;
        viz["AnalyzeOp"] = Visibility.Visible;
        // The run button is hidden, leaving the preview and save entries shown above as the way to
        // produce output.
        viz["RunButton"] = Visibility.Collapsed;
        viz["FilePasswordVisible"] = Visibility.Visible;

        return viz;

    }

    public override Dictionary<string, object> GetOps()
    {
        var ops = base.GetOps();

        ops["FileType"] =  "Access database (*.mdb)|*.mdb";        
        ops["OutFile"] = "Xml file (*.xml)|*.xml";
        ops["OutFileExt"] = ".xml" ;
        ops["Table"] ="";
        ops["Tables"]= new List<string>();
        ops["MultipleInputSelect"] = false;
      
        return ops;

    }


    public override Dictionary<string, string> GetHash()
    {
        var hash = base.GetHash();
        hash["PickFile"] = $"Select input Mdb file:";
        hash["PickFile"] = $"Select Mdb file:";  
       

        hash["Analyze"] = "Preview Xml";
        hash["SaveText"] = "Save Xml";
        return hash;
    }

    public override void Run(Manager m, bool dry)
    {
        Assertions.IsTrue(m.InputItems.Count > 0, "Please select Access file first");
        var mdb = new AccessMdb(m);
        var file = m.InputItems[0];

        Dset rez = new Dset(System.IO.Path.GetFileNameWithoutExtension(file));
        // With AllTables set, GetDset returns every table and the file-named set built above is
        // discarded.
        if (m.O<bool>("AllTables"))
            rez = mdb.GetDset(file);
        else
        {
            var table = m.O<string>("Table");
            // Fails with this message when no table name was chosen, before that table is read
            // from the file.
            Assertions.NonEmptyString(table,
                "Please select table on 'Options' step 2 \r\n " +
                "or check Convert All tables if you want to convert all tables.");
            rez.Add(mdb.GetOneTable(table, file));
        }

        
            IDSetBuilder builder = new XmlBuilder(m);
            RunDSetBuilderWithUnlockPromptOnSave(builder, rez, dry);

  

    }


    public override void FileSelected(Manager m)
    {
        var mdb = new AccessMdb(m);
        var tables = mdb.ReadTablesList();
        // Replaces the "Tables" option and raises a change notice for "Opzz" so that the table
        // picker refreshes.
        m.Opzz["Tables"] = tables;
        m.OnPropertyChanged("Opzz");
     
    }

    public override string HelpUrl
    {
        get
        {
            return "http://www.converter-guides.example/2018/12/ms-access-export-table-to-xml-file.html";
        }
    }
}
