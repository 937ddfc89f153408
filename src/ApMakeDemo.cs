/*
 * Runs an IRunnable over the input files and shows or saves the FileSet it returns. Run first
 * appends the Manager.Tiko25app text unless the profile's r is 5. It then gathers results per
 * input file, or from one call with a null file when AllFilesInOneShot is set. The dry flag is
 * passed through to the runnable. Without a dry run, one entry is written to OutFile and several
 * are written into a chosen folder. GetViz collapses the save and analyze controls and shows the
 * run button.
 */
using System;
using System.IO;

/// <summary>
/// Permforms an generic file transformarion.
/// Reads a file, processes file and save results.
/// </summary>
public class ApMakeDemo : UniAp
{

    Manager m;
    IRunnable runnable;
    public ApMakeDemo(Manager m, string appName, string appUrl, IOptionSetter[] options, IRunnable runnable)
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
        
        if (m.Profile.r != 5)
        {
            m.AppendResult(Manager.Tiko25app);
        }
        
        Gen g = new Gen();
        // Suffix for many-file output. For example, a tag "v2" with OutFileExt ".txt" makes entry
        // "report" become "report_v2.txt".
        string outFileExt = "_" + g.tag + m.O<string>("OutFileExt");

        FileSet fset = new FileSet();
        if (m.O<bool>("AllFilesInOneShot"))
        {
            // With AllFilesInOneShot the runnable gets a null file and produces the whole set in a
            // single call.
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
        // The output folder is asked for and checked only when several entries will be written for
        // real, so dry runs never prompt for it.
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
                    // Unlike the body-only writes in the sibling apps, the whole FileSet entry is
                    // handed to WriteToFile here.
                    bf.WriteToFile(outFile, f);
                    m.AppendResult("\r\n Saved into " + outFile);
                }
                else
                {
                    // many files
                    bf.WriteToFile(outFolder + "\\" + f.name + outFileExt, f);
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
            // The runnable's own result is returned. If it throws, the exception goes to the
            // manager and an empty new FileSet is returned instead, so the remaining inputs are
            // still processed.
            return runnable.Run(dry, f);
        }
        catch (Exception ex)
        {
            m.HandleException(ex);
        }

        return results;
    }

    /// <summary>
    /// The Run button stays visible here, while the save and analyze operations are collapsed.
    /// </summary>
    public override System.Collections.Generic.Dictionary<string, System.Windows.Visibility> GetViz()
    {
        var r = base.GetViz();
        r["SaveResultOp"]=System.Windows.Visibility.Collapsed;
        r["AnalyzeOp"]=System.Windows.Visibility.Collapsed;
        r["RunButton"]=System.Windows.Visibility.Visible;
        return r;
    }

}
