/*
 * Holds stream data as files that contain tables whose records come from a reader. StrimFactory
 * picks that reader from the OverrideParser option or the file extension. WholeFileReader's
 * GetData builds one table per file without reading it. The content is read only when the table is
 * enumerated, and then yields one record with the file body and its date. TblStrim is both the
 * enumerable and the enumerator, and forwards MoveNext, Reset and Current to its reader.
 */
using Valdafen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

public class DStrim
{
    public string sourceName;
    public List<FileStrim> files;

    /// <summary>
    /// Recomputed on each call by summing the table counts of all files.
    /// </summary>
    public int tablesCount { get {
            int result = 0;
            foreach(var file in files)
            {
                result += file.tables.Count;
            }
            return result;
        }
    }

    Manager man;
    
    // optimization so only selected table is returned
    public DStrim(Manager man, TblStrim ot = null)
    {
        this.man = man;
        files = new List<FileStrim>();
        if( ot != null)
        {
            // Holds one file with the given table only. The table object itself is added, not a
            // copy.
            files.Add(new FileStrim(ot.file.path) { tables = { ot } });
        }
    }
    /// <summary>
    /// Appends the other set's file objects by reference. Its sourceName is not carried over.
    /// </summary>
    public void Add(DStrim v)
    {
        foreach (var table in v.files)
        {
            files.Add(table);
        }
    }

    /// <summary>
    /// Returns the first table with an exactly equal name, searching files in order, or null when
    /// none matches.
    /// </summary>
    public TblStrim GetTable(string name)
    {
        foreach (var file in files)
        {
            foreach (var table in file.tables)
            {
                if(table.name == name)
                {
                    return table;
                }
            } 
        }
        return null;
    }
    
}

public class FileStrim
{
    public List<TblStrim> tables;
    public string path;
    public FileStrim()
    {
        tables = new List<TblStrim>();
    }
    public FileStrim(string s)
    {
        path = s;
        tables = new List<TblStrim>();
    }
}

public class StrimFactory
{
    Manager m;
    public StrimFactory(Manager m)
    {
        this.m = m;
    }
    
    internal IStrimReader CreateReader(string f)
    {
        IStrimReader result = null;
        // A non-blank OverrideParser wins. Otherwise the lowercased extension is used, so ".XML"
        // matches ".xml". "wholefile" is reachable only through the override, because extensions
        // start with a dot.
        string pt = m.O<string>("OverrideParser");
        if(string.IsNullOrWhiteSpace(pt))
        {
            pt = Path.GetExtension(f).ToLower();
        }
        switch (pt)
        {
            case "wholefile":
                result =  new WholeFileReader(m);
                break;
            case ".sqlite":
                result =  new Sqlite(m);
                break;
            case ".xml":
                result = new XmlParser(m);
                break;
            default:
                // For any other type the type name is passed to Assertions.Throw in the message.
                Assertions.Throw(pt + " file type is not supported by this applicaiton.");
                break;
        }
        return result;
    }
    
}

public class StrimRecord
{
    public Dictionary<string, string> body;
    public XElement xelem;

    public StrimRecord() {}
}
class WholeFileReader : IStrimReader
{
    Manager m;
    string currentFile;
    BaseFileOps bf;
    bool fileread;

    public WholeFileReader(Manager m)
    {
        this.m = m;
        bf = new BaseFileOps(m);
    }

    /// <summary>
    /// Reads the file each time it is called. The body goes under "body" and the file date,
    /// formatted with RssWriter.rssDateFormat, under "created".
    /// </summary>
    public object Current()
    {
        var result = new StrimRecord();
        result.body = new Dictionary<string, string>();
        result.body["body"] = bf.readFileBody(currentFile);
        result.body["created"] = bf.readFileDate(currentFile).ToString(RssWriter.rssDateFormat);
        return result;
    }

    public DStrim GetData(string f)
    {
        // The reader keeps only the last file given to it, so sharing it across files makes every
        // table read that last file.
        currentFile = f;
        var file = new FileStrim(f);
        var table = new TblStrim(Path.GetFileNameWithoutExtension(f), f, file, this);
        file.tables.Add(table);
        DStrim result = new DStrim(m);
        result.files.Add(file);
        return result;
    }

    /// <summary>
    /// Reports exactly one record per enumeration until Reset is called again.
    /// </summary>
    public bool MoveNext()
    {
        if(!fileread)
        {
            fileread = true;
            return true;
        }
        return false;
    }

    public void Reset()
    {
        fileread = false;
    }
}

/// <summary>
/// A table that is its own enumerator, so only one enumeration can run at a time; each one starts
/// from the first record. Records come from the shared reader.
/// </summary>
public class TblStrim : System.Collections.IEnumerable,  System.Collections.IEnumerator
{
    public string name { get; internal set; }
    public IStrimReader reader;
    string tname;
    public FileStrim file;

    /// <summary>
    /// No record is stored here. Each access asks the reader.
    /// </summary>
    public object Current
    {
        get { return reader.Current();}
    }

    public TblStrim(string tname, string sourcename, FileStrim f, IStrimReader reader)
    {
        this.name = tname;
        this.tname = tname;
        this.reader = reader;
        file = f;
    }

    /// <summary>
    /// Resets the reader and returns this table, so each new enumeration restarts at the first
    /// record.
    /// </summary>
    public  System.Collections.IEnumerator GetEnumerator()
    {
        reader.Reset();
        return this;
    }

    public bool MoveNext()
    {
        return reader.MoveNext();
    }

    public void Reset()
    {
        reader.Reset();
    }
    
}
