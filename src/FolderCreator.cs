using System.IO;

using System.Text;

/// <summary>
/// Creates one folder per row under the table's Path, named from the column that the
/// "SelectedColumn" option names.
/// In dry mode it only lists what would be created.
/// </summary>
public class FolderCreator : IDSetBuilder
{
    private Manager man;
	BaseFileOps bp;

    public FolderCreator(Manager man)
	{
        this.man = man;
		bp = new BaseFileOps();
	}

	/// <summary>
	/// Returns the combined log text for all tables. Only the non-dry path touches the file system.
	/// </summary>
	public string Transform(Dset data, bool dry)
    {

        var sb = new System.Text.StringBuilder();

        if (dry)
        {
            foreach (var t in data.tables) {
                PreviewTable(t, sb);
            }

        } else
        {
            foreach (var t in data.tables)
            {
                ProcessTable(t, sb);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Tables with no rows add only a blank line. Every row must contain the selected column, or the
    /// indexer throws KeyNotFoundException.
    /// </summary>
    private void ProcessTable(Tbl t, StringBuilder sb)
    {
        sb.AppendLine();

        if (t.data.Count > 0)
        {
            sb.AppendLine("Creating folders into: " + t.Path);

            foreach (var r in t.data)
            {
                // The message returned by CreateDir for each folder becomes one line of the log.
                sb.AppendLine(bp.CreateDir(t.Path, r[man.O<string>("SelectedColumn")]));
            }

            sb.AppendLine();
        }
    }

    /// <summary>
    /// Mirrors ProcessTable but only lists the folder names, so the preview and the real run report
    /// the same rows.
    /// </summary>
    private void PreviewTable(Tbl t, StringBuilder sb)
    {
        sb.AppendLine();
        if (t.data.Count > 0)
        {
            sb.AppendLine("Following folders will be created into: " + t.Path);

            foreach (var r in t.data)
            {
                sb.AppendLine(r[man.O<string>("SelectedColumn")]);
            }

            sb.AppendLine();

            sb.AppendLine("Following files will be moved into newly created folders: " + t.Path);
        }
    }

}//FolderCreator
