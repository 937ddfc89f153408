/*
 * Converts the input files with a text converter, then either shows the results in the result pane
 * (dry run) or writes them to disk. Run collects one FileSet per input from ProcessFile, or a
 * single set from one call with a null file name when AllFilesInOneShot is on, and merges them
 * into fset. One result entry goes to the path from OutFile. Several entries go into a chosen
 * folder, each named after its entry plus a suffix. GetViz then shows the save and analyze
 * controls and hides the run button.
 */
using System;
using System.IO;
/// <summary>
/// A generic Ap for performing custome processing on file.
/// </summary>
public class ApCustomFileProc : UniAp
{

    Manager m;
    ITextConvert converter;
    
    public ApCustomFileProc(Manager m, string appName, string appUrl, IOptionSetter[] options, ITextConvert converter)
        : base(m, appName, appUrl, options)
    {
        this.m=m;
        this.converter=converter;
    }

    public override void Run(Manager m, bool dry)
    {

        m.Result = "";
        
        Gen g = new Gen();
        // Suffix appended to every output name in the many-files case. For example, a tag of "v2"
        // and an OutFileExt of ".csv" turn entry "a" into "a_v2.csv".
        string outFileExt = "_" + g.tag + m.O<string>("OutFileExt");

        FileSet fset = new FileSet();
        if (m.O<bool>("AllFilesInOneShot"))
        {
            // The null file name leaves it to the converter to decide what to read when all inputs
            // are handled in one call.
            fset.Add(ProcessFile(null));
        }
        else
        {
            foreach (var f in m.InputItems)
            {
                FileSet fs = ProcessFile(f);
                fset.Add(fs);
            }
        }
        
        // for many files to save
        string outFolder = "";
        // A folder is only needed when there are several entries and files will really be written.
        // The assertions stop the run before anything is written.
        if (fset.files.Count > 1 && !dry)
        {
            outFolder = OutFolder();
            Assertions.NonEmptyString(outFolder, "Please select output folder for result files.");
            Assertions.IsTrue(Directory.Exists(outFolder), outFolder + " folder does not exists.\r\n Please select existing folder.");
        }

        foreach (var f in fset.files)
        {
            if (dry)
            {
                // Entry names are printed only when there are several results, so a single dry
                // result shows just its body.
                if (fset.files.Count > 1)
                {
                    m.AppendResult(f.name + outFileExt);
                }
                m.AppendResult(f.body);
            }
            else
            {

                BaseFileOps bf = new BaseFileOps();
                // A lone result ignores its entry name and suffix and is written to the user's
                // chosen output file.
                if (fset.files.Count == 1)
                {
                    // only one file
                    string outFile = OutFile(m);
                    bf.WriteToFile(outFile, f.body );
                    m.AppendResult("\r\n Saved into " + outFile);
                }
                else
                {
                    // many files
                    bf.WriteToFile(outFolder, f.name + outFileExt, f.body);
                    m.AppendResult(string.Format("\r\nCreated {0}\\{1}{2}", outFolder, f.name, outFileExt));
                }
                
                }
        }
    }


    
    FileSet ProcessFile(string f)
    {
        FileSet results = new FileSet();
        
        try 
        {
            // On success the converter's set is returned as is. On an exception the manager
            // handles it and the new FileSet below is returned, so the Run loop goes on with the
            // next file.
            return converter.Convert(f);
        }
        catch (Exception ex)
        {
            m.HandleException(ex);
        }

        return results;
    }


    public override System.Collections.Generic.Dictionary<string, System.Windows.Visibility> GetViz()
    {
        var r = base.GetViz();
        r["SaveResultOp"]=System.Windows.Visibility.Visible;
        r["AnalyzeOp"]=System.Windows.Visibility.Visible;
        r["RunButton"]=System.Windows.Visibility.Hidden;
        return r;
    }

}
