using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// A single output file, holding its name and body text.
/// </summary>
public class FileItem
{
    public string body;
    public string name;
    public IPreSaveProcessor preSaveProcessor;
}

public class FileSet
{
    public List<FileItem> files;
    public string log { get; set; }
    public FileSet()
    {
        files = new List<FileItem>();
    }

    public string originalFilename { get; set; }

    /// <summary>
    /// Creates a set that holds one file. The name defaults to empty, which ToString then skips.
    /// </summary>
    public FileSet(string bodyf, string namef = "")
        : this()
    {
        files.Add(new FileItem { body = bodyf, name = namef });
    }

    /// <summary>
    /// Adds the other set's FileItem objects by reference, so they are shared, not copied.
    /// </summary>
    public void Add(FileSet b)
    {
        foreach (var a in b.files)
        {
            files.Add(a);
        }
    }

    /// <summary>
    /// Joins the names and bodies, each preceded by "\r\n". Blank parts are left out, so the result
    /// starts with a line break when not empty.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        foreach (var f in files)
        {
            AppNonEmpty(sb, f.name);
            AppNonEmpty(sb, f.body);
        }

        return sb.ToString();
    }
    /// <summary>
    /// Take this data and append with \r\n in case it's not empty
    /// </summary>
    /// <param name="sb"></param>
    /// <param name="t"></param>
    public void AppNonEmpty(StringBuilder sb, string t)
    {
        if (!string.IsNullOrWhiteSpace(t))
            sb.Append("\r\n" + t);
    }
}//FileSet
