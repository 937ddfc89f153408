/*
 * Supplies default MT940 conversion options: fixed account and balance values, empty column
 * choices for the user to fill, and a spreadsheet template chosen by format. SetHash adds no
 * texts, and SetViz shows the MT940 panel and the template picker.
 */
using System;
using System.Collections.Generic;
using System.Windows;


public class Mt940Ops : IOptionSetter 
{
    /// <summary>
    /// Picks the .xls template when true and the .xlsx one otherwise.
    /// </summary>
    bool excel97 = true;
    public Mt940Ops(bool Excel97=true)
    {
        excel97 = Excel97;
    }

    public void SetHash(Dictionary<string, string> ops)
    {
        
    }

    public void SetOps(Dictionary<string, object> ops)
    {
        ops["CreditDebitDropDown"] = new List<string>() { "C", "D" };
        // Read once, so the opening, closing and available balance dates all match; the format
        // follows the current culture's short date pattern.
        var date = DateTime.Now.ToShortDateString();
        ops["Val4Currency"] = "USD";
        ops["Val4AccountNumber"] = "US99999";
        ops["Val4AccountOwnerName"] = "UNKNOWN";
        ops["Val4OpeningBalance_DebitCredit"] = "C";
        ops["Val4OpeningBalance_Date"] = date;
        ops["Val4OpeningBalance_Amount"] = "0";
        ops["SelectedColumn4TransactionLine_ValueDate"] = "";
        ops["SelectedColumn4TransactionLine_BookingDate"] = "";
        ops["SelectedColumn4TransactionLine_DebitCredit"] = "";
        ops["SelectedColumn4TransactionLine_Amount"] = "";
        ops["SelectedColumn4TransactionCodeDescription"] = "";
        ops["SelectedColumn4TransactionDetail_TransactionCode"] = "";
        ops["SelectedColumn4TransactionDetail_TransactionType"] = "";
        ops["SelectedColumn4TransactionDetail_SequenceNumber"] = "";
        ops["SelectedColumn4TransactionDetail_TransactionTitle"] = "";
        ops["SelectedColumn4Currency"] = "";
        ops["Val4ManualCurrency"] = "D";
        ops["Val4ClosingBalance_DebitCredit"] = "C";
        ops["Val4ClosingBalance_Date"] = date;
        ops["Val4ClosingBalance_Amount"] = "0";
        ops["Val4AvailableBalance_DebitCredit"] = "C";
        ops["Val4AvailableBalance_Date"] = date;
        ops["Val4AvailableBalance_Amount"] = "0";
        // Every other key is overwritten, but a template already present is kept, so one set
        // earlier survives these defaults.
        if (!ops.ContainsKey("Template"))
        {
            if (excel97)
            {
                ops["Template"] = "StandardBank_few_transactions_2.xls";

            }
            else
            {
                ops["Template"] = "StandardBank_few_transactions_2.xlsx";
            }
        }
    }

    public void SetViz(Dictionary<string, Visibility> viz)
    {
        viz["Mt940Options"] = Visibility.Visible;
        viz["Template"] = Visibility.Visible;
    }
}
