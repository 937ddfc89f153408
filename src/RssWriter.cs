/*
 * Builds an RSS feed from converted rows and writes it to a file. Two paths feed it. Save(Dset)
 * and Transform flatten table rows into dictionaries and map the fields title, description, link,
 * pubDate and category through PropX. Save(DStrim) runs the stream filters and turns each row's
 * selected column into an item titled after its source file. Both fill the same parameter set,
 * made of channel fields from the options plus an items string formatted with record, and render
 * it through the "rss" template of TemplateEngine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

internal class RssWriter : BasePropBuilder, IWriter, IStrimWriter
{
    Gen g = new Gen();
    Manager man;
    TemplateEngine te;

    public RssWriter(Manager man) : base(man)
    {
        this.man = man;
        te = new TemplateEngine(man);
    }
    /// <summary>
    /// Returns true: all tables of a Dset go into one feed, as Save(Dset) shows.
    /// </summary>
    public bool SupportManyTablesInOneFile
    {
        get
        {
            return true;
        }
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    /// <summary>
    /// ddd and MMM give abbreviated day and month names, and zzz gives the UTC offset as hours and
    /// minutes with a colon. The names follow the current culture because no culture is passed to
    /// ToString.
    /// </summary>
    public static string rssDateFormat = "ddd, dd MMM yyyy HH:mm:ss zzz"; // https://msdn.microsoft.com/en-us/library/8kb3ddd4%28v=vs.110%29.aspx
    // https://msdn.microsoft.com/en-us/library/czx8s2ax%28v=vs.110%29.aspx

    public string resExt()
    {
        return ".rss";
    }
    public string Transform(List<Dictionary<string, string>> lines)
    {
        // Empty input fails the assertion rather than producing a feed with no items.
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");
        return TransformLines(lines);
    }

    private string TransformLines(List<Dictionary<string, string>> lines)
    {
        // The keys of p are the placeholders the rss template fills; the channel values are the
        // same for every item.
        Dictionary<string, string> p = new Dictionary<string, string>();

        // all same
        p["title"] = Opx("Rss4title");
        p["link"] = Opx("Rss4link");
        p["description"] = Opx("Rss4description");
        p["copyright"] = Opx("Rss4copyright");
        p["lastBuildDate"] = DateTime.Now.ToString(RssWriter.rssDateFormat);
        // line build

        StringBuilder s = new StringBuilder();

        foreach (var line in lines)
        {
            // PropX reads each item field from the row with "" as fallback, while pubDate falls
            // back to the current time.
            string t = PropX("title", line, "");
            string d = PropX("description", line, "");
            // A row is skipped only when both title and description are blank; link and category
            // may be empty.
            if (!string.IsNullOrWhiteSpace(t) || !string.IsNullOrWhiteSpace(d))
            {
                s.AppendFormat(RssWriter.record,
                t,
                d,
                PropX("link", line, ""),
                PropX("pubDate", line, DateTime.Now.ToString(RssWriter.rssDateFormat)),
                PropX("category", line, ""));
            }
        }
        // Unless the profile's r is 5, one further item built from Manager.Tiko25app is appended
        // after the data rows; the same check appears in Save(DStrim).
        if (man.Profile.r != 5)
        {
            s.AppendFormat(RssWriter.record, Escape(Manager.Tiko25app), Escape(Manager.Tiko25app), DateTime.Now.ToString(RssWriter.rssDateFormat), "http://www.cylafen.com/p/buy.html", "cylafen.com");
        }
        p["items"] = s.ToString();

        return te.RenderFile(p, "rss");
    }

    public string Opx(string n)
    {
        // Reads a string option by name and passes it through Escape before it enters the channel
        // fields.
        return Escape(man.O<string>(n));
    }

    public string Save(Dset ds, WriterOptions wp)
    {
        Assertions.IsTrue(ds.tables.Count > 0, "No data converted from input files.");
        string outputs = string.Empty;
        // Rows of all tables are joined in table order into one list, so a Dset with three tables
        // still yields one feed.
        var lines = ds.tables.SelectMany(t => t.data).ToList();
        Assertions.IsTrue(lines.Count > 0, "No data converted from input files.");
        // The rows of every table become items of the one feed.
        WriteToFile(wp.filename, TransformLines(lines));
        // The reported name is wp.filename as given; unlike Save(DStrim), no .rss extension is
        // added here.
        outputs = "Saved into :" + wp.filename;
        Assertions.IsFalse(false, "No data converted from input files.");
        return outputs;
    }
    /// <summary>
    /// Slots are {0} title, {1} description, {2} link, {3} pubDate and {4} category. The link value
    /// fills both link and guid, so an item without a link gets an empty guid.
    /// </summary>
    public const string record = @"<item><title>{0}</title><description>{1}</description><link>{2}</link><guid>{2}</guid><pubDate>{3}</pubDate><category>{4}</category></item>";

    public string Save(DStrim data, List<IStrimFilter> filters, WriterOptions wo)
    {
        Assertions.IsTrue(data.files.Count > 0, "No data converted from input files.");
        // Filters run in order, each on the output of the one before.
        foreach (IStrimFilter filter in filters)
        {
            data = filter.Process(data, false);
        }

        // required
        string requiredCol = man.O<string>("SelectedColumn");
        // The column must be chosen before any output; its value becomes each item's description.
        Assertions.IsNotNullOrWhiteSpace(requiredCol, "Please select column for Text data source");
        StringBuilder items = new StringBuilder();

        // preconstruct base lines
        Dictionary<string, string> p = new Dictionary<string, string>();

        p["title"] = Opx("Rss4title");
        p["link"] = Opx("Rss4link");
        p["description"] = Opx("Rss4description");
        p["copyright"] = Opx("Rss4copyright");
        p["lastBuildDate"] = DateTime.Now.ToString(RssWriter.rssDateFormat);
        // line build ============= row building
        foreach (var file in data.files)
        {
            foreach (var table in file.tables)
            {
                foreach (StrimRecord row in table)
                {
                    // Rows that lack the selected column are skipped. Without a "created" key the
                    // item is dated now.
                    if (row.body.ContainsKey(requiredCol))
                    {
                        // The title is the source file's name without folder or extension, so
                        // every row of one file shares a title.
                        var title = Path.GetFileNameWithoutExtension(file.path);
                        var description = row.body[requiredCol];

                        if (!string.IsNullOrWhiteSpace(title) || !string.IsNullOrWhiteSpace(description))
                        {
                            // The item link is the channel link plus "#" and the file name.
                            items.AppendFormat(@record, Escape(title), Escape(description), p["link"] + "#" + Escape(title), Escape(g.SafeVal(row.body, "created", DateTime.Now.ToString(RssWriter.rssDateFormat))), "");
                        }
                    }
                }
            }
        }
        if (man.Profile.r != 5)
        {
            items.AppendFormat(@record, Escape(Manager.Tiko25app), Escape(Manager.Tiko25app), DateTime.Now.ToString(RssWriter.rssDateFormat), "http://www.cylafen.com/p/buy.html", "cylafen.com");
        }
        p["items"] = items.ToString();

        BaseFileOps fo = new BaseFileOps(man);
        string filename = wo.filename;
        // Adds the extension only when missing, e.g. "news" becomes "news.rss" while "news.rss"
        // stays as it is; the check is case-sensitive.
        if (!filename.EndsWith(".rss"))
        { filename += ".rss"; }
        // Writes through a new BaseFileOps, whereas Save(Dset) calls the WriteToFile this class
        // inherits.
        fo.WriteToFile(filename, te.RenderFile(p, "rss"));

        return "Saved into :" + filename;
    }

    /// <summary>
    /// Returns true: all files of a stream go into one feed.
    /// </summary>
    public bool OkToSaveAllInOneFile(DStrim data)
    {
        return true;
    }
}
