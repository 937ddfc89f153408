/*
 * Dset holds a list of Tbl, and each Tbl holds rows as Dictionary<string,string> keyed by column
 * name. Dset's counts, column lists and emptiness checks scan every table in list order. It can
 * also shorten its tables once through Pokocati and put a note column in front. Tbl owns its rows
 * and a per-column Schema, and it adds helpers to append rows, truncate and test for non-blank
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
/// <summary>
/// Summary description for Dset
/// </summary>
public class Dset
{
    /// <summary>
    /// Chains to the parameterless constructor, so tables is allocated before the source name is
    /// set.
    /// </summary>
    public Dset(String SourceName): this()
    {
        this.sourceName = SourceName;
        Pokocano= false;
    }

    public override string ToString()
    {
        // The source name starts the buffer with no line break, so the first table name follows it
        // on the same line; row values are appended with no separator.
        StringBuilder sb = new StringBuilder(this.sourceName);
        foreach (Tbl t in this.tables)
        {
            sb.AppendLine(t.name);
            foreach (var dd in t.data)
            {
                sb.AppendLine();
                foreach(var s in dd.Keys)
                {
                    sb.Append (dd[s]);
                }
            }
        }
        return sb.ToString();
    }

    public Dset()
    {
        this.tables = new List<Tbl>();
    }

    /// <summary>
    /// Lazily yields every row of every table; changing a table's list during enumeration makes
    /// List throw.
    /// </summary>
    public IEnumerable<Dictionary<string, string>> AllDataRows()
    {
        foreach (Tbl t in this.tables)
        {
            foreach (var dd in t.data)
            {
                yield return dd;
            }
        }
        yield break;
    }

    public int TotalCount {
        get {
            int totalcount = 0;
            // Sums each table's row count; tables of 3 and 4 rows give 7.
            tables.ForEach(t => totalcount += t.data.Count);
            return totalcount;
        }
    }
    /// <summary>
    /// The counter restarts per table, so two tables with one non-blank value each still return
    /// true.
    /// </summary>
    internal bool OneFieldOnly()
    {
        foreach (Tbl t in tables)
        {
          if(t.MoreThanOneNonEmptyField())
              return false;
        }
        return true;
    }

    /// <summary>
    /// Rows count only in tables that have some non-blank value; tables with 1 row each return
    /// false on reaching the second.
    /// </summary>
    internal bool OneRowOnly()
    {
        int c = 0;
        foreach (Tbl t in tables)
        {
            if (!t.EmptyTable())
            {
                c += t.data.Count;
                if (c > 1)
                    return false;
            }
        }
        return true;
    }

    internal bool IsEmptyTables()
    {
        foreach (Tbl t in tables)
        {
            if (!t.EmptyTable())
                return false;
        }
        return true;
    }
    /// <summary>
    /// The width of the widest single row, not the union of columns across rows.
    /// </summary>
    public int MaxCols {
        get
        {
            int mx = 0;
            foreach(Tbl t in tables)
            {
                foreach (var dd in t.data)
                {
                    if (dd.Keys.Count > mx)
                        mx = dd.Keys.Count;
                }
            }
            return mx;
        }
    }
    public Dset(Tbl ot): this()
    {
        tables.Add(ot);
    }

    public Tbl GetTable(string tbname)
    {
        // Names are compared after ToLower; when nothing matches, Find returns null.
        return tables.Find(t => t.name.ToLower()== tbname.ToLower());
    }

    /// <summary>
    /// Columns come only from each table's first row; the dictionary removes duplicates across
    /// tables, and empty names are skipped. A non-null existing_columns_object must be a
    /// List&lt;string&gt;; new names are appended to it and that same list is returned.
    /// </summary>
    public List<string> AllColumns(object existing_columns_object=null )
    {
        List<string> ColumnList = new List<string>();

        if (tables != null && tables.Count > 0)
        {
            Dictionary < string, string> columnDictionary = new Dictionary<string, string>();

            foreach (var tbl in tables)
            {
                if (tbl.data.Count > 0)
                    foreach (var k in tbl.data[0].Keys)
                    {
                        if (! String.IsNullOrEmpty(k))
                            columnDictionary[k] = k;
                    }
            }
            ColumnList = columnDictionary.Keys.ToList();
        }

        if (existing_columns_object != null)
        {
            var existingList = ((List<string>)existing_columns_object);
            foreach (var cl in ColumnList)
            {
                if(!existingList.Contains(cl))
                    existingList.Add(cl);
            }
            return existingList;
        }
        return ColumnList;
    }
    /// <summary>
    /// Same first-row scan, but empty names are kept. Each name not already present becomes a
    /// CheckCols, checked when the name is in preset; existing entries stay as they were.
    /// </summary>
    public ObservableCollectionEx<CheckCols> CheckCols(ObservableCollectionEx<CheckCols> existing,params string[] preset)
    {
        if (tables != null && tables.Count > 0)
        {
            Dictionary<string, string> columnDictionary = new Dictionary<string, string>();

            foreach (var tbl in tables)
            {
                if (tbl.data.Count > 0)
                    foreach (var k in tbl.data[0].Keys)
                    {
                        columnDictionary[k] = k;
                    }
            }
            foreach (var k in columnDictionary.Keys)
            {
                if (!existing.Any(e => e.Name == k))
                {
                    existing.Add(new CheckCols(k, preset.Contains(k)));
                }

            }
        }
        return existing;
    }
    public Tbl TableByName (string name)
    {
        // With no exact-case match the first table is returned; an empty list throws here because
        // tables[0] is read first.
        Tbl ret = tables[0];
        foreach(var v in tables)
        {
            if (v.name == name)
            {
                return v;
            }
        }
        return ret;
    }
    public Tbl AddNewTable(string name)
    {
        var ret = new Tbl(name);
        tables.Add(ret);
        return ret;
    }
    /// <summary>
    /// MakeValueName runs before AddIndex, so both can change the name. index is the position, so
    /// adding "Sales" to two tables with AddIndex gives index 2 and the name "Sales2".
    /// </summary>
    public void Add(Tbl t, bool AddIndex= false,bool MakeValueName=false)
    {
        if (MakeValueName)
        {
          Gen g = new Gen();
          t.name = g.MakeValName(tables.Count, t.name, "Table");
        }
        if (AddIndex)
        {
            t.name = t.name + tables.Count;
        }
        t.index = tables.Count;
        tables.Add(t);
    }

    public void Add(Dset d)
    {
        // The other set's Tbl objects are appended as they are, with their index values unchanged.
        tables.AddRange(d.tables);
    }
    public List<Tbl> tables { get; set; }
    public string sourceName { get; set; }
    public bool Pokocano { get; set; }

    public void Pokocati(int max = 1000, int min = 5)
    {
        // The Pokocano flag makes trimming happen once per Dset; later calls do nothing, even with
        // other bounds.
        if (!Pokocano)
        {
            foreach(Tbl t in this.tables)
            {
                Pokocati (t, max, min);
            }
            Pokocano = true;
        }
    }

    public List<string> AllTables()
    {
        var ret = new List<string>();

        foreach (Tbl t in this.tables)
        {
            ret.Add(t.name);
        }
        return ret;
    }

    public void Pokocati(Tbl t, int max, int min = 5)
    {
        var tblen = t.data.Count;
        if (tblen <= min)
            return;
        // Keeps 20% to 30% of the rows, clamped to min and max. With 100 rows and NextDouble 0.5,
        // floor(25.0) keeps 25. With 10 rows, take is 2, which is raised to 5. Tables with min
        // rows or fewer are left alone.
        int take = (int)Math.Floor(tblen * (0.2 + Roll.r.NextDouble() / 10));
        if (take > 0)
        {
            if (take > max)
                take = max;
            if (take < min)
                take = min;
            t.data.RemoveRange(take, tblen - take);
        }
    }

    internal void AddNoteCell(string tiko25app)
    {
        foreach (Tbl t in this.tables)
        {
            AddNoteCell(t, tiko25app);
        }
    }

    /// <summary>
    /// The rows are rebuilt: a new first row holds the text under DemoNote, with the first row's
    /// other columns set empty, and then every original row is copied with DemoNote "" placed
    /// first. An empty table stays empty.
    /// </summary>
    private void AddNoteCell(Tbl t, string tiko25app)
    {
        Dictionary<string, string> newrecord = new Dictionary<string, string>();
        List<Dictionary<string, string>> newList = new List<Dictionary<string, string>>();

        newrecord.Add("DemoNote", tiko25app);

        if (t.data.Count > 0)
        {
            foreach (string k in t.data[0].Keys)
                newrecord[k] = "";
            newList.Add(newrecord);
            foreach (Dictionary<string, string> record in t.data)
            {
                Dictionary<string, string> newref = new Dictionary<string, string>();
                newref.Add("DemoNote", "");
                foreach (String k in record.Keys)
                {
                    // Add throws ArgumentException if a record already has a DemoNote key.
                    newref.Add(k, record[k]);
                }
                newList.Add(newref);
            }
        }
        t.data = newList;
    }
}
/// <summary>
/// Summary description for Tbl
/// </summary>
public class Tbl
{

    public Tbl(string Name, List<Dictionary<string, string>> theData,bool nameRight): this()
    {
        this.name = Name;
        this.data = theData;
        // index receives the row count here, not a position in a Dset.
        this.index = theData.Count();
    }

    public void Add(Tbl t)
    {
        // The same dictionary objects are appended, so both tables share those rows.
        Add(t.data);
    }
    public void Add(List<Dictionary<string, string>> list)
    {
        foreach (Dictionary<string, string> t in list)
        {
            this.data.Add(t);
        }
    }
    public Tbl(string file, List<Dictionary<string, string>> theData) : this()
    {
        // Only the bare file name is kept; a path ending in orders.csv gives "orders".
        this.name = System.IO.Path.GetFileNameWithoutExtension(file);
        this.data = theData;
        this.index = theData.Count();
    }

    /// <summary>
    /// Copies the first v rows into a new list; a v beyond the count keeps every row, and a v of
    /// zero or less leaves the table empty.
    /// </summary>
    public void Top(int v)
    {
        if (v > data.Count)
            v = data.Count;
        List<Dictionary<string,string>> newtop = new List<Dictionary<string, string>>();
        for(int i = 0; i < v; i++)
        {
            newtop.Add(data[i]);
        }
        this.data = newtop ;
    }

    public Tbl(string Name):this()
    {
    
        this.name = Name;
    }
    public Tbl()
    {
        // Every Tbl gets a fresh id and empty data and Schema, so the other members never meet
        // null collections.
        this.id = Guid.NewGuid();
        this.data = new List<Dictionary<string, string>>();
        Schema = new Dictionary<string, ColumnSchema>();
    }
    public Guid id { get; private set; }
    public string name { get; set; }

    public string SafeName { get; set; }
    public int index{ get; set; }
    public List<Dictionary<string, string>> data { get; set; }
    public Dictionary<string, ColumnSchema> Schema { get; set; }

    public string Path { get; set; }

    /// <summary>
    /// Appends an empty row and returns it, so the caller fills in columns in place.
    /// </summary>
    public Dictionary<string, string> newRecord ()
    {
        Dictionary<string, string> ret = new Dictionary<string, string>();

        data.Add(ret);

        return ret;
    }

    internal void AddColumnSchemaIfNotExists(string k, object v)
    {
        try
        {

            if (!Schema.ContainsKey(k))
            {
                // The column type comes from the first value seen for the key; a null value throws
                // at GetType and goes to HandleException.
                ColumnSchema s = new ColumnSchema(k, (v.GetType()), 0);
                Schema.Add(k, s);
            }
        }
        catch (Exception e)
        {
            Manager.getInstance().HandleException(e);
        }
    }

    internal bool MoreThanOneNonEmptyField()
    {
        int c = 0;
        foreach (var p in data)
        {
          foreach (var dd in p)
            {
                // Null or whitespace-only values do not count; the method returns true at the
                // second non-blank value in any row.
                if (!String.IsNullOrWhiteSpace(dd.Value) )
                {
                    c++;
                    if (c > 1)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A table whose rows hold only blank values counts as empty.
    /// </summary>
    internal bool EmptyTable()
    {
        foreach (var p in data)
        {
            foreach (var dd in p)
            {
                if (!String.IsNullOrWhiteSpace(dd.Value))
                {
                    return false;
                }
            }
        }
        return true;
    }
}
