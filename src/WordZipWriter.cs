using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Builds a .docx the way ZipWriter builds an .xlsx: hand-built XML parts written into a zip. Every
/// table of the Dset becomes a heading with the table name and a Word table whose first row holds
/// the column names.
/// </summary>
public class WordZipWriter : BaseFileOps, IWriter
{
    public const string contentTypes = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>";
    public const string rels = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>";
    public const string docHead = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>";
    public const string docEnd = "<w:sectPr><w:pgSz w:w=\"11906\" w:h=\"16838\"/><w:pgMar w:top=\"1440\" w:right=\"1440\" w:bottom=\"1440\" w:left=\"1440\" w:header=\"708\" w:footer=\"708\" w:gutter=\"0\"/></w:sectPr></w:body></w:document>";
    // table name
    public const string TITLE = "<w:p><w:r><w:rPr><w:b/><w:sz w:val=\"28\"/></w:rPr><w:t xml:space=\"preserve\">{0}</w:t></w:r></w:p>";
    public const string TBL = "<w:tbl><w:tblPr><w:tblW w:w=\"5000\" w:type=\"pct\"/><w:tblBorders><w:top w:val=\"single\" w:sz=\"4\"/><w:left w:val=\"single\" w:sz=\"4\"/><w:bottom w:val=\"single\" w:sz=\"4\"/><w:right w:val=\"single\" w:sz=\"4\"/><w:insideH w:val=\"single\" w:sz=\"4\"/><w:insideV w:val=\"single\" w:sz=\"4\"/></w:tblBorders></w:tblPr>";
    // header cell, value cell
    public const string TH = "<w:tc><w:p><w:r><w:rPr><w:b/></w:rPr><w:t xml:space=\"preserve\">{0}</w:t></w:r></w:p></w:tc>";
    public const string TD = "<w:tc><w:p><w:r><w:t xml:space=\"preserve\">{0}</w:t></w:r></w:p></w:tc>";

    public WordZipWriter(Manager m) : base(m)
    {
    }

    public bool SupportManyTablesInOneFile
    {
        get { return true; }
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    /// <summary>All tables of the Dset into one new .docx; an existing file is replaced.</summary>
    public async Task CreateWordFile(string file, Dset ds)
    {
        Assertions.IsTrue(ds.TotalCount > 0, "No data converted from input files.");
        string document = CreateDocument(ds);
        using (var stream = new FileStream(file, FileMode.Create, FileAccess.ReadWrite))
        using (var z = new ZipArchive(stream, ZipArchiveMode.Update))
        {
            await WriteSingleFileIntoZip(contentTypes, z, "[Content_Types].xml");
            await WriteSingleFileIntoZip(rels, z, "_rels/.rels");
            await WriteSingleFileIntoZip(document, z, "word/document.xml");
        }
    }

    /// <summary>
    /// The file is named after the Dset's source and the tag, e.g. "out\\Orders_" plus the tag plus
    /// ".docx"; returns that name.
    /// </summary>
    public async Task<string> CreateWordFileIntoFolder(string folder, Dset ds)
    {
        var filename = string.Format("{0}\\{1}_{2}.docx", folder, ds.sourceName, g.tag);
        await CreateWordFile(filename, ds);
        return filename;
    }

    /// <summary>
    /// Each table's columns are made equal for its rows first, so the header row of the first row's
    /// keys lines up with every row. A table without rows gets its heading only.
    /// </summary>
    private string CreateDocument(Dset ds)
    {
        StringBuilder sb = new StringBuilder(docHead);
        foreach (var t in ds.tables)
        {
            sb.AppendFormat(TITLE, Escape(t.name ?? string.Empty));
            if (t.data.Count == 0)
            {
                continue;
            }
            g.NormalizeColumnsAmountForEveryRow(t);
            sb.Append(TBL);
            sb.Append("<w:tblGrid>");
            foreach (var key in t.data[0].Keys)
            {
                sb.Append("<w:gridCol/>");
            }
            sb.Append("</w:tblGrid><w:tr>");
            foreach (var key in t.data[0].Keys)
            {
                sb.AppendFormat(TH, Escape(key));
            }
            sb.Append("</w:tr>");
            foreach (var row in t.data)
            {
                sb.Append("<w:tr>");
                foreach (var value in row.Values)
                {
                    sb.AppendFormat(TD, Escape(value ?? string.Empty));
                }
                sb.Append("</w:tr>");
            }
            sb.Append("</w:tbl>");
            // Word needs a paragraph between two tables, or it joins them.
            sb.Append("<w:p/>");
        }
        sb.Append(docEnd);
        return sb.ToString();
    }

    /// <summary>
    /// With a file name (ExportTbl, or ApSave25 choosing one file) every table goes into that one
    /// document; otherwise the document is created in the folder.
    /// </summary>
    public string Save(Dset ds, WriterOptions wp)
    {
        if (wp.AllAsOneFile)
        {
            AsyncHelpers.RunSync(() => CreateWordFile(wp.filename, ds));
            return "Saved into " + wp.filename;
        }
        Assertions.NonEmptyString(wp.foldername, "Please select output folder for result files.");
        return AsyncHelpers.RunSync(() => CreateWordFileIntoFolder(wp.foldername, ds)) + " created.";
    }
}
