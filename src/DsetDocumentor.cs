/*
 * Dataset filters used by the apps. DsetDocumentor replaces each table with a description table of
 * its fields. TablesFilter keeps only the named tables, in both Dset and DStrim data.
 * RemoveEmptyRows drops rows whose cells are all blank. CheckColsFilter keeps only the columns
 * ticked in the CheckCols option and drops rows left blank. Each Process returns the dataset that
 * the next filter receives.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

    public class DsetDocumentor : IDsetFilter
    {
        Gen g;
        /// <summary>
        /// Inserts a space before each uppercase letter that follows any character. "OrderDate"
        /// becomes "Order Date", and "ABC" becomes "A BC" because matches do not overlap.
        /// </summary>
        System.Func<string, string> deCamelize 
            = x => Regex.Replace(x, "(.)([A-Z])", "$1 $2");
        public DsetDocumentor()
        {
             g = new Gen();
        }

        public string Log()
        {
            return "";
        }

        public Dset Process(Dset a, bool dry)
        {
            // The input is normalized first, and the result is a new Dset that keeps only the
            // source name.
            g.NormalizeColumnsAmountForEveryRow(a, true);
            var result = new Dset(a.sourceName);
            foreach (var t in a.tables)
            {
                result.Add(DocumentTable(t), false, false);
            }
            return result;
        }

        Tbl DocumentTable(Tbl t)
        {
            var result = new Tbl(t.name);
            // The schema is preferred. Without one, the first row's keys are documented with that
            // row's values as examples. A table with neither yields an empty description table.
            if(t.Schema.Count > 0)
            {
                foreach (var col in t.Schema)
                {
                    var cs = col.Value;
                    var dr = new Dictionary<string, string>();
                    dr.Add("FieldName", cs.OriginalName);
                    dr.Add("FieldType", cs.DataType.ToString());
                    // A null caption falls back to the original column name.
                    dr.Add("Description", "Contains " + deCamelize(cs.Caption ?? cs.OriginalName));
                    result.data.Add(dr);
                }
            }
            else if(t.data.Count > 0)
            {
                var col1 = t.data[0];
                foreach (var col in col1.Keys)
                {
                    var dr = new Dictionary<string, string>();
                    dr.Add("FieldName", col);
                    dr.Add("FieldType", "");
                    dr.Add("Description", "Contains " + deCamelize(col));
                    dr.Add("Example", t.data[0][col]);
                    result.data.Add(dr);
                }
            }
            
            return result;
        }
    }


public class TablesFilter : IDsetFilter, IStrimFilter
{
    List<string> tables;
    public TablesFilter(Manager m, params string[] tables)
    {
        // Names are compared exactly and case-sensitively by List.Contains.
        this.tables = new List<string>(tables);
    }
    public string Log()
    {
        return "";
    }
    /// <summary>
    /// Each file's table list is replaced by its matching tables. Files left with no tables stay in
    /// the list.
    /// </summary>
    public DStrim Process(DStrim a, bool dry)
    {
        foreach (var file in a.files)
        {
            var kept = new List<TblStrim>();
            foreach (var tbl in file.tables)
            {
                if (tables.Contains(tbl.name))
                {
                    kept.Add(tbl);
                }
            }
            file.tables = kept;
        }
        return a;
    }

    public Dset Process(Dset d, bool dry)
    {
        // The old list is swapped for a new one holding the matching tables in their original
        // order.
        var ft = d.tables;
        d.tables = new List<Tbl>();
        foreach(var tbl in ft)
        {
            if (tables.Contains(tbl.name))
            {
                d.tables.Add(tbl);
            }
        }
        return d;
    }
}

    /// <summary>
    /// Removes empty rows in a Dset.
    /// </summary>
    public class RemoveEmptyRows : IDsetFilter
    {
        public RemoveEmptyRows()
        {
        }

        public string Log()
        {
            return "";
        }

        public Dset Process(Dset d, bool dry = false)
        {
            foreach (var tbl in d.tables)
            {
                tbl.data = Process(tbl.data);
            }
            return d;
        }

        /// <summary>
        /// Rows are copied into new dictionaries. keep stays true while every cell seen so far is
        /// blank, so a false value means the row is kept. For example, {a:"", b:" "} is dropped and
        /// {a:"", b:"x"} is kept. A row with no keys is dropped.
        /// </summary>
        List<Dictionary<string, string>> Process(List<Dictionary<string, string>> data)
        {
            var result = new List<Dictionary<string, string>>();
            foreach (var row in data)
            {
                Dictionary<string, string> tmp = new Dictionary<string, string>();
                bool keep = true;
                foreach (var f in row.Keys)
                {
                    string cell = row[f];
                    tmp[f] = cell;
                    if (keep && !string.IsNullOrWhiteSpace(cell)) { keep = false; }
                }
                if (!keep)
                {
                    result.Add(tmp);
                }
            }
            return result;
        }
    }

public class CheckColsFilter : IDsetFilter
{

        Manager m;
        public CheckColsFilter(Manager man)
        {
            m = man;
        }
        
        public string Log()
        {
            return "";
        }
        
        public Dset Process(Dset d, bool dry)
        {
            foreach (var tbl in d.tables)
            {
                tbl.data = Process(tbl.data);
            }
            return d;
        }
        
        List<Dictionary<string, string>> Process(List<Dictionary<string, string>> data)
        {
            try
            {
                // Without a CheckCols option the filter only logs the fact and returns the data
                // unchanged.
                if(! m.Opzz.ContainsKey("CheckCols")){
                    Logger.LogWeb(4, "aaaa ppc in CheckColsFilter missing CheckCols");
                }else{
                var selected = ((ObservableCollectionEx<CheckCols>)m.Opzz["CheckCols"]).Where(ps => ps.IsSelected);
                // No ticked columns means no filtering.
                if(selected.Count() == 0){
                    return data;
                }
            
                var result = new List<Dictionary<string, string>>();
                foreach (var row in data)
                {
                    Dictionary<string, string> tmp = new Dictionary<string, string>();
                    bool keep = true;
                    foreach (var f in row.Keys)
                    {
                        // Only ticked columns are copied. Because selected is a lazy query, it is
                        // evaluated again for every cell.
                        if(selected.Any(a => a.Name == f))
                        {
                            if(row.ContainsKey(f))
                            {
                                string cell = row[f];
                                tmp[f] = cell;
                                if (keep && !string.IsNullOrWhiteSpace(cell)) { keep = false; }
                            }
                        }
                    }
                    // Rows whose ticked columns are all blank are dropped, along with their
                    // unticked columns.
                    if (!keep)
                    {
                        result.Add(tmp);
                    }
                }
                return result;
            
                }
            }catch(Exception ex)
            {
                // After any exception the original, unfiltered rows are returned.
                m.HandleException(ex);
            }
            return data;

        }
}
