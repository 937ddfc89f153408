/*
 * AddColumn is a dataset filter that writes one named column with a fixed value into every table.
 * Both come from the Val4ColumnName and Val4ColumnValue options, and SetOps gives them defaults.
 * Apz.CreateAp builds the viewer app with a single GenIO option setter.
 */
using System.Collections.Generic;

class AddColumn : IDsetFilter, IOptionSetter
{

    Manager man;
    Gen g;

    public AddColumn(Manager man) {
        this.man = man;
        g = new Gen();
    }

    public string Log()
    {
        return "";
    }

    /// <summary>
    /// Every existing row gets the column, and an existing cell with that name is overwritten. A
    /// table with no rows gets a single row holding only the new column.
    /// </summary>
    public Dset Process(Dset a, bool dry)
    {
        string name = man.O<string>("Val4ColumnName");
        string value = man.O<string>("Val4ColumnValue");
        foreach (var table in a.tables)
        {
            if(table.data.Count > 0) {
                foreach (var row in table.data)
                {
                    row[name] = value;
                } 
            }
            else {
                Dictionary<string, string> row = new Dictionary<string, string>();
                row[name] = value;
                List<Dictionary<string, string>> data = new List<Dictionary<string, string>>();
                data.Add(row);
                table.data = data;
            }
        }
        // Run after the column is added, over the whole Dset.
        g.NormalizeColumnsAmountForEveryRow(a, true);
        return a;
    }

    public void SetHash(Dictionary<string, string> ops)
    {
        
    }

    public void SetOps(Dictionary<string, object> ops)
    {
        // Default column name and value shown in the options.
        ops["Val4ColumnName"] = "NewColumn";
        ops["Val4ColumnValue"] = "New Value";
    }

    public void SetViz(Dictionary<string, System.Windows.Visibility> viz)
    {
        viz["newColumnOptions"] = System.Windows.Visibility.Visible;
    }
}


public static class Apz
{
    public static IAp CreateAp(Manager man)
    {
        List<IOptionSetter> setters = new List<IOptionSetter>();
        setters.Add(new GenIO(man, M.Forma.Db()));
        IOptionSetter[] ops = setters.ToArray();

        // The viewer is created with its display name, a help URL and the one option setter.
        IAp result = new ViewAp(man, "Paradox db Viewer", "http://www.converterapps.example/2019/05/paradox-db-viewer.html", ops);
        return result;
    }
}
