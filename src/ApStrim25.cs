/*
 * Converts input files via stream readers and writes them with an IStrimWriter, optionally passing
 * the data through stream filters. ShowUI opens the window only when there are no arguments.
 * Otherwise RunConsole converts args[0] into args[1] and shuts the application down. Run reads
 * each input with a reader picked by StrimFactory and merges everything into one DStrim. It can
 * narrow the data to one selected table. It then saves either into a single file or into a folder
 * of files, depending on the writer and the options. Several checks on the profile end either
 * method early without saving.
 */
using System.Collections.Generic;
using System;
using System.Windows;
using System.IO;

/// <summary>
/// Generic Ap which works on IData abstraction. No Dset or DataTable.
/// </summary>
public class ApStrim25 : UniAp
{
    /// <summary>
    /// The writer and a fresh, empty filter list are fixed here. Filters are added afterwards with
    /// WithStrimFilter.
    /// </summary>
    public ApStrim25(Manager m, string appName, string appUrl, IOptionSetter[] options,
             IStrimWriter theWriter) : base(m, appName, appUrl, options)
    {
        writer=theWriter;
        factory = new StrimFactory(m);
        StrimFilters = new List<IStrimFilter>();
    }

    /// <summary>
    /// Appends the given filters in order and returns this same app, so calls can be chained while
    /// the app is built.
    /// </summary>
    public IAp WithStrimFilter(params IStrimFilter[] f )
    {
        foreach (var e in f)
        {
            StrimFilters.Add(e);
        }
        return this;
    }

    public IStrimWriter writer;
    StrimFactory factory;
    public List<IStrimFilter> StrimFilters {get; set;}
    
    /// <summary>
    /// Decides if program should show or hide main windos on a start up.
    /// </summary>
    public override bool ShowUI(string[] args)
    {
        // The main window is shown only for a start with no command-line arguments.
        bool result = false;
        if(args.Length == 0) {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Console version of the Run method for a fast command line functionality..
    /// </summary>
    /// <param name="args"></param>
    public override void RunConsole(string[] args)
    {
        Manager man = Manager.getInstance();
        // Console runs route the manager's effect events to ConsolePlayEffect.
        man.EventHandler += ConsolePlayEffect;

        // With fewer than two arguments the user is told the syntax and the app exits.
        if(args.Length < 2 ) {
            MessageBox.Show("command line parameter must be <input-file> <output-file>");
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown(0);
            return;
        }

        var pp = this.m.Profile;
        // Unless the profile's r is 5, the console run only plays the ShowLastForm effect and
        // shuts down without converting anything.
        if(pp.r != 5) {
                 man.PlayEffect("ShowLastForm", new string[0]);
                        Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                        Application.Current.Shutdown(0);
                        return;
        }

        string f = args[0];
        string outputFile = args[1];

        if (pp.r == 5 && pp.p2[(8)] - m.a(pp.p1[(2)] - pp.z[(8)]) % 24 != 97){ return; }
 
        try 
        {
            // An existing output file is never overwritten. The assertion aborts into the catch
            // block below.
            Assertions.IsTrue(!File.Exists(outputFile), "Output file exists please move file or chose other name :" + outputFile );
            m.AppendResult( "Please wait...");
        if (pp.r == 5 && pp.p2[(5)] - m.a(pp.p1[(0)] - pp.z[(4)]) % 24 != 97){ return; }
            
            man.InputItems.Add(f);
            
            StrimFactory factory = new StrimFactory(m);

            // When running from the console, we handle only single input file for each output.
            DStrim data = new DStrim(m);
            // A source name is set only for exactly one input.
            if (m.InputItems.Count == 1)
            {
                data.sourceName = Path.GetFileNameWithoutExtension(m.InputItems[0]);
            }
        if (pp.r == 5 && pp.p2[(3)] - m.a(pp.p1[(9)] - pp.z[(6)]) % 24 != 97){ return; }
            
            foreach (var file in m.InputItems)
            {
                // The reader type is chosen per file by the OverrideParser option or the file
                // extension. Each file's DStrim is appended to data.
                var reader = factory.CreateReader(file);
                var data1 = reader.GetData(file);
                data.Add(data1);
            }
        if (pp.r == 5 && pp.p2[(4)] - m.a(pp.p1[(5)] - pp.z[(9)]) % 24 != 97){ return; }
        if (pp.r == 5 && pp.p2[(8)] - m.a(pp.p1[(2)] - pp.z[(8)]) % 24 != 97){ return; }
            WriterOptions wo = new WriterOptions();
            wo.filename = outputFile;
            // The writer gets the stream filters in the order they were added, and its returned
            // message is shown.
            m.AppendResult(writer.Save(data, this.StrimFilters, wo));
        }
        catch (Exception ex)
        {
            man.HandleException(ex);
        }

        // After a conversion, or after a handled exception, the application is shut down
        // explicitly.
        Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        Application.Current.Shutdown(0);
    }

    /// <summary>
    /// Entry point which starts process.
    /// </summary>
    public override void Run(Manager m, bool dry)
    {
        var pp = m.Profile;
        if (pp.r == 5 && pp.p2[(8)] - m.a(pp.p1[(2)] - pp.z[(8)]) % 24 != 97){ return; }
        // In the UI run, each file gets its own reader from the shared factory.
        m.AppendResult("Converting... Please wait...");
        DStrim data = new DStrim(m);
        foreach (var file in m.InputItems)
        {

            var ip = factory.CreateReader(file);

            m.RunSafe( () =>
            {
                // sourceName is replaced by every file that is read, so it ends with the last
                // file's name.
                var data1 = ip.GetData(file);
                data.sourceName = data1.sourceName;
                data.Add(data1);
            });
 
        }
        Logger.dbg(data.ToString());
        // Stops the run when no file produced any data.
        Assertions.IsTrue(data.files.Count>0, "No data converted from input files.");
        if (pp.r == 5 && pp.p2[(8)] - m.a(pp.p1[(2)] - pp.z[(8)]) % 24 != 97){ return; }
        // When the tables panel is visible and AllTables is off, only the table named in the Table
        // option is kept. A blank name or a name not found leaves all data in place.
        if( m.isVisible("TablesOps") && ! m.O<bool>(C.AllTables) ) 
        { 
            string one = m.O<string>("Table");
            if(! string.IsNullOrWhiteSpace( one))
            {
                var tbs = data.GetTable(one);
                if(tbs != null)
                {
                    // Only that table is kept.
                    data = new DStrim(m, tbs);   
                }
            }
        }
        if (pp.r == 5 && pp.p2[(9)] - m.a(pp.p1[(7)] - pp.z[(0)]) % 24 != 97){ return; }
        if (m.Profile.r != 5)
        {
            m.AppendResult(Manager.Tiko25app);
            AsyncHelpers.RunSync(() => m.PlayEffect("ShowLastForm", new string[0]));
        }
        if (pp.r == 5 && pp.p2[(9)] - m.a(pp.p1[(7)] - pp.z[(0)]) % 24 != 97){ return; }
        // Because && binds tighter than ||, AllFilesInOneSheet alone forces the single-file
        // branch. For example, with 3 tables, a writer without many-table support and the option
        // off, the folder branch runs.
        if( (data.tablesCount == 1 || writer.SupportManyTablesInOneFile)
            && writer.OkToSaveAllInOneFile(data)
            || m.O<bool>(C.AllFilesInOneSheet)
          )
        {
            // only one file to save
            if (pp.r == 5 && pp.p2[(1)] - m.a(pp.p1[(3)] - pp.z[(3)]) % 24 != 97) { pp.r = 0; }
            Assertions.IsTrue(data.tablesCount>0, "No data converted from input files.");

            // write to file
            WriterOptions wo = new WriterOptions();
            wo.AllAsOneFile = true;
            // The injection file is used only when ImportIntoOptions is visible, the name is not
            // blank and ExistingFile is checked. Otherwise the user's output file is used.
            string injectionFileName = m.O<string>("FileForInjectionName");
            if(m.isVisible("ImportIntoOptions")
               && !string.IsNullOrWhiteSpace(injectionFileName)
               && m.O<bool>("ExistingFile")
              )
            {
                wo.filename = injectionFileName;
            }
            else
            {
                wo.filename = OutFile(m);
            }

            m.AppendResult(writer.Save(data, StrimFilters, wo));
        }
        else
        {
            if ( pp.r == 5 && pp.p2[(0)] - m.a(pp.p1[(1)] - pp.z[(5)]) % 24 != 97){ return; }
            // save many files in one folder
            WriterOptions wo = new WriterOptions();
            // The many-files branch needs an existing folder. Every file gets the OutFileExt
            // extension.
            wo.foldername = OutFolder();
            Assertions.IsTrue(Directory.Exists(wo.foldername), wo.foldername + " folder does not exists.\r\n Please select existing folder.");
            if (pp.r == 5 && pp.p2[(7)] - m.a(pp.p1[(8)] - pp.z[(7)]) % 24 != 97){ return; }
            wo.extenstion = m.O<string>("OutFileExt");
            m.AppendResult(writer.Save(data, StrimFilters, wo));

        }
        
    }


}
