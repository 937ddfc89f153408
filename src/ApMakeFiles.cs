/*
 * Builds output files through an IRunnable and either prints them (dry run) or saves them. Run
 * calls ProcessFile once per input file, or once with a null file when AllFilesInOneShot is set,
 * passing the dry flag through. It merges the returned FileSets. A single entry is saved to the
 * user's output file. Several entries go into an existing folder as name plus suffix. Runnable
 * exceptions are handed to the manager, and processing continues with an empty set.
 */
using System;
using System.IO;
/// <summary>
/// A generic ui Ap for saving on DataSet as a zip folder holding csv or other txt type files.
/// </summary>
public class ApMakeFiles : UniAp
{

    Manager m;
    IRunnable runnable;
    public ApMakeFiles(Manager m, string appName, string appUrl, IOptionSetter[] options, IRunnable runnable)
        : base(m, appName, appUrl, options)
    {
        this.m=m;
        this.runnable=runnable;
    }

    /// <summary>
    /// Entry point which starts process.
    /// </summary>
    public override void Run(Manager m, bool dry)
    {
        
        m.Result = "";
        
        Gen g = new Gen();
        // Per-entry suffix: an underscore, the Gen tag and the OutFileExt option. For example, tag
        // "v2" and ".csv" give "name_v2.csv".
        string outFileExt = "_" + g.tag + m.O<string>("OutFileExt");

        FileSet fset = new FileSet();
        if (m.O<bool>("AllFilesInOneShot"))
        {
            fset.Add(ProcessFile(dry, null));
        }
        else
        {
            foreach (var f in m.InputItems)
            {
                 fset.Add(ProcessFile(dry, f));
            }
        }
        
        // for many files to save
        string outFolder = "";
        // Folder selection and its existence check happen only for real runs with more than one
        // entry.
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
                // With one entry the dry output is the body alone. With several, each body is
                // preceded by the file name it would get.
                if (fset.files.Count > 1)
                {
                    m.AppendResult(f.name + outFileExt);
                }
                m.AppendResult(f.body);
            }
            else
            {

                BaseFileOps bf = new BaseFileOps();
                if (fset.files.Count == 1)
                {
                    // only one file
                    string outFile = OutFile(m);
                    // Only the body text is written. The single entry's own name is not used
                    // because OutFile gives the full path.
                    bf.WriteToFile(outFile, f.body );
                    m.AppendResult("\r\n Saved into " + outFile);
                }
                else
                {
                    // many files
                    bf.WriteToFile(outFolder,f.name + outFileExt, f.body);
                    m.AppendResult(string.Format("\r\nCreated {0}\\{1}{2}", outFolder, f.name, outFileExt));
                }
                
                }
        }
    }

    /// <summary>
    /// Calls the selected method to process file or more files.
    /// </summary>
    FileSet ProcessFile(bool dry, string f)
    {
        FileSet results = new FileSet();
        
        try 
        {
            // An exception from the runnable is reported through m.HandleException, and the empty
            // results set is returned.
            return runnable.Run(dry, f);
        }
        catch (Exception ex)
        {
            m.HandleException(ex);
        }

        return results;
    }

    /// <summary>
    /// Shows the save and analyze operations and hides the Run button.
    /// </summary>
    public override System.Collections.Generic.Dictionary<string, System.Windows.Visibility> GetViz()
    {
        var r = base.GetViz();
        r["SaveResultOp"]=System.Windows.Visibility.Visible;
        r["AnalyzeOp"]=System.Windows.Visibility.Visible;
        r["RunButton"]=System.Windows.Visibility.Hidden;
        return r;
    }

}
