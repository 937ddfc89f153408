/*
 * Maps QIF fields to MT940 transaction columns; SetHash and SetViz leave their dictionaries
 * unchanged.
 */
using System.Collections.Generic;
using System.Windows;


public class Mt940ToQifOps : IOptionSetter 
{
    public Mt940ToQifOps()
    {        
    }

    public void SetHash(Dictionary<string, string> ops)
    {
        
    }

    public void SetOps(Dictionary<string, object> ops)
    {
        ops["SelectedColumn4Date"] = "TranValueDate";
        ops["SelectedColumn4Amount"] = "TranAmount";
        ops["SelectedColumn4Number"] = "TranReference";
        ops["SelectedColumn4Memo"] = "TranDescription";
        // The QIF category is filled from the debit or credit column.
        ops["SelectedColumn4Category"] = "TranDebitCredit";
    }

    public void SetViz(Dictionary<string, Visibility> viz)
    {
        
    }
}
