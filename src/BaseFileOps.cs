/*
 * Gathers the file input and output that the parsers, writers and builders share: reading files,
 * XML and assets, writing plain or pre-processed bodies, temp copies, downloads, zip handling,
 * preview cutting and date parsing. readFileBody and both XML readers open files through
 * ReadStream. Each instance keeps the Manager for options and user messages, and a Gen whose time
 * tag is fixed when the instance is built. SaveDset ties these together: each table goes through
 * the builder, and then either to disk or into a preview string that CutPreview shortens.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// File, asset and download operations shared by the parsers, writers and builders.
/// </summary>
public class BaseFileOps
{
    public Manager m;
    public Gen g;
    /// <summary>
    /// Previews are cut at 51,200 characters (50 * 1024), counted in chars rather than bytes.
    /// </summary>
    internal const int PreviewLength = 50 * 1024;

    /// <summary>
    /// Without an argument, the shared Manager from getInstance is used.
    /// </summary>
    public BaseFileOps() : this(Manager.getInstance())
    {
    }

    public BaseFileOps(Manager man)
    {
        m = man;
        // Each instance gets its own Gen, so files written through one instance share one time
        // tag.
        g = new Gen();
    }

    /// <summary>
    /// The option is read on every access, so a change to FirstRowIsHeader shows at once.
    /// </summary>
    public bool HeaderOn { get { return m.O<bool>("FirstRowIsHeader"); } }

    public string readFileBody(string path)
    {
        using (var sr = new StreamReader(ReadStream(path)))
        {
            return sr.ReadToEnd();
        }
    }

    public DateTime readFileDate(string path)
    {
        return File.GetLastWriteTime(path);
    }

    public Stream ReadStream(string path)
    {
        // FileShare.ReadWrite lets a file be read while another process still has it open for
        // writing; the caller owns and must dispose the stream.
        return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    public XDocument ReadXDocument(string path)
    {
        using (var s = ReadStream(path))
        {
            return XDocument.Load(s);
        }
    }

    public XmlDocument ReadXmlDocument(string path)
    {
        var doc = new XmlDocument();
        // With no resolver, external DTDs and entities are not fetched while the document loads.
        doc.XmlResolver = null;
        using (var s = ReadStream(path))
        {
            doc.Load(s);
        }
        return doc;
    }

    /// <summary>Downloads an http(s) URL into a temporary file and returns its path.</summary>
    public string downloadFile(string url)
    {
        // The name is a new GUID plus the extension of the URL's path, so a path ending in
        // data.csv gives <guid>.csv and a path without an extension gives a bare GUID.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(new Uri(url).AbsolutePath));
        using (var client = new HttpClient())
        {
            // The download is waited on synchronously, so the calling thread blocks until the
            // whole body is in memory; if the request fails, it throws before any file is written.
            File.WriteAllBytes(file, client.GetByteArrayAsync(url).GetAwaiter().GetResult());
        }
        return file;
    }

    public void WriteToFile(string path, string body)
    {
        File.WriteAllText(path, body);
    }

    public void WriteToFile(string folder, string fileName, string body)
    {
        WriteToFile(Path.Combine(folder, fileName), body);
    }

    /// <summary>Writes the file's body, through its pre-save processor when it has one.</summary>
    public void WriteToFile(string path, FileItem file)
    {
        if (file.preSaveProcessor != null)
            file.preSaveProcessor.Save(file.body, path);
        else
            WriteToFile(path, file.body);
    }

    private static string AssetPath(string name)
    {
        return AppDomain.CurrentDomain.BaseDirectory + "/Assets/" + name;
    }

    public string ReadTextAsset(string name)
    {
        return readFileBody(AssetPath(name));
    }

    public void CopyFileFromAssets(string assetName, string destination)
    {
        // An existing destination file is overwritten.
        File.Copy(AssetPath(assetName), destination, true);
    }

    /// <summary>Copies the file into the temp folder, keeping its extension.</summary>
    public string CopyFileToTemp(string path)
    {
        var to = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(path));
        File.Copy(path, to, true);
        return to;
    }

    public string CreateDir(string parent, string name)
    {
        var dir = Path.Combine(parent, name);
        // This returns a status text instead of throwing: an existing folder is left untouched and
        // reported as "<dir> exists".
        if (Directory.Exists(dir))
            return dir + " exists";
        Directory.CreateDirectory(dir);
        return "Created " + dir;
    }

    /// <summary>Draws the demo notice across the image.</summary>
    public void WaterMark(System.Drawing.Bitmap image)
    {
        using (var gr = System.Drawing.Graphics.FromImage(image))
        using (var font = new System.Drawing.Font("Arial", Math.Max(8, image.Width / 20)))
        using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(128, 255, 0, 0)))
        {
            // The text is half-transparent red (alpha 128), placed at a quarter of the width and
            // half the height; the font size is width/20 but at least 8, so a 400 px image gets
            // size 20.
            gr.DrawString("DEMO", font, brush, image.Width / 4f, image.Height / 2f);
        }
    }

    /// <summary>Each table through the builder, into folder\name+ext unless dry; returns the report or preview.</summary>
    public string SaveDset(Dset ds, bool dry, string outFolder, ITextBuilder builder, string ext)
    {
        var sb = new StringBuilder();
        foreach (var t in ds.tables)
        {
            var body = builder.Transform(t.data);
            // A table without a name takes the data set's source name, and CleanFileName strips
            // characters not allowed in file names.
            var name = string.IsNullOrWhiteSpace(t.name) ? ds.sourceName : t.name;
            if (dry)
            {
                sb.AppendLine(body);
            }
            else
            {
                var file = Path.Combine(outFolder, g.CleanFileName(name) + ext);
                WriteToFile(file, body);
                sb.AppendLine("Saved into " + file);
            }
        }
        // Only the dry-run preview is cut; the list of saved files is returned whole.
        return dry ? CutPreview(sb.ToString()) : sb.ToString();
    }

    /// <summary>Extracts the zip into a new temporary folder and returns the folder.</summary>
    public string UnZip(string zipFile)
    {
        // A fresh GUID-named folder means every call extracts into a directory that does not exist
        // yet.
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        ZipFile.ExtractToDirectory(zipFile, dir);
        return dir;
    }

    public async Task WriteSingleFileIntoZip(string content, ZipArchive zip, string entryName)
    {
        // An existing entry of that name is removed first, because ZipArchive would otherwise keep
        // both; listing entries needs an archive opened for update.
        zip.GetEntry(entryName)?.Delete();
        // The text is written as UTF-8 without a byte-order mark, and disposing the writer closes
        // the entry stream.
        using (var w = new StreamWriter(zip.CreateEntry(entryName).Open(), new UTF8Encoding(false)))
        {
            await w.WriteAsync(content);
        }
    }

    public string CutPreview(string text)
    {
        // Null, and any text up to the limit, passes through unchanged.
        if (text == null || text.Length <= PreviewLength)
            return text;
        return text.Substring(0, PreviewLength) + "\r\n...\r\n content is too big for preview... Click on Save button to store complete result";
    }

    public string Escape(string s)
    {
        // Replaces <, >, &, " and ' with XML entities.
        return System.Security.SecurityElement.Escape(s);
    }

    private static readonly string[] DateFormats = { "yyyyMMdd", "yyyyMMddHHmmss", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "dd.MM.yyyy", "dd/MM/yyyy", "MM/dd/yyyy" };

    public bool TryParseAnyDate(string s, out DateTime d)
    {
        // Cultures are tried in order and the first success wins, so an ambiguous 01/02/2024 is
        // read month-first by the invariant culture before en-GB is tried.
        foreach (var c in new[] { CultureInfo.InvariantCulture, CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("en-GB"), CultureInfo.GetCultureInfo("de-DE") })
        {
            if (DateTime.TryParse(s, c, DateTimeStyles.None, out d))
                return true;
        }
        // The exact formats are tried only when no culture could parse the text.
        return DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
    }

    /// <summary>Tells the user that the file is not valid format; does not throw.</summary>
    public void wrongFormat(string file, Exception ex, string format)
    {
        // The short message goes into the user's result text, and the full exception goes to the
        // debug log.
        m.AppendResult("File " + file + " is not valid " + format + ": " + ex.Message);
        Logger.dbg("wrongFormat " + file, new[] { ex.ToString() });
    }
}
