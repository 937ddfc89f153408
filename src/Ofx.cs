/*
 * Reads OFX bank files into a one-table Dset and writes rows back out as OFX 1.02 SGML text.
 * Reading goes through the OFXSharp parser: GetOfxDict gathers the document-level account, balance
 * and sign-on values, TransToRow turns each transaction into a row, and OfxData merges the two for
 * every row. Add filters what gets stored, dropping null, blank and DateTime.MinValue values.
 * Writing builds each file from header, the bankData block filled with option values and the date
 * range, one STMTTRN block per row, and footer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class Ofx : BasePropBuilder, IParser, IWriter
{
    Manager m; Gen g;

    #region consts
    /// <summary>
    /// The SGML header lines must be followed by a blank line before &lt;OFX&gt;; bankData and
    /// footer continue the document from here.
    /// </summary>
    public const string header = "OFXHEADER:100\r\nDATA:OFXSGML\r\nVERSION:102\r\nSECURITY:NONE\r\nENCODING:USASCII\r\nCHARSET:1252\r\nCOMPRESSION:NONE\r\nOLDFILEUID:NONE\r\nNEWFILEUID:NONE\r\n\r\n<OFX>";
    /// <summary>
    /// Placeholders: {0} server date, {1} ORG, {2} CURDEF, {3} and {4} start and end of the
    /// transaction list, {5} to {8} bank id, branch id, account id and account type.
    /// </summary>
    public const string bankData = "\r\n   <SIGNONMSGSRSV1>\r\n      <SONRS>\r\n         <STATUS>\r\n            <CODE>0</CODE>\r\n            <SEVERITY>INFO</SEVERITY>\r\n         </STATUS>\r\n         <DTSERVER>{0}</DTSERVER>\r\n         <LANGUAGE>ENG</LANGUAGE>\r\n         <FI>\r\n            <ORG>{1}</ORG>\r\n            <FID>1</FID>\r\n         </FI>\r\n      </SONRS>\r\n   </SIGNONMSGSRSV1>\r\n   <BANKMSGSRSV1>\r\n      <STMTTRNRS>\r\n         <TRNUID>1</TRNUID>\r\n         <STATUS>\r\n            <CODE>0</CODE>\r\n            <SEVERITY>INFO</SEVERITY>\r\n         </STATUS>\r\n         <STMTRS>\r\n            <CURDEF>{2}</CURDEF>\r\n            <BANKACCTFROM>\r\n               <BANKID>{5}</BANKID>\r\n               <BRANCHID>{6}</BRANCHID>\r\n               <ACCTID>{7}</ACCTID>\r\n               <ACCTTYPE>{8}</ACCTTYPE>\r\n            </BANKACCTFROM>\r\n            <BANKTRANLIST>\r\n               <DTSTART>{3}</DTSTART>\r\n               <DTEND>{4}</DTEND>";

    /// <summary>
    /// {0} is the ledger balance amount and {1} its as-of date; the block opens by closing the
    /// BANKTRANLIST that bankData starts.
    /// </summary>
    public const string footer = " </BANKTRANLIST>\r\n            <LEDGERBAL>\r\n               <BALAMT>{0}</BALAMT>\r\n               <DTASOF>{1}</DTASOF>\r\n            </LEDGERBAL>\r\n         </STMTRS>\r\n      </STMTTRNRS>\r\n   </BANKMSGSRSV1>\r\n</OFX>";
    public const string dateFormat = "yyyyMMddHHmmss";
    #endregion

    public bool SupportManyTablesInOneFile
    {
        get
        {
            // Tells callers that one output file holds a single table.
            return false;
        }
    }

    public bool OkToSaveAllInOneFile(Dset data)
    {
        return true;
    }

    public Ofx(Manager m) : base(m)
    {
        this.m = m;
        g = new Gen();
    }
    public Dset GetData(string f)
    {
        var doc = this.Parse(f);
        var rootD = new Dset(Path.GetFileNameWithoutExtension(f));
        // The table is named with the full path f, while the Dset gets only the bare file name.
        Tbl table = new Tbl(f, OfxData(doc));
        rootD.tables.Add(table);
        return rootD;
    }

    private List<Dictionary<string, string>> OfxData(OFXSharp.OFXDocument doc)
    {
        var lines = new List<Dictionary<string, string>>();
        // global file data
        var allFile = GetOfxDict(doc);
        foreach (var t in doc.Transactions)
        {
            try
            {
                var line = TransToRow(t);

                // Every row also carries the file-level values; a transaction whose conversion
                // throws is reported and left out of the result.
                lines.Add(g.Add(line, allFile));
            }
            catch (Exception er)
            {
                m.HandleException(er);
            }
        }

        return lines;
    }

    private void AddAccountData(Dictionary<string, string> ret, OFXSharp.Account a, string pref = "")
    {
        // pref is prepended to each key, so a sender account yields keys such as
        // SenderAccountAccountID and SenderAccountBankID.
        if (a == null)
            return;
        Add(ret, pref + "AccountID", a.AccountID);
        Add(ret, pref + "AccountKey", a.AccountKey);
        Add(ret, pref + "AccountType", a.AccountType);
        Add(ret, pref + "BankAccountType", a.BankAccountType);
        Add(ret, pref + "BankID", a.BankID);
        Add(ret, pref + "BranchID", a.BranchID);
    }

    private Dictionary<string, string> GetOfxDict(OFXSharp.OFXDocument doc)
    {
        var allFile = new Dictionary<string, string>();
        // If reading a property throws, the values added before it are kept and the rest are
        // skipped.
        try
        {
            Add(allFile, "AccType", doc.AccType);
            AddAccountData(allFile, doc.Account, "");
            if (doc.Balance != null)
            {
                Add(allFile, "AvaliableBalance", doc.Balance.AvaliableBalance);
                Add(allFile, "AvaliableBalanceDate", doc.Balance.AvaliableBalanceDate);
                Add(allFile, "LedgerBalance", doc.Balance.LedgerBalance);
                Add(allFile, "LedgerBalanceDate", doc.Balance.LedgerBalanceDate);
            }
            Add(allFile, "Currency", doc.Currency);
            if (doc.SignOn != null)
            {
                Add(allFile, "SignOnDTServer", doc.SignOn.DTServer);
                Add(allFile, "SignOnIntuBid", doc.SignOn.IntuBid);
                Add(allFile, "SignOnLanguage", doc.SignOn.Language);
            }
            Add(allFile, "StatementStart", doc.StatementStart);
            Add(allFile, "StatementEnd", doc.StatementEnd);
        }
        catch (Exception e)
        {
            m.HandleException(e);
        }

        return allFile;
    }

    private Dictionary<string, string> TransToRow(OFXSharp.Transaction t)
    {
        Dictionary<string, string> ret = new Dictionary<string, string>();

        Add(ret, "TransactionID", t.TransactionID);
        Add(ret, "Amount", t.Amount);
        Add(ret, "CheckNum", t.CheckNum);
        Add(ret, "Currency", t.Currency);
        Add(ret, "Date", t.Date);
        Add(ret, "FundAvaliabilityDate", t.FundAvaliabilityDate);
        Add(ret, "IncorrectTransactionID", t.IncorrectTransactionID);
        Add(ret, "Memo", t.Memo);
        Add(ret, "Name", t.Name);
        Add(ret, "PayeeID", t.PayeeID);
        Add(ret, "ReferenceNumber", t.ReferenceNumber);
        Add(ret, "ServerTransactionID", t.ServerTransactionID);
        Add(ret, "Sic", t.Sic);
        Add(ret, "TransactionCorrectionAction", t.TransactionCorrectionAction);
        Add(ret, "TransactionInitializationDate", t.TransactionInitializationDate);
        AddAccountData(ret, t.TransactionSenderAccount, "SenderAccount");

        return ret;
    }

    private void Add(Dictionary<string, string> ret, string key, Object v)
    {
        if (v == null)
            return;
        var val = string.Format("{0}", v);
        // Unset dates (DateTime.MinValue) are left out; other dates use the current culture's
        // short date pattern, which drops the time of day.
        if (v is DateTime)
        {
            if ((DateTime)v == DateTime.MinValue)
            {
                return;
            }
            val = string.Format("{0:d}", v);
        }

        // Blank values are left out, so rows can have differing columns. Dictionary.Add throws on
        // a repeated key, and the keys used within each dictionary here are distinct.
        if (!string.IsNullOrWhiteSpace(val))
        {
            ret.Add(key, val);
        }
    }

    private OFXSharp.OFXDocument Parse(string f)
    {
        var doc = new OFXSharp.OFXDocument();
        try
        {
            var parser = new OFXSharp.OFXDocumentParser();
            // The file is opened read-only, and using closes the stream once Import returns.
            using (FileStream fs = new FileStream(f, FileMode.Open, FileAccess.Read))
            {
                doc = parser.Import(fs);
            }
        }
        catch (Exception er)
        {
            m.HandleException(er);
            Assertions.Throw("Error in reading ofx file: File may be used by another app or incorrect format of the file");
        }
        return doc;
    }

    public string Save(Dset ds, WriterOptions wop)
    {
        StringBuilder sb = new StringBuilder();
        if (wop.AllAsOneFile || wop.FolderNameIsEmpty)
        {
            // if results should be saved in one file or given data tables saved into given file name
            WriteToFile(wop.filename, Transform(ds.tables[0].data));
            sb.AppendLine("saved into " + wop.filename);
        }
        else
        {
            Gen g = new Gen();
            foreach (var table in ds.tables)
            {
                // Each table's file is folder\table-tag followed by the extension, with tag taken
                // from a fresh Gen.
                string f = wop.foldername + @"\" + table.name + "-" + g.tag + wop.extenstion;
                WriteToFile(f, Transform(table.data));
                sb.AppendLine(f + " created.");
            }
        }

        return sb.ToString();
    }

    private string Transform(List<Dictionary<string, string>> data)
    {
        StringBuilder content = new StringBuilder(header);
        // start and end both begin at the current time and are moved to the rows' dates.
        DateTime start = DateTime.Now;
        DateTime end = DateTime.Now;
        // Stays true until the first date earlier than now is found; that date then sets end as
        // well, so end stops sitting at now. Example: rows dated Jan 5 and Jan 10 set start and
        // end to Jan 5, then end to Jan 10.
        bool hadChanges = true;
        StringBuilder bankStatements = new StringBuilder();

        foreach (var line in data)
        {
            // A DTPOSTED value that is missing or cannot be parsed counts (and is written) as the
            // current start, so it never widens the range.
            DateTime DTPOSTED = ParseDate(Prop("DTPOSTED", line, ""), start);
            // min date
            if (DTPOSTED < start)
            {

                start = DTPOSTED;
                if (hadChanges)
                {
                    end = DTPOSTED;
                    hadChanges = false;
                }
            }
            // max date
            if (DTPOSTED > end) end = DTPOSTED;

            // Each row becomes one STMTTRN block; tag values come from the row columns of the same
            // name, with the third Prop argument as the default.
            bankStatements.AppendLine(indent + "<STMTTRN>");
            bankStatements.AppendLine(indent + "    <TRNTYPE>" + Prop("TRNTYPE", line, "OTHER") + "</TRNTYPE>");
            bankStatements.AppendLine(indent + "    <DTPOSTED>" + FormatDate(DTPOSTED) + "</DTPOSTED>");
            bankStatements.AppendLine(indent + "    <TRNAMT>" + Prop("TRNAMT", line, "0") + "</TRNAMT>");
            bankStatements.AppendLine(indent + "    <FITID>" + Prop("FITID", line, "") + "</FITID>");
            bankStatements.AppendLine(indent + "    <CHECKNUM>" + Prop("CHECKNUM", line, "") + "</CHECKNUM>");
            bankStatements.AppendLine(indent + "    <REFNUM>" + Prop("REFNUM", line, "") + "</REFNUM>");
            bankStatements.AppendLine(indent + "    <MEMO>" + Prop("MEMO", line, "") + "</MEMO>");
            bankStatements.AppendLine(indent + "</STMTTRN>");
        }

        // bankData is filled only after the loop because DTSTART and DTEND need every row's date;
        // DTSERVER is also given end, and the other fields come from options through O.
        content.AppendLine(String.Format(bankData,
            FormatDate(end),
            O("ORG"),
            O("CURDEF"),
            FormatDate(start),
            FormatDate(end),
            O("BANKID"),
            O("BRANCHID"),
            O("ACCTID"),
            O("ACCTTYPE")
            ));
        content.AppendLine(bankStatements.ToString());
        // A DTASOF option that cannot be parsed falls back to end.
        content.AppendLine(String.Format(footer,
            O("BALAMT"),
            FormatDate(ParseDate(O("DTASOF"), end))));

        return content.ToString();
    }

    /// <summary>
    /// Example: 2023-01-05 at midnight gives 20230105000000.
    /// </summary>
    public string FormatDate(DateTime d)
    {
        string s = "";
        // DateTime.MinValue gives an empty string rather than a year-one timestamp.
        if (d != DateTime.MinValue)
        {
            s = d.ToString(dateFormat);
        }
        return s;
    }
    public string O(string key)
    {
        // Option names carry a Val4 prefix: O("ORG") reads option Val4ORG.
        return m.O<string>("Val4" + key);
    }

    public DateTime ParseDate(string v, DateTime d) // parse date
    {
        DateTime outdate;
        // Parses with the current culture (null provider) and allows surrounding whitespace; on
        // failure the fallback d is returned unchanged.
        if (DateTime.TryParse(v, null, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out outdate))
        {
            d = outdate;
        }
        return d;
    }
    /// <summary>
    /// Four tabs go before each STMTTRN line, and its child tags add four spaces more.
    /// </summary>
    public static string indent = "\t\t\t\t";


}// class Ofx
