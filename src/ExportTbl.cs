/// <summary>
/// Exports the manager's current table in a format picked by the menu caption given to the
/// constructor. Execute requires a selected table, chooses a GenIO output setter and an IWriter for
/// that caption, and applies the manager's options to the setter. It then wraps the table in a
/// one-table Dset and saves it to the file name the app supplies.
/// </summary>
internal class ExportTbl:ICommand
{
    private object content;
    private Manager m;
    private IWriter w;
    
    string exportType;
    public ExportTbl(Manager m, object ConversionType)
    {
        // The caption is cast to string, so a non-string argument throws InvalidCastException when
        // the command is built.
        exportType = (string)ConversionType;
        this.m = m;
        this.content = ConversionType;
    }

    public void Execute(IAp app, Manager m)
    {
        Assertions.IsNotNull(m.CurrentTable,"Please select input file first.");
        var outSetter = new GenIO(m, M.Forma.Excel(),true);


        WriterOptions wo = new WriterOptions();

        w = new ZipWriter(m);

        // A caption matching no case keeps the Excel GenIO and ZipWriter created above; Word, Web
        // Page and Wiki also set AllAsOneFile.
        switch (exportType)
        {
            case "Save as Word":
                 outSetter = new GenIO(m, M.Forma.Word(), true);
                w = new WordZipWriter(m);
                wo.AllAsOneFile = true;
                break;
            case "Save as Web Page":
                 outSetter = new GenIO(m, M.Forma.Html(), true);
                w = new HtmlBuilder(new Tags(Tags.html), m, true, ConvTypes.FlatTable);
                wo.AllAsOneFile = true;
                break;
            case "Save as Csv":
                 outSetter = new GenIO(m, M.Forma.Csv(), true);
                w = new DelimitedBuilder(",", true, null);
                break;
            case "Save as Text":
                outSetter = new GenIO(m, M.Forma.Text(), true);
                // Text uses the same comma-delimited builder as Csv; only the GenIO format
                // differs.
                w = new DelimitedBuilder(",", true, null);
                break;
            case "Save as Xml":
                outSetter = new GenIO(m, M.Forma.Xml(), true);
                w = new Valdafen.XmlBuilder(m);
                break;
            case "Save as Json":
                outSetter = new GenIO(m, M.Forma.Json(), true);
                w = new JsonBuilder(m);
                break;
            case "Save as Wiki":
                outSetter = new GenIO(m, M.Forma.Text(), true);
                w = new Valdafen.WikiBuilder(new Tags(Tags.MediaWiki), Tags.MediaWiki, m);
                wo.AllAsOneFile = true;
                break;
        }
        // SetOps runs on whichever GenIO the switch left in place.
        outSetter.SetOps(m.Opzz);
        wo.filename = m.Ap.OutFile(m);
        Dset ds = new Dset();
        ds.Add(m.CurrentTable);
        w.Save(ds, wo);
    }
}
