/*
 * Turns parsed input files into Word documents. WordBuilder parses every input item and, when
 * exactly one data set results, writes one .docx to the chosen output file; otherwise it writes
 * one file per set into the output folder. DbfToWord supplies the dbf filter, the docx output and
 * multi-select options, and its RunAsync forwards to that Run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

/// <summary>
/// convert dbf to word
/// </summary>
public class WordBuilder : BaseAp{


    public WordBuilder(Manager man) : base(man)
    {
    }

    public async System.Threading.Tasks.Task Run(Manager m)
    {
        List<Dset> data = new List<Dset>();
        foreach (var file in m.InputItems)
        {
            IParser ip = pf.CreateParser(file);
            // RunSafe wraps each parse. If no file adds a set, the count check below stops the
            // run.
            m.RunSafe(() => data.Add(ip.GetData(file)));
        }
        Assertions.IsTrue(data.Count > 0, "No data converted from input files.");

        // For example, three dbf files that each parse give three sets and take the folder branch,
        // while one file gives one set and uses the output file path.
        var oneSet = data.Count == 1;

        WordZipWriter wzw = new WordZipWriter(m);

        // When Profile.r is not 5, the Tiko25app text is appended to the result log before
        // anything is written.
        if (m.Profile.r != 5)
        {
            m.AppendResult(Manager.Tiko25app);
        }

        if (oneSet)
        {
            var fn = OutFile(m);
            await wzw.CreateWordFile(fn, data[0]);
            m.ShowResult("Saved into " + fn);
        }
        else
        {
            var folder = OutFolder();
            // Multiple sets need an output folder, and this check fails with the message when none
            // is chosen.
            Assertions.AllNonEmptyString(folder, "Please select output folder for result files.");


            foreach (var ds in data)
            {
                // The file name returned for each set is logged as soon as that set is written.
                m.AppendResult(await wzw.CreateWordFileIntoFolder(folder, ds) + " created.");
            }

        }

    }

}

public class DbfToWord : WordBuilder, IAp
{

    public DbfToWord(Manager m) : base(m)
	{
	}

    public override string  AppName { get { return A.DbfToWord; } }


    public override Dictionary<string, Visibility> GetViz()
    {
        return base.GetViz();
    }

    public override Dictionary<string, object> GetOps()
    {
        var ops = base.GetOps();

        ops["FileType"] =  "Dbf file (*.dbf)|*.dbf";
        ops["OutFile"] = "Word Document (*.docx)|*.docx";
        ops["OutFileExt"] = ".docx" ;
        ops["Table"] ="";
        ops["Tables"]= new List<string>();
        ops["MultipleInputSelect"] = true;
     
        return ops;
    }

    public override Dictionary<string, string> GetHash()
    {
        var hash = base.GetHash();
        hash["PickFile"] = $"Select input Dbf file:";
        return hash;
    }


    public override async System.Threading.Tasks.Task RunAsync(Manager m, bool dry)
    {
            await Run(m);      
     }

    public override string HelpUrl => "http://www.converter-guides.example/2018/11/convert-dbf-dbase-file-to-word-table.html";
}
