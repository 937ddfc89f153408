/*
 * Converts an Access table into an HTML web page. The option dictionaries set the .mdb input
 * filter, .html output, a single input file and a first row treated as a header, and FileSelected
 * lists the file's tables into the "Tables" option. Run asks the Access reader for a table,
 * renders it as a flat HTML table, writes the text to the output path and reports where it was
 * saved.
 */
using System.Collections.Generic;
using System.Windows;

 public class AccessToWeb : BaseAp, IAp {



    public AccessToWeb(Manager m) : base(m)
    {
    }

    public override string AppName { get { return "Ms Access to Web"; } }
    public override Dictionary<string, Visibility> GetViz()
    {

        var viz = base.GetViz();

        viz["TablesOps"] = Visibility.Visible;
        viz["FilePasswordVisible"] = Visibility.Visible;
        return viz;
    }

    public override Dictionary<string, object> GetOps()
    {
        var ops =  base.GetOps();

        ops["FileType"] =  "Ms Access database (*.mdb)|*.mdb";
        ops["OutFile"] = "Web Page (*.html)|*.html";
        ops["OutFileExt"] = ".html" ;
        ops["Table"] ="";
        ops["Tables"]= new List<string>();
        ops["MultipleInputSelect"] = false;
        ops["FirstRowIsHeader"] = true;
     
        return ops;

    }

    public override Dictionary<string, string> GetHash()
    {
        var hash = base.GetHash();
        hash["PickFile"] = $"select input Access file.";
        return hash;
    }

    public override void Run(Manager m, bool dry)
    {
        var mdbSrc = new AccessMdb(m);

        // GetTable receives no file or table name here; it works only from the manager that was
        // passed to AccessMdb.
        var data = mdbSrc.GetTable();
        string iData = new HtmlBuilder(new Tags(Tags.html), m, true, ConvTypes.FlatTable).Transform(data);

        string outFile = OutFile(m);
        WriteTextFile(outFile, iData, m);
        m.ShowResult("Saved into " + outFile);
    }



    public override void FileSelected(Manager m)
    {
        var mdb = new AccessMdb(m);
        var tables = mdb.ReadTablesList();
        m.Opzz["Tables"] = tables;
        // The change notice for "Opzz" lets the table picker show the list that was just read.
        m.OnPropertyChanged("Opzz");
    }
    public override string HelpUrl
    {
        get
        {
            return "http://www.converter-guides.example/2018/12/save-ms-access-to-web-page.html";
        }
    }
}
