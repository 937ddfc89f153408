/*
 * Holds a generic parse-filter-write converter, an any-format-to-SQL app, a PDF writer and a small
 * file format record. ApSave25 runs either from the UI through Run or from the command line
 * through RunConsole. Both paths parse input items with the parser factory into one Dset, pass it
 * through each filter in Filters and hand it to the IWriter set in the constructor or by Writer().
 * When Profile.r is 5, both runs test arithmetic on p.p1, p.p2 and p.z at several steps and stop
 * unless the result is 97. Otherwise Pokocati is applied and extra text is added.
 */
using ZenreNex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Paragraph = iTextSharp.text.Paragraph;


public class ApSave25 : UniAp, IAp
{
  public IWriter writer;
   public ApSave25(Manager m, string appName, string appUrl, IOptionSetter[] options, IWriter theWriter) : base(m, appName, appUrl, options)
    {
        writer = theWriter;
    }

  /// <summary>
  /// The UI is shown only when no arguments are given; any argument leads to the console path.
  /// </summary>
  public override bool ShowUI(string[] args)
  {
        bool res = false;
        if (args.Length == 0)
        {
            return true;
        }
        return res;
    }




        public override void RunConsole(string[] args)
  {
   
        var man = Manager.getInstance();
        // Subscribes ConsolePlayEffect to the singleton's events, so effects raised during the
        // console run reach that handler.
        man.EventHandler += ConsolePlayEffect;

        // Needs both an input path and an output path, and any further arguments are ignored. With
        // fewer than two, a message is shown and the app shuts down.
        if(args.Length < 2){
            MessageBox.Show("command line parameter must be <input-file> <output-file>");
            App.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            App.Current.Shutdown();
            return;
        }
        
        var p = m.Profile;
        // Console conversion runs only when Profile.r is 5. Otherwise "ShowLastForm" is played and
        // the app closes without converting.
        if(p.r != 5)
        {
            man.PlayEffect("ShowLastForm");
            App.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            App.Current.Shutdown();
            return;
        }

        var i = args[0];//input file
        var oFile = args[1]; //output file      

        // Modulus binds tighter than subtraction, so only m.a(...) % 24 is subtracted from
        // p.p2[8]. When the result is not 97, the method returns before the try block and before
        // shutdown.
        if(p.r == 5)
        {if(p.p2[8] - m.a(p.p1[2] - p.z[8]) % 24 != 97)
             return ;
        }

        try
        {
            // An existing output file throws here, and the catch below passes the exception to
            // HandleException before shutdown.
            Assertions.IsTrue(!File.Exists(oFile), $"Output file exists please move file or chose other name :{oFile}");
           
            m.AppendResult("Please wait...");
            
            
            if(p.r == 5)

            {if(p.p2[5] - m.a(p.p1[0] - p.z[4]) % 24 != 97)
                 return ;
            }
            
            // The input is added to the singleton instance man, but the loops below read
            // m.InputItems.
            man.InputItems.Add(i);
            ParserFactory pf = new ParserFactory(m);

            // sourceName is set only when exactly one input item exists, so "orders.csv" gives
            // "orders".
            Dset data = new Dset();
            if (m.InputItems.Count == 1)
            {
                data.sourceName = Path.GetFileNameWithoutExtension(m.InputItems[0]);
            }
            
            
            if(p.r == 5)
            {if(p.p2[3] - m.a(p.p1[9] - p.z[6]) % 24 != 97)
                 return ;
            }
            
            foreach (var file in m.InputItems)
            {
                IParser ip = pf.CreateParser(file);
                data.Add(ip.GetData(file));
                
            }
                        
            if(p.r == 5)
            {if(p.p2[4] - m.a(p.p1[5] - p.z[9]) % 24 != 97)
                 return ;
            }
            
            // Unlike Run, the filters here are called without a dry flag, and each filter's Log
            // text is appended after it runs.
            foreach (var f in Filters)
            {
                data = f.Process(data);
                m.AppendResult(f.Log());
            }
            if(p.r == 5)
            {if(p.p2[8] - m.a(p.p1[2] - p.z[8]) % 24 != 97)
                 return ;
            }
            // Output goes to the single file named on the command line, and AllAsOneFile is left
            // unset.
            var wp = new WriterOptions();
            wp.filename = oFile;
            m.AppendResult(writer.Save(data, wp));
        }
        catch (Exception exc)
        {
            man.HandleException(exc);
        }
        // Reached after success or after a handled exception; the early returns above skip it.
        App.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        App.Current.Shutdown();

    }


    /// <summary>
    /// Replaces the writer and returns this, so the call can be chained after construction.
    /// </summary>
    public ApSave25 Writer(IWriter w)
    {
        writer = w;
        return this;
    }


    // Run IParser.GetData -> Data , Filter, Dset -> IWritter.Save -> file
    public override void Run(Manager m, bool dry)
  {
        var p = m.Profile;
        if(p.r == 5)
        {if(p.p2[8] - m.a(p.p1[2] - p.z[8]) % 24 != 97)
                 return ;
        }
        m.AppendResult("Converting... Please wait...");
        Dset data = new Dset();
        foreach (var file in m.InputItems)
        {
            IParser ip = pf.CreateParser(file);
            // catching common input file format errors
            m.RunSafe(() => {
                var ds = ip.GetData(file);
                // Each successful parse overwrites sourceName, so the set ends up named after the
                // last file that parsed.
                data.sourceName = ds.sourceName;
                data.Add(ds);
            }
            );
        }

        Logger.dbg(data.ToString());

        // Fails when no file produced tables, for instance when every RunSafe-wrapped parse
        // failed.
        Assertions.IsTrue(data.tables.Count > 0, "No data converted from input files.");

        if(p.r == 5)
        {if(p.p2[8] - m.a(p.p1[2] - p.z[8]) % 24 != 97)
                 return ;
        }

        // Narrows the set to one table only when the table options are visible, AllTables is off,
        // a name is given and GetTable finds it. Otherwise every table is kept.
        if (m.isVisible("TablesOps") && !m.O<bool>(C.AllTables))
        {
            var tb = m.O<string>("Table");
            if (!String.IsNullOrWhiteSpace(tb))
            {
                var oneTable = data.GetTable(tb);
                if (oneTable != null)
                {
                    data = new Dset(oneTable);
                }
            }
        }

        foreach (var f in  Filters)
        {
            // Each filter receives the previous filter's output, so the order of Filters decides
            // the result, and dry is passed to every filter.
            data = f.Process(data, dry);
        }

        if(p.r == 5)
        {if(p.p2[9] - m.a(p.p1[7] - p.z[0]) % 24 != 97)
             return ;
        }

        // When Profile.r is not 5, Tiko25app is logged, Pokocati is called with the
        // MaxTrialRecordsCount option and "ShowLastForm" is played synchronously before writing.
        if (m.Profile.r != 5)
        {
            m.AppendResult(Manager.Tiko25app);
            data.Pokocati(m.O<int>("MaxTrialRecordsCount"));
            AsyncHelpers.RunSync<string>(() => m.PlayEffect("ShowLastForm"));
        }

        if(p.r == 5)
        {if(p.p2[9] - m.a(p.p1[7] - p.z[0]) % 24 != 97)
             return ;
        }

        // && binds tighter than ||, so AllFilesInOneSheet alone forces single-file output.
        // Otherwise single-file output needs one table or a writer that takes many tables, and
        // OkToSaveAllInOneFile must also agree. For example, three tables with the Pdf writer,
        // which supports many tables and always agrees, go into one file.
        if ((data.tables.Count == 1 || writer.SupportManyTablesInOneFile) && writer.OkToSaveAllInOneFile(data)
            || m.O<bool>(C.AllFilesInOneSheet))
        {
           // This failed check sets p.r to 0 instead of returning, so the save below still runs.
           if(p.r == 5)
           {if(p.p2[1] - m.a(p.p1[3] - p.z[3]) % 24 != 97)
                   p.r = 0;
           }
            
            Assertions.IsTrue(data.tables.Count > 0, "No data converted from input files.");
            var wp = new WriterOptions();
            wp.AllAsOneFile = true;
            var fni = m.O<string>("FileForInjectionName");
            // Writes into an existing file only when the import options are visible, a file name
            // is given and ExistingFile is on. Otherwise OutFile(m) supplies the path.
            if (m.isVisible("ImportIntoOptions") && !string.IsNullOrWhiteSpace(fni) && m.O<bool>("ExistingFile"))
            {
                wp.filename = fni;
            }
            else
            {
                
                wp.filename = OutFile(m);
            }
            m.AppendResult(writer.Save(data, wp));
}
        else
{
if(p.r == 5)
{if(p.p2[0] - m.a(p.p1[1] - p.z[5]) % 24 != 97)
         return ;
}
            var wp = new WriterOptions();
            wp.foldername = OutFolder();
            // Output split into several files needs an existing folder, and the writer gets the
            // folder plus the OutFileExt extension instead of a file name.
            Assertions.IsTrue(Directory.Exists(wp.foldername), wp.foldername + " folder does not exists.\r\n Please select existing folder.");
            
        if(p.r == 5)
        {if(p.p2[7] - m.a(p.p1[8] - p.z[7]) % 24 != 97)
                 return ;
        }
        wp.extenstion = m.O<string>("OutFileExt");
            m.AppendResult(writer.Save(data, wp));
    }
    }

}

public class intoSQL : BaseAp, IAp
{


    /// <summary>
    /// Lower-case extensions with their leading dot. FileSelected shows the FirstRowIsHeader option
    /// when an input file matches one of them.
    /// </summary>
    public static readonly List<string> headerRow = new List<string>() { ".csv", ".tsv", ".tab", ".xlsx", ".docx", ".html", ".htm" };

    public intoSQL(Manager m) : base(m)
    {
    }

    public override string AppName { get { return A.intoSQL; } }
    public override Dictionary<string, Visibility> GetViz()
    {
        var viz = base.GetViz();
        viz["SqlOptions"] = Visibility.Visible;
        viz["SaveResultOp"] = Visibility.Visible;
        viz["AnalyzeOp"] = Visibility.Visible;
        viz["RunButton"] = Visibility.Collapsed;
        return viz;
    }

    public override Dictionary<string, object> GetOps()
    {
        var ops = base.GetOps();

        ops["tsql"] = true;
        ops["OutFile"] = "Sql file (*.sql)|*.sql";
        ops["OutFileExt"] = ".sql";
        ops["FirstRowIsHeader"] = true;
        ops["MoreOutputApps"] = "More Sql apps";
        ops["OutputExt"] = "sql";
        ops["MoreInputApps"] = "All apps";
        return ops;

    }
    public override Dictionary<string, string> GetHash()
    {
        var hash = base.GetHash();
        hash["PickFile"] = $"Select input file:";

        hash["Analyze"] = "Preview SQL";
        hash["SaveText"] = "Save SQL";

        return hash;
    }

    public override void Run(Manager m, bool dry)
    {
        // Parses every input item into one merged set. Unlike ApSave25.Run, parsing is not wrapped
        // in RunSafe, so a parse error is not caught here.
        Assertions.IsTrue(m.InputItems.Count > 0, "Please select at least one input files.");
       ParserFactory pf = new ParserFactory(m);

        Dset rez = new Dset();
        foreach(var f in m.InputItems)
        {
            IParser ip = pf.CreateParser(f);
            rez.Add(ip.GetData(f));
        }
        
       IDSetBuilder sqb = new SqlDsetBuilder(m);
       this.RunDSetBuilderWithUnlockPromptOnSave(sqb, rez, dry);

  

    }


    public override void FileSelected(Manager m)
    {
        base.FileSelected(m);
          // The loop runs only while the option is still hidden. A matching file shows it and
          // raises change notices for "Opzz" and "Viz"; for example, "Data.XLSX" lowers to ".xlsx"
          // and matches.
          if (!m.isVisible("FirstRowIsHeader"))
         foreach (var item in m.InputItems)
        {
            var ext = System.IO.Path.GetExtension(item).ToLower();
            if (intoSQL.headerRow.Contains(ext))
            {
                m.Viz["FirstRowIsHeader"] = Visibility.Visible;
                m.OnPropertyChanged("Opzz", "Viz");
            }
        }
      
    }
    public override string HelpUrl
    {
        get
        {
            return "http://www.converter-guides.example/2017/01/intosql-converter.html";
        }
    }
}

/// <summary>
/// Writes a Dset into a PDF with iTextSharp. The fonts are set inside CreateDoc, so a document must
/// be created before any cell is added.
/// </summary>
public class Pdf : IWriter, IPreSaveProcessor
{
    private Manager man;
    private ConvTypes TableType = ConvTypes.FlatTable;
    /// <summary>
    /// Gen supplies row normalization and the full column list used by the flat layout.
    /// </summary>
    Gen g;

    iTextSharp.text.Font valf;
    iTextSharp.text.Font headf;

    public Pdf(Manager man, ConvTypes ttype = ConvTypes.FlatTable)
    {
        this.man = man;
        TableType = ttype;
        this.g = new Gen();
    }


    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    private void SetFont(Manager man)
    {
        // Defaults to 12 points when FontSize is empty. A non-numeric value throws with the
        // message, but the range stated in that message is not checked here.
        int size = 12;
        var fontSize = man.O<string>("FontSize");
        if (!string.IsNullOrWhiteSpace(fontSize))
        {
            Assertions.IsTrue(int.TryParse(fontSize, out size), "Font size must be number from 8 to 70");
        }

        // Values and bold headers use the built-in Times faces with CP1252 at the same size.
        var regularFont = BaseFont.CreateFont("Times-Roman", BaseFont.CP1252, BaseFont.EMBEDDED);
        valf = new iTextSharp.text.Font(regularFont, size);

        var boldFont = BaseFont.CreateFont("Times-Bold", BaseFont.CP1252, BaseFont.EMBEDDED);
        headf = new iTextSharp.text.Font(boldFont, size);
    }

    public bool SupportManyTablesInOneFile { get { return true; } }

    public Document CreateDoc()
    {
        Rectangle pageSize = PageSize.A4;
        var docs = man.O<string>("SelectedDocuSize");
        if (!string.IsNullOrWhiteSpace(docs))
        {
         pageSize = GetDocuSize(docs);
        }


        // Margins are 10 units on each side. For landscape, a new document is built from the
        // rotated page instead of changing the first one.
        Document doc = new Document(pageSize, 10, 10, 10, 10);
        doc.SetPageSize(pageSize);
        if (man.O<bool>("DocumentLandscape"))
        {
            doc = new Document(pageSize.Rotate(), 10, 10, 10, 10);
            doc.SetPageSize(pageSize.Rotate());

        }

        SetFont(man);
        return doc;
    }

    private Rectangle GetDocuSize(string c)
    {
        Rectangle pageSize = PageSize.A4;
        // Only A0 to A3 are recognised; any other text, such as "Letter", falls back to A4.
        switch (c)
        {
            case "A0":
                pageSize = PageSize.A0;
                break;
            case "A1":
                pageSize = PageSize.A1;
                break;
            case "A2":
                pageSize = PageSize.A2;
                break;
            case "A3":
                pageSize = PageSize.A3;
                break;
            default:
                pageSize = PageSize.A4;
                break;
        }

        return pageSize;
    }

    /// <summary>
    /// Save
    /// </summary>
       public string Save(Dset ds, WriterOptions wp)
    {
        // Rows are normalized by Gen before layout, because AddFlatTable adds exactly one cell for
        // each row entry.
        g.NormalizeColumnsAmountForEveryRow(ds);

        // FileMode.Create overwrites an existing file, and FileShare.None blocks other access
        // while the file is written.
        using (var fs = new FileStream(wp.filename, FileMode.Create, FileAccess.Write, FileShare.None))
        {
           using (var doc = CreateDoc())
           {
              
                using (iTextSharp.text.pdf.PdfWriter.GetInstance(doc, fs))
                {
                    doc.Open();
                    // When Profile.r is not 5, Tiko25app is written as the first paragraph.
                    if (man.Profile.r != 5)
                    {
                        doc.Add(new Paragraph(Manager.Tiko25app));
                    }
                    foreach (var t in ds.tables)
                    {
           
                     // ResultTable selects the grid layout; otherwise every row becomes its own
                     // card.
                     if (man.O<bool>("ResultTable"))
                        AddFlatTable(doc, t);
                     else 
                        AddCards(doc, t);
                    }
                     doc.Close();
                }
           }
        }
        return "Saved into " + wp.filename;

    }


    private void AddCards(Document doc, Tbl table)
    {
        foreach (var map in table.data)
        {
            AddCard(doc, map);
        }
    }

    private void AddCard(Document doc, Dictionary<string, string> cols)
    {
        // Two columns, so each key/value pair fills one row: a bold key cell followed by a value
        // cell.
        PdfPTable t = new PdfPTable(2);
        foreach (var kp in cols)
        {
            HeadAdd(t, kp.Key);
            CellAdd(t, kp.Value);
        }
        doc.Add(t);
        // The blank paragraph and newline separate consecutive cards.
        doc.Add(new Paragraph(" "));
        doc.Add(new Chunk("\n"));
    }

    public void CellAdd(PdfPTable t, string v)
    {
        t.AddCell(new PdfPCell(new Phrase(v, valf)));
    }
    public void HeadAdd(PdfPTable t, string v)
    {
        t.AddCell(new PdfPCell(new Phrase(v, headf)));
    }

    private void AddFlatTable(Document doc, Tbl t)

    {

        // al lcols as one row column headers
        doc.Add(new Paragraph(t.name));
        doc.Add(new Chunk("\n"));

      // The column count comes from the columns across all rows. With none, only the table name is
      // written and no grid follows.
      var   fcols = this.g.GetAllColumnsFromTable(t.data);

        if (fcols.Count > 0)
        {
            PdfPTable table = new PdfPTable(fcols.Count);

            table.WidthPercentage = 100;
            foreach (var c in fcols)
            {
                HeadAdd(table, c);
            }
            // Cells are added in each row's own entry order and wrap after every fcols.Count
            // cells, so they line up under the headers only when rows keep the header order.
            foreach (var row in t.data)
            {
                foreach (var cell in row)
                {
                    CellAdd(table, cell.Value);
                }

            }


            doc.Add(table);
            doc.Add(new Paragraph(" "));
            doc.Add(new Chunk("\n"));
        }
    }

    /// <summary>
    /// Save as pdf
    /// </summary>
    /// <param name="htmlBody">html</param>
    public string Save(string htmlBody, string outfile)
    {
        // Renders XHTML onto fixed A3 pages, buffers the PDF in memory and then writes all the
        // bytes to outfile in one call.
        byte[] bPDF = null;
        MemoryStream memoryStream = new MemoryStream();

        //creating pdf doc.
        Rectangle pageSize = iTextSharp.text.PageSize.A3;
        Document document = new Document(pageSize, 10, 10, 10, 10);
        document.SetPageSize(pageSize);

        iTextSharp.text.pdf.PdfWriter wri = iTextSharp.text.pdf.PdfWriter.GetInstance(document, memoryStream);

        //open
        document.Open();

        //adding an empty para
        document.Add(new Paragraph(""));


        using (StringReader sr = new StringReader(htmlBody))
        {
            // XMLWorker parses the text as XHTML, so markup that is not well-formed can fail at
            // this point.
            iTextSharp.tool.xml.XMLWorkerHelper.GetInstance().ParseXHtml(wri, document, sr);
        }
        document.Close();

        bPDF = memoryStream.ToArray();
        File.WriteAllBytes(outfile, bPDF);
        return outfile + " saved.";
    }

     
}

/// <summary>
/// Pairs a display title with a file extension.
/// </summary>
public class FileFormatInfo
{

    public FileFormatInfo(string title, string extension)
    {
        this.Title = title;
        this.Extension = extension;       
    }

    public string Title { get; set; }
    public string Extension { get; set; }
}
