/*
 * Builds a dataset holding one table named after the last segment of the given path, and fills it
 * through the inherited ProcessFile or ProcessDirectory depending on whether the path is a file or
 * a folder. Assertion failures are shown as a message and the dataset is still returned; any other
 * error is reported and then raised again as an assertion.
 */
using System;
using System.IO;
using System.Windows;


class FolderParser : FileSysParser , IParser
{
    public FolderParser(Manager m) : base (m)
    {
    }

    public Dset GetData(string path)
    {
        string justFileName = Path.GetFileName(path);
        Dset ret = new Dset(justFileName);

        table = new Tbl(justFileName); //T class table
        ret.Add(table, false,false);
        table.Path = path;
        try
        {
            if (File.Exists(path))
            {
                ProcessFile(path);
            }
            else if (Directory.Exists(path))
            {
                ProcessDirectory(path);
            }
            else
            {
                Assertions.Throw(string.Format("{0} is not a valid file or directory.", path));
            }
        }
        catch (AssertionException e)
        {
            m.PlayEffect("msg", e.Message);
        }
        catch (Exception e)
        {
            m.HandleException(e);
            Assertions.Throw("Cannot access " + path + " .Please make sure path is correct and you have access to this folder.");
        }

        return ret;

    }
}
