/*
 * Loads the selected inputs into the data field, runs the filters, and shows the first table in
 * the grid. It stores all table names in the Tables option so ChangeTable can switch tables later.
 * Selecting a file immediately triggers a dry Run. ShowUI adds existing files named on the command
 * line to the inputs before the base class decides whether to show the UI.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using ZenreNex;
using System.Windows;

public class ViewAp : UniAp, IAp
{
    public IWriter writer;
    /// <summary>
    /// Holds the result of the last Run; ChangeTable reads it, so a Run must come first.
    /// </summary>
    public Dset data;

    public ViewAp(Manager m, string appName, string appUrl, IOptionSetter[] options) : base(m, appName, appUrl, options)  {

    }

    public ViewAp Writer(IWriter w)
    {
        this.writer = w;
        return this;
    }

    public override void Run(Manager m, bool dry)
    {
        using (new WaitCursor())
        {

            var c = m.Profile;
            // When r is 5 and the expression is not 97, the run returns before loading; the same
            // guard repeats before filtering.
            if (c.r == 5 && c.p2[8] - m.Norm(c.p1[2] - c.z[8]) % 24 != 97)
                return;

            data = new Dset();
            foreach (var f in m.InputItems)
            {
                var ip = pf.CreateParser(f);
                // Each parse is passed to RunSafe separately; if no file yields a table, the
                // assertion below stops the run.
                m.RunSafe(delegate
                {
                    data.Add(ip.GetData(f));
                });
            }

            Assertions.IsTrue(data.tables.Count > 0, "No data converted from input files.");

            if (c.r == 5 && c.p2[8] - m.Norm(c.p1[2] - c.z[8]) % 24 != 97)
                return;

            foreach (var filter in Filters)
            {
                data = filter.Process(data, dry);

                m.AppendResult(filter.Log());
            }

            // Stored as a deferred query over the current tables list, so it is enumerated only
            // when read.
            var tables = from t in data.tables select t.name;
            m.Opzz["Tables"] = tables;
            // The Table option and the grid default to the first table after filtering, so the
            // filters must leave at least one table or the index throws.
            m.Opzz["Table"] = data.tables[0].name;

            m.GridResult = data.tables[0].data;
            m.CurrentTable = data.tables[0];
            m.OnPropertyChanged("Opzz");
            m.PlayEffect("ShowGridResult");

            m.PlayEffect("Status", " Records total:" + m.CurrentTable.data.Count);

        }
    }

    public override void FileSelected(Manager m)
    {
        m.RunSafe(delegate
        {
            Run(m, true);
        });
    }

    public override Dictionary<string, Visibility> GetViz()
    {
        var viz = base.GetViz();

        viz["DsetView_SelectFileVisible"] = Visibility.Visible;

        return viz;
    }

    public override Window MainWindow()
    {
        return new DSetView();
    }

    public override Dictionary<string, object> GetOps()
    {
        var ops = base.GetOps();
        // Single-file selection only; FirstRowIsHeader defaults to true only when no setter
        // supplied a value.
        ops["MultipleInputSelect"] = false;
        ops["Exports"] = C.ExportsList;

        if (!ops.ContainsKey("FirstRowIsHeader"))
            ops["FirstRowIsHeader"] = true;

        return ops;
    }

    public override Dictionary<string, string> GetHash()
    {
        var hash = base.GetHash();

        hash["PickFileButton"] = $"Select input file";

        return hash;
    }

    public override bool ShowUI(string[] args)
    {
      

        // Paths that do not exist are skipped without any message.
        if (args.Length != 0)
        { 
            foreach(var a in args)
            {
                if (System.IO.File.Exists(a))
                {
                    m.InputItems.Add(a);
                }
            }
        }

        return base.ShowUI(args);
    }

    /// <summary>
    /// The Table option is updated before the lookup, and the table is found by name in the data
    /// from the last Run.
    /// </summary>
    internal void ChangeTable(string val)
    {
        m.RunSafe(delegate
        {
            m.Opzz["Table"] = val;
            var table = data.TableByName(val);

            m.GridResult = table.data;
            m.CurrentTable = table;

            m.PlayEffect("ShowGridResult");

            m.PlayEffect("Status", " Records total:" + table.data.Count);
        });
    }
   
}//ViewAp
