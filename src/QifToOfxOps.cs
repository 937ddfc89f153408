using System;
using System.Collections.Generic;

public class QifToOfxOps : IOptionSetter
{
    public void SetHash(Dictionary<string, string> ops)
    {
    }

    public void SetOps(Dictionary<string, object> ops)
    {
        // These map OFX fields to QIF column names. TRNTYPE is filled with a column name that
        // reads "OTHER".
        ops["SelectedColumn4TRNTYPE"] = "OTHER";
        ops["SelectedColumn4DTPOSTED"] = "Date";
        ops["SelectedColumn4TRNAMT"] = "Amount";
        ops["SelectedColumn4FITID"] = "PayeeID";
        // CHECKNUM and REFNUM both take the same source column.
        ops["SelectedColumn4CHECKNUM"] = "Number"; // check number
        ops["SelectedColumn4REFNUM"] = "Number";
        ops["SelectedColumn4MEMO"] = "Memo";
        // might try to fill these constants with real values if bank guide
        // told about its field names for this field something 
        ops["Val4ORG"] = "Bank"; // ORG of FI field (BankId)
        ops["Val4CURDEF"] = "USD"; // US dollar
        ops["Val4BALAMT"] = "0.0";
        // The as-of date is fixed at the moment the options are set, not when the file is saved.
        ops["Val4DTASOF"] = DateTime.Now.ToShortDateString();
    }

    public void SetViz(Dictionary<string, System.Windows.Visibility> viz)
    {
        viz["OfxOptionsTexts"] = System.Windows.Visibility.Visible;
    }
}
