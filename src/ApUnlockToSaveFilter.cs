/*
 * Parses every input file into one Dset, runs the inherited filters over it in order and, unless
 * it is a dry run, saves it through the builder with the unlock prompt. A dry run only shows each
 * filter's log. GetHash adds an Analyze entry to the base entries.
 */
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Generic ui Ap that runs the filters on data and saves it after unlocking.
/// </summary>
public class ApUnlockToSaveFilter : ApUnlockToSaveText
{

    /// <summary>
    /// Passes all arguments, the dataset builder included, to the ApUnlockToSaveText base.
    /// </summary>
    public ApUnlockToSaveFilter(Manager m, string appName, string appUrl, IOptionSetter[] options, IDSetBuilder builder)
        : base( m,  appName,  appUrl,  options,  builder)
    {}

    public ApUnlockToSaveFilter(Manager m, string appName) : base( m,  appName) {}

    /// <summary>
    /// Entry point which starts process.
    /// </summary>
    public override void Run(Manager m, bool dry)
    {
        m.Result = "";

        // At least one input file is required before any parsing starts.
        Assertions.IsTrue(m.InputItems.Count > 0, "Please select at least one input files.");
        var pf = new ParserFactory(m);

        Dset data = new Dset();
        if (m.InputItems.Count == 1)
        {
            // The source name is taken from the file name only when there is a single input.
            data.sourceName = Path.GetFileNameWithoutExtension(m.InputItems[0]);
        }
        foreach (var file in m.InputItems)
        {
            var parser = pf.CreateParser(file);
            // this is where it happens
            var data1 = parser.GetData(file);
            data.Add(data1);
        }
        
        // Each filter gets the previous filter's output, so their order matters. Its log is
        // appended after it runs.
        foreach (var filter in Filters)
        {
            data = filter.Process(data, dry);
            m.AppendResult(filter.Log());
        }

        // A dry run stops after the filter logs and writes nothing.
        if(!dry)
        {   
            this.RunDSetBuilderWithUnlockPromptOnSave(dsetBuilder, data, dry);
        }
        
    }

    public override Dictionary<string, string> GetHash()
    {
        var result = base.GetHash();
        result["Analyze"]= "Analyze";
        return result;
    }

}
