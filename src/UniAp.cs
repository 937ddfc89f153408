/*
 * Base for apps configured by a list of IOptionSetter objects. GetViz, GetOps and GetHash each
 * start from the base dictionaries and let every setter adjust them in list order, so later
 * setters override earlier ones. HelpUrl returns the url field, set by the constructor or
 * WithBaseUrl. FileSelected reacts to new inputs by showing the header option for tabular
 * extensions and by parsing inputs to fill the Cols, Tables and CheckCols entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

public class UniAp : BaseAp, IAp
{
    public List<IOptionSetter> ops;
    /// <summary>
    /// The two-argument constructor keeps this default; the other constructor and WithBaseUrl
    /// replace it.
    /// </summary>
    private string url = "http://www.shop.example/p/buy.html#";

    public UniAp(Manager m, string appName, string appUrl, IOptionSetter[] options) : base(m)
    {
        // The options are copied into a new list, so AddOp never touches the caller's array; a
        // null array throws ArgumentNullException.
        ops = new List<IOptionSetter>(options);
        AppName = appName;
        url = appUrl;
    }

    public UniAp(Manager m, string appName) : base(m)
    {
        ops = new List<IOptionSetter>();
        AppName = appName;
    }

    public UniAp AddOp(IOptionSetter op)
    {
        ops.Add(op);
        return this;
    }

    /// <summary>
    /// Prefixes the inherited urlBase to the given fragment and replaces any earlier url.
    /// </summary>
    public UniAp WithBaseUrl(string url)
    {
        this.url = urlBase + url;
        return this;
    }

    public override Dictionary<string, Visibility> GetViz()
    {
        var viz = base.GetViz();

        foreach (var op in ops)
        {
            op.SetViz(viz);
        }

        return viz;
    }

    public override Dictionary<string, object> GetOps()
    {
        var opz = base.GetOps();

        foreach (var op in ops)
        {
            op.SetOps(opz);
        }

        return opz;
    }

    public override Dictionary<string, string> GetHash()
    {
        var hash = base.GetHash();

        foreach (var op in ops)
        {
            op.SetHash(hash);
        }

        return hash;
    }

    public override string HelpUrl
    {
        get { return url; }
    }

    public override void FileSelected(Manager m)
    {
        base.FileSelected(m);

        // The header option is switched on only when it is not already visible and OverrideParser
        // is not "folders"; extensions are lower-cased, so ".CSV" matches, and the loop stops at
        // the first match.
        if (!m.isVisible("FirstRowIsHeader") && m.O<string>("OverrideParser") != "folders")
        {
            foreach (var file in m.InputItems)
            {
                string ext = Path.GetExtension(file).ToLower();
                if (headerRow.Contains(ext))
                {
                    m.Viz["FirstRowIsHeader"] = Visibility.Visible;
                    m.OnPropertyChanged("Opzz", "Viz");
                    break;
                }
            }
        }

        if (m.O<bool>("ReadColumns") || m.O<bool>("SelectColumnOption"))
        {
            var factory = new ParserFactory(m);

            foreach (var file in m.InputItems)
            {
                // Cols is checked before each file; once a file whose first table has rows sets
                // it, later files are skipped whenever RunSafe has already run the delegate.
                if (!m.Opzz.ContainsKey("Cols"))
                {
                    m.RunSafe(delegate
                    {
                        // The parser is chosen from the extension string alone, whereas Run passes
                        // the full path.
                        Dset ds = factory.CreateParser(Path.GetExtension(file)).GetData(file);
                        if (ds.tables.Count > 0 && ds.tables[0].data.Count > 0)
                        {
                            if (m.Opzz.ContainsKey("Cols"))
                                m.Opzz["Cols"] = ds.AllColumns(m.Opzz["Cols"]);
                            else
                                m.Opzz["Cols"] = ds.AllColumns(null);

                            m.OnPropertyChanged("Opzz");
                        }
                    });
                }
            }
        }

        // Tables is overwritten for each file, so with several inputs it ends up holding the last
        // file's table list.
        if (m.isVisible("TablesOps"))
        {
            m.RunSafe(delegate
            {
                foreach (var file in m.InputItems)
                {
                    Dset ds = pf.CreateParser(Path.GetExtension(file)).GetData(file);
                    m.Opzz["Tables"] = ds.AllTables();
                    m.OnPropertyChanged("Opzz");
                }
            });
        }

        // Columns are merged into any existing CheckCols collection; the inherited processed set
        // keeps a file from being parsed again on later calls, and a file is marked even if its
        // parse fails inside RunSafe.
        if (m.O<bool>("ReadCheckCols"))
        {
            var factory = new ParserFactory(m);
            var existing = new ObservableCollectionEx<CheckCols>();

            if (m.Opzz.ContainsKey("CheckCols"))
            {
                existing = (ObservableCollectionEx<CheckCols>)m.Opzz["CheckCols"];
                m.Opzz["CheckCols"] = existing;
            }

            foreach (var file in m.InputItems)
            {
                if (!processed.Contains(file))
                {
                    m.PlayEffect("Status", "Preprocessing :" + file);
                    m.RunSafe(delegate
                    {
                        Dset ds = factory.CreateParser(Path.GetExtension(file)).GetData(file);
                        if (ds.tables.Count > 0 && ds.tables[0].data.Count > 0)
                        {
                            m.Opzz["CheckCols"] = ds.CheckCols(existing, new string[0]);
                            m.OnPropertyChanged("Opzz");
                        }
                    });
                    processed.Add(file);
                }
            }
        }
    }

    /// <summary>
    /// Lower-case extensions, dot included, that make FirstRowIsHeader visible; both .html and .htm
    /// are listed.
    /// </summary>
    public static readonly List<string> headerRow = new List<string>() { ".csv", ".tsv", ".tab", ".xlsx", ".docx", ".html", ".htm" };
}//UniAp
