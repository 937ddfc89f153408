/*
 * Fills OFX statement defaults with every column choice blank, so the user picks the source
 * columns, and shows both OFX panels.
 */
using System;
using System.Collections.Generic;
using System.Windows;

    public class OfxOps : IOptionSetter
    {
        public OfxOps()
        {

        }

        public void SetHash(Dictionary<string, string> ops)
        {
            
        }

        public void SetOps(Dictionary<string, object> ops)
        {
            ops["SelectedColumn4TRNTYPE"] = "";
            ops["SelectedColumn4DTPOSTED"] = "";//transaction date
            ops["SelectedColumn4TRNAMT"] = "";
            ops["SelectedColumn4FITID"] = "";
            ops["SelectedColumn4CHECKNUM"] = "";
            ops["SelectedColumn4REFNUM"] = "";
            ops["SelectedColumn4MEMO"] = "";
            // Statement values match the MT940-to-OFX defaults, and each key overwrites whatever
            // the dictionary held.
            ops["Val4ORG"] = "Bank";
            ops["Val4CURDEF"] = "USD";
            ops["Val4BALAMT"] = "0.0";
            // Today's date, in the current culture's short date format.
            ops["Val4DTASOF"] = DateTime.Now.ToShortDateString();
            ops["Val4BANKID"] = "1";
            ops["Val4BRANCHID"] = "9999-9";
            ops["Val4ACCTID"] = "99999-9";
            ops["Val4ACCTTYPE"] = "CHECKING";
        }

        public void SetViz(Dictionary<string, Visibility> viz)
        {
            viz["OfxOptionsTexts"] = Visibility.Visible;
            viz["OfxOptions"] = Visibility.Visible;
        }
    }
