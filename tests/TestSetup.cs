using System.IO;

// The manager is one instance for the whole process, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The one setup the tests share.</summary>
public static class TestSetup
{
    /// <summary>
    /// Sets the manager up as Manager.Construct does, minus GetViz (WPF): no web log, the Ap under
    /// test (the program's own app by default), no inputs, its options and labels.
    /// </summary>
    public static Manager Init(IAp ap = null)
    {
        var m = Manager.getInstance();
        m.debug = true;
        m.Ap = ap ?? Apz.CreateAp(m);
        m.InputItems = new ObservableCollectionEx<string>();
        m.Opzz = m.Ap.GetOps();
        m.SuperHash = m.Ap.GetHash();
        return m;
    }

    /// <summary>A new empty temporary folder.</summary>
    public static string Dir()
    {
        var d = Path.Combine(Path.GetTempPath(), "zenrenex-" + Path.GetRandomFileName());
        Directory.CreateDirectory(d);
        return d;
    }

    /// <summary>Writes the content into a new temporary folder; returns the file's path.</summary>
    public static string File(string name, string content)
    {
        var f = Path.Combine(Dir(), name);
        System.IO.File.WriteAllText(f, content);
        return f;
    }

    /// <summary>The full path of a file under tests/Data.</summary>
    public static string Data(string relativePath)
    {
        return Path.Combine(System.AppContext.BaseDirectory, "Data", relativePath);
    }
}
