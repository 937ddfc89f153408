/*
 * Reads every input file through a parser into one Dset, optionally narrows it to a single table,
 * runs each filter in order, and hands the result to the builder. The GUI path passes the result
 * to RunDSetBuilderWithUnlockPromptOnSave, and the console path calls Transform and writes the
 * text with WriteTextFile. The two-argument constructor leaves the builder unset, so Builder must
 * be called before Run or RunConsole. ShowUI picks between the two paths from the argument count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

public class ApUnlockToSaveText : UniAp, IAp
{
    /// <summary>
    /// Builder that turns the final Dset into output text; it stays null until the five-argument
    /// constructor or Builder sets it.
    /// </summary>
    internal IDSetBuilder dsetBuilder;

        public ApUnlockToSaveText(Manager m, string appName, string appUrl, IOptionSetter[] options, IDSetBuilder builder) : base(m, appName, appUrl, options)
        {
        dsetBuilder = builder;
        }

        public ApUnlockToSaveText(Manager m, string appName)  : base(m, appName)
    {
    }

    /// <summary>
    /// Returns this so it can be chained after construction, and replaces any builder given to the
    /// constructor.
    /// </summary>
    public ApUnlockToSaveText Builder(IDSetBuilder w)
    {
        this.dsetBuilder = w;
        return this;
    }

    public override void Run(Manager m, bool dry)
    {
        // Run needs at least one input; with none, the assertion fails before any parsing.
        Assertions.IsTrue(m.InputItems.Count > 0, "Please select at least one input files.");

        var factory = new ParserFactory(m);

        Dset data = new Dset();

        // The source name is set only for a single input, for example "C:\in\sales.csv" gives
        // "sales"; a merged Dset from several files keeps its default name.
        if (m.InputItems.Count == 1)
            data.sourceName = Path.GetFileNameWithoutExtension(m.InputItems[0]);

        // The factory picks a parser for each file separately, and tables are appended in input
        // order.
        foreach (var f in m.InputItems)
        {
            var parser = factory.CreateParser(f);
            data.Add(parser.GetData(f));
        }

        // Narrowing happens only when the TablesOps panel is visible and AllTables is off; a blank
        // name or a name that GetTable does not find leaves every table in place.
        if (m.isVisible("TablesOps") && !m.O<bool>(C.AllTables))
        {
            string table = m.O<string>("Table");
            if (!string.IsNullOrWhiteSpace(table))
            {
                Tbl t = data.GetTable(table);
                if (t != null)
                    data = new Dset(t);
            }
        }


        // Each filter receives the previous filter's output, and its log is appended to the
        // results after it runs.
        foreach (var filter in Filters)
        {
            data = filter.Process(data, dry);
            m.AppendResult(filter.Log());
        }
        
        RunDSetBuilderWithUnlockPromptOnSave(dsetBuilder, data, dry);
    }

    public override Dictionary<string, Visibility> GetViz()
    {
        var viz = base.GetViz();

        viz["SaveResultOp"] = Visibility.Visible;
        viz["AnalyzeOp"] = Visibility.Visible;


        viz["RunButton"] = Visibility.Collapsed;


        return viz;
    }

    /// <summary>
    /// With no arguments the UI is shown; any argument returns false, so RunConsole handles the
    /// call.
    /// </summary>
    public override bool ShowUI(string[] args)
    {
        bool show = false;
        if (args.Length == 0)
            return true;

        return show;
    }

    public override void RunConsole(string[] args)
    {

        var man = Manager.getInstance();
        man.EventHandler += ConsolePlayEffect;


        // With fewer than two arguments a message box is shown, but execution continues to the
        // profile check and then the later argument check, which shuts the application down.
        if (args.Length < 2)
        {
            System.Windows.MessageBox.Show("command line parameter must be <input-file> <output-file>");
        }


        // When the profile's r is not 5, the last form is shown and the application shuts down
        // without converting anything.
        var c = m.Profile;
        if (c.r != 5)
        {
            man.PlayEffect("ShowLastForm");

            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            System.Windows.Application.Current.Shutdown(0);
            return;
        }

        if (args.Length < 2)
        {
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            System.Windows.Application.Current.Shutdown(0);
            return;
        }

        var i = args[0];
        var o = args[1];

        try
        {
            // When r is 5 and this expression is not 97, the method returns at once; that leaves
            // before the shutdown calls at the end, and the same guard pattern repeats before each
            // later step.
            if (c.r == 5 && c.p2[8] - m.Norm(c.p1[2] - c.z[8]) % 24 != 97)
                return;
            // An existing output file is never overwritten; the assertion stops the conversion,
            // and the catch below handles it.
            Assertions.IsTrue(!File.Exists(o), "Output file exists please move file or chose other name :" + o);

            man.InputItems.Add(i);

            var factory = new ParserFactory(m);

            Dset data = new Dset();

            if (c.r == 5 && c.p2[9] - m.Norm(c.p1[7] - c.z[0]) % 24 != 97)
                return;
            if (m.InputItems.Count == 1)
                data.sourceName = Path.GetFileNameWithoutExtension(m.InputItems[0]);

            if (c.r == 5 && c.p2[0] - m.Norm(c.p1[1] - c.z[5]) % 24 != 97)
                return;

            foreach (var f in m.InputItems)
            {
                var parser = factory.CreateParser(f);

                data.Add(parser.GetData(f));
            }

            if (c.r == 5 && c.p2[6] - m.Norm(c.p1[6] - c.z[2]) % 24 != 97)
                return;

            foreach (var filter in Filters)
            {
                // The console path always runs filters with dry set to false.
                data = filter.Process(data, false);
                m.AppendResult(filter.Log());
            }

            if (c.r == 5 && c.p2[7] - m.Norm(c.p1[8] - c.z[7]) % 24 != 97)
                return;

            // The builder must be set by this point, because its Transform produces the text
            // written to the output path.
            string converted = dsetBuilder.Transform(data, false);

            WriteTextFile(o, converted, m);
        }
        catch (Exception ex)
        {
            // Any exception from parsing, filtering or writing goes to HandleException, and
            // execution then falls through to the shutdown.
            man.HandleException(ex);
        }

        System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        System.Windows.Application.Current.Shutdown(0);
    }
}/* ApUnlockToSaveText  */
