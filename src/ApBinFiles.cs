using System;
using System.IO;
using System.Windows;
/// <summary>
/// A specialized genirc ap for all binary operations on one file.
/// Binary file cannot be combined and must be processed by separate command
/// to multiple output file results on file from multiple selected files.
/// </summary>
public class ApBinFiles : UniAp
{
    IBinWriter binWriter;

    public ApBinFiles(Manager m, string appName, string appUrl, IOptionSetter[] options, IBinWriter binWriter)
        : base(m, appName, appUrl, options)
    {

        this.binWriter = binWriter;
    }

    /// <summary>
    /// Lets the writer see the first selected file as soon as the selection changes. Errors are
    /// handled by RunSafe.
    /// </summary>
    public override void FileSelected(Manager m)
    {
        base.FileSelected(m);
        m.RunSafe(() =>
        {
            // An empty selection is skipped, so InputItems[0] is never read on an empty list.
            if (m.InputItems.Count > 0)
            {
                binWriter.SelectedFile(m.InputItems[0]);
            }
        });
    }

    /// <summary>
    /// Entry point which starts process.
    /// </summary>
    public override void Run(Manager m, bool dry)
    {
        m.Result = "";
        cProfile pp = m.Profile;

      
        if (pp.r == 5 && pp.p2[(9)] - m.a(pp.p1[(7)] - pp.z[(0)]) % 24 != 97)
        {
            return;
        }
        if (m.Profile.r != 5)
        {
            m.AppendResult(Manager.Tiko25app);
            AsyncHelpers.RunSync(() => m.PlayEffect("ShowLastForm", new string[0]));
        }
        if (pp.r == 5 && pp.p2[(9)] - m.a(pp.p1[(7)] - pp.z[(0)]) % 24 != 97)
        {
            return;
        }
        if (m.Profile.r != 5)
        {
            m.AppendResult(C.WatermarkResult);
        }

        // for many files to save
        string outFolder = "";

        // An output folder is always required here, because each binary input produces its own
        // output files.
        outFolder = OutFolder();
        Assertions.NonEmptyString(outFolder, "Please select output folder for result files.");
        Assertions.IsTrue(Directory.Exists(outFolder), outFolder + " folder does not exists.\r\n Please select existing folder.");

        m.AppendResult("\r\nPlease wait...");
        // Files are processed one by one into the folder. A failing file is reported and the rest
        // still run.
        foreach (var f in m.InputItems)
        {
            ProcessFile(f, outFolder);
        }
    }

    /// <summary>
    /// The returned FileSet is always empty; the outputs are written by the writer itself.
    /// </summary>
    FileSet ProcessFile(string f, string outFolder)
    {
        FileSet results = new FileSet();
        
        try 
        {
            binWriter.ProcessFile(f, outFolder);
        }
        catch (Exception ex)
        {
            m.HandleException(ex);
        }

        return results;
    }

}
