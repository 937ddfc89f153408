/*
 * Maps OFX transaction fields to MT940 transaction columns and fills default OFX statement values;
 * only the OFX text panel is made visible.
 */
using System;
using System.Collections.Generic;
using System.Windows;


public class Mt940ToOfxOps : IOptionSetter 
{
    public Mt940ToOfxOps()
    {

    }

    public void SetHash(Dictionary<string, string> ops)
    {
        
    }

    public void SetOps(Dictionary<string, object> ops)
    {
        ops["SelectedColumn4TRNTYPE"] = "TranTransactionType";
        ops["SelectedColumn4DTPOSTED"] = "TranValueDate";//transaction date
        ops["SelectedColumn4TRNAMT"] = "TranAmount";
        // FITID, CHECKNUM and REFNUM all read the same reference column.
        ops["SelectedColumn4FITID"] = "TranReference";
        ops["SelectedColumn4CHECKNUM"] = "TranReference";
        ops["SelectedColumn4REFNUM"] = "TranReference";
        ops["SelectedColumn4MEMO"] = "TranDescription";
        ops["Val4ORG"] = "Bank";
        ops["Val4CURDEF"] = "USD";
        ops["Val4BALAMT"] = "0.0";
        // The as-of date is today, in the current culture's short date format.
        ops["Val4DTASOF"] = DateTime.Now.ToShortDateString();
        ops["Val4BANKID"] = "1";
        ops["Val4BRANCHID"] = "9999-9";
        ops["Val4ACCTID"] = "99999-9";
        ops["Val4ACCTTYPE"] = "CHECKING";
    }

    public void SetViz(Dictionary<string, Visibility> viz)
    {
        viz["OfxOptionsTexts"] = Visibility.Visible;
    }

}
