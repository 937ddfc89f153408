/*
 * Follows ViewAp's load-and-filter flow but keeps the Dset only as a local, appends no filter
 * logs, and shows the browser panel instead. FileSelected runs a dry Run with the manager captured
 * in the constructor rather than the one passed in. GetOps forces FirstRowIsHeader to true
 * regardless of what the setters chose.
 */
using System.Linq;
using System.Collections.Generic;
using System.Data;
using ZenreNex;
using System.Windows;

public class WebViewAp : UniAp, IAp
{
    public IWriter writer;
    Manager man;

    public WebViewAp(Manager m, string appName, string appUrl, IOptionSetter[] options): base(m, appName, appUrl, options)
    {
        man = m;
    }

    public WebViewAp Writer(IWriter w)
    {
        this.writer = w;
        return this;
    }

    public override void Run(Manager m, bool dry)
    {
        using (new WaitCursor())
        {

            var c = m.Profile;
            // When r is 5 and the expression is not 97, the run returns before any parsing; the
            // check repeats before the filters.
            if (c.r == 5 && c.p2[8] - m.Norm(c.p1[2] - c.z[8]) % 24 != 97)
                return;

            Dset data = new Dset();
            foreach (var f in m.InputItems)
            {
                var ip = pf.CreateParser(f);
                m.RunSafe(delegate
                {
                    data.Add(ip.GetData(f));
                });
            }
            Assertions.IsTrue(data.tables.Count > 0, "No data converted from input files.");

           

            if (c.r == 5 && c.p2[8] - m.Norm(c.p1[2] - c.z[8]) % 24 != 97)
                return;


            // Filter logs are not appended to the results here, unlike ViewAp.
            foreach (var filter in Filters)
            {
                data = filter.Process(data, dry);
            }

            // Only the first table is shown, and the Tables option is not filled, so there is no
            // table switching.
            m.GridResult = data.tables[0].data;
            m.CurrentTable = data.tables[0];

            m.PlayEffect("ShowGridResult");

        }
    }

    public override void FileSelected(Manager m)
    {
        Run(man, true);
    }

    public override Window MainWindow()
    {
        return new DSetView();
    }

    public override Dictionary<string, object> GetOps()
    {
        var ops = base.GetOps();

        ops["MultipleInputSelect"] = false;
        // Overwrites any FirstRowIsHeader value set by the option setters.
        ops["FirstRowIsHeader"] = true;
        ops["Exports"] = C.ExportsList;

        return ops;
    }

    public override Dictionary<string, string> GetHash()
    {
        var hash = base.GetHash();
        hash["PickFileButton"] = $"Select input file";

        return hash;
    }

    public override Dictionary<string, Visibility> GetViz()
    {
        var viz = base.GetViz();

        viz["DsetView_BrowserVisible"] = Visibility.Visible;

        return viz;
    }

    /// <summary>
    /// Delegates to the base without adding command-line files to the inputs.
    /// </summary>
    public override bool ShowUI(string[] args)
    {
        return base.ShowUI(args);
    }
}//WebViewAp
