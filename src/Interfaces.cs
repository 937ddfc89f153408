using System.Collections.Generic;

/// <summary>The contract of every app; BaseAp has all of it.</summary>
public interface IAp
{
    string AppName { get; }
    string HelpUrl { get; }
    string BuyUrl { get; }
    Dictionary<string, object> GetOps();
    Dictionary<string, string> GetHash();
    Dictionary<string, System.Windows.Visibility> GetViz();
    void OnInFileSelectedChanged(Manager m);
    void RunSafe(Manager m, bool dry);
    void ClearInputItems();
    bool ShowUI(string[] args);
    System.Windows.Window MainWindow();
    void RunConsole(string[] args);
    string OutFile(Manager m);
    void Execute(ICommand c, Manager m);
}

public interface IOp { Manager Run(Manager m); }

/// <summary>Reads a file into a Dset.</summary>
public interface IParser { Dset GetData(string f); }

/// <summary>Writes a Dset into a file; returns the report text.</summary>
public interface IWriter
{
    bool SupportManyTablesInOneFile { get; }
    bool OkToSaveAllInOneFile(Dset data);
    string Save(Dset ds, WriterOptions wp);
}

/// <summary>Gives an app its option defaults, labels and panel visibility.</summary>
public interface IOptionSetter
{
    void SetHash(Dictionary<string, string> ops);
    void SetOps(Dictionary<string, object> ops);
    void SetViz(Dictionary<string, System.Windows.Visibility> viz);
}

/// <summary>Turns a whole Dset into output text; dry is the preview.</summary>
public interface IDSetBuilder { string Transform(Dset data, bool dry); }

/// <summary>Turns rows into output text.</summary>
public interface ITextBuilder
{
    string Transform(List<Dictionary<string, string>> lines);
    string Log();
}

/// <summary>One input file in, a FileSet of named text bodies out.</summary>
public interface ITextConvert { FileSet Convert(string file); }

public interface IDsetFilter
{
    Dset Process(Dset d, bool dry = false);
    string Log();
}

public interface IStrimReader
{
    DStrim GetData(string f);
    object Current();
    bool MoveNext();
    void Reset();
}

public interface IStrimFilter { DStrim Process(DStrim d, bool dry); }

public interface IStrimWriter
{
    bool SupportManyTablesInOneFile { get; }
    bool OkToSaveAllInOneFile(DStrim data);
    string Save(DStrim data, List<IStrimFilter> filters, WriterOptions wo);
}

public interface IBinWriter
{
    void SelectedFile(string f);
    void ProcessFile(string f, string outFolder);
}

public interface IRunnable { FileSet Run(bool dry, string file); }

public interface ICommand { void Execute(IAp app, Manager m); }

public interface ICsvOp
{
    List<string> SplitOneLine(string line);
    string[] BodySplit(string body);
}

public interface IKozalnik { string Pokocati(Dset data); }

public interface ITransformer { List<Dictionary<string, string>> Transform(List<Dictionary<string, string>> lines); }

public interface IPreSaveProcessor { string Save(string body, string outfile); }

public interface IStrimer { void Run(ApStrim25 ap); }

public delegate string EventDelegate(string id, string[] z);

public delegate Dictionary<string, string> ChangeRecord(Dictionary<string, string> row);
