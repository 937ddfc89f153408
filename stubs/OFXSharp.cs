// Stand-in for the OFXSharp library (not served by any registry): reads an OFX bank or credit-card
// statement, OFX 1.x (SGML, through the Sgml stand-in) or 2.x (XML), into an OFXDocument with its
// account, balances, sign-on data and transactions. Written for this project from the OFX file
// format; only the members its caller (Ofx in src/Ofx.cs) uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace OFXSharp
{
    public enum AccountType { BANK, CC, NA }
    public enum BankAccountType { CHECKING, SAVINGS, MONEYMRKT, CREDITLINE, CD, NA }
    public enum TransactionCorrectionType { REPLACE, DELETE }

    public class OFXDocument
    {
        public DateTime StatementStart { get; set; }
        public DateTime StatementEnd { get; set; }
        public AccountType AccType { get; set; }
        public string Currency { get; set; }
        public SignOn SignOn { get; set; }
        public Account Account { get; set; }
        public Balance Balance { get; set; }
        public IEnumerable<Transaction> Transactions { get; set; } = new List<Transaction>();
    }

    public class SignOn
    {
        public DateTime DTServer { get; set; }
        public string IntuBid { get; set; }
        public string Language { get; set; }
    }

    public class Account
    {
        public string AccountID { get; set; }
        public string AccountKey { get; set; }
        public AccountType AccountType { get; set; }
        public BankAccountType BankAccountType { get; set; }
        public string BankID { get; set; }
        public string BranchID { get; set; }
    }

    public class Balance
    {
        public decimal LedgerBalance { get; set; }
        public DateTime LedgerBalanceDate { get; set; }
        public decimal AvaliableBalance { get; set; }
        public DateTime AvaliableBalanceDate { get; set; }
    }

    public class Transaction
    {
        public string TransactionID { get; set; }
        public decimal Amount { get; set; }
        public string CheckNum { get; set; }
        public string Currency { get; set; }
        public DateTime Date { get; set; }
        public DateTime FundAvaliabilityDate { get; set; }
        public DateTime TransactionInitializationDate { get; set; }
        public string IncorrectTransactionID { get; set; }
        public TransactionCorrectionType? TransactionCorrectionAction { get; set; }
        public string Memo { get; set; }
        public string Name { get; set; }
        public string PayeeID { get; set; }
        public string ReferenceNumber { get; set; }
        public string ServerTransactionID { get; set; }
        public string Sic { get; set; }
        public Account TransactionSenderAccount { get; set; }
    }

    public class OFXDocumentParser
    {
        /// <summary>
        /// Reads the first statement (STMTRS or CCSTMTRS) of the file. A file without OFX body or
        /// statement throws.
        /// </summary>
        public OFXDocument Import(FileStream stream)
        {
            byte[] bytes;
            using (var ms = new MemoryStream()) { stream.CopyTo(ms); bytes = ms.ToArray(); }
            string head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 400)).ToUpperInvariant();
            var enc = head.Contains("UTF-8") ? Encoding.UTF8 : Encoding.Latin1;
            string text = enc.GetString(bytes);
            int lt = text.IndexOf('<');
            if (lt < 0)
                throw new FormatException("No OFX body found");

            var sgml = new Sgml.SgmlReader { InputStream = new StringReader(text.Substring(lt)), DocType = "OFX" };
            XElement ofx = XDocument.Load(sgml).Root;
            if (ofx == null || ofx.Name.LocalName != "OFX")
                throw new FormatException("No OFX element found");

            var doc = new OFXDocument();
            var stmt = ofx.Descendants().FirstOrDefault(e => e.Name.LocalName == "STMTRS" || e.Name.LocalName == "CCSTMTRS");
            if (stmt == null)
                throw new FormatException("No bank or credit card statement found");
            doc.AccType = stmt.Name.LocalName == "STMTRS" ? AccountType.BANK : AccountType.CC;
            doc.Currency = Val(stmt, "CURDEF");

            var sonrs = ofx.Descendants("SONRS").FirstOrDefault();
            if (sonrs != null)
                doc.SignOn = new SignOn
                {
                    DTServer = Date(Val(sonrs, "DTSERVER")),
                    Language = Val(sonrs, "LANGUAGE"),
                    IntuBid = Val(sonrs, "INTU.BID")
                };

            doc.Account = ReadAccount(stmt.Element("BANKACCTFROM") ?? stmt.Element("CCACCTFROM"));

            var list = stmt.Element("BANKTRANLIST");
            if (list != null)
            {
                doc.StatementStart = Date(Val(list, "DTSTART"));
                doc.StatementEnd = Date(Val(list, "DTEND"));
                doc.Transactions = list.Elements("STMTTRN").Select(ReadTransaction).ToList();
            }

            var ledger = stmt.Element("LEDGERBAL");
            var avail = stmt.Element("AVAILBAL");
            if (ledger != null || avail != null)
            {
                doc.Balance = new Balance();
                if (ledger != null)
                {
                    doc.Balance.LedgerBalance = Dec(Val(ledger, "BALAMT"));
                    doc.Balance.LedgerBalanceDate = Date(Val(ledger, "DTASOF"));
                }
                if (avail != null)
                {
                    doc.Balance.AvaliableBalance = Dec(Val(avail, "BALAMT"));
                    doc.Balance.AvaliableBalanceDate = Date(Val(avail, "DTASOF"));
                }
            }
            return doc;
        }

        static Account ReadAccount(XElement a)
        {
            if (a == null)
                return null;
            var acc = new Account
            {
                AccountID = Val(a, "ACCTID"),
                AccountKey = Val(a, "ACCTKEY"),
                BankID = Val(a, "BANKID"),
                BranchID = Val(a, "BRANCHID"),
                AccountType = a.Name.LocalName.StartsWith("CC") ? AccountType.CC : AccountType.BANK,
                BankAccountType = BankAccountType.NA
            };
            BankAccountType bt;
            if (Enum.TryParse(Val(a, "ACCTTYPE"), true, out bt))
                acc.BankAccountType = bt;
            return acc;
        }

        static Transaction ReadTransaction(XElement t)
        {
            var tr = new Transaction
            {
                TransactionID = Val(t, "FITID"),
                Amount = Dec(Val(t, "TRNAMT")),
                CheckNum = Val(t, "CHECKNUM"),
                Date = Date(Val(t, "DTPOSTED")),
                FundAvaliabilityDate = Date(Val(t, "DTAVAIL")),
                TransactionInitializationDate = Date(Val(t, "DTUSER")),
                IncorrectTransactionID = Val(t, "CORRECTFITID"),
                Memo = Val(t, "MEMO"),
                Name = Val(t, "NAME") ?? Val(t.Element("PAYEE"), "NAME"),
                PayeeID = Val(t, "PAYEEID"),
                ReferenceNumber = Val(t, "REFNUM"),
                ServerTransactionID = Val(t, "SRVRTID"),
                Sic = Val(t, "SIC"),
                Currency = Val(t.Element("CURRENCY") ?? t.Element("ORIGCURRENCY"), "CURSYM"),
                TransactionSenderAccount = ReadAccount(t.Element("BANKACCTTO") ?? t.Element("CCACCTTO"))
            };
            TransactionCorrectionType ca;
            if (Enum.TryParse(Val(t, "CORRECTACTION"), true, out ca))
                tr.TransactionCorrectionAction = ca;
            return tr;
        }

        static string Val(XElement parent, string name)
        {
            var e = parent == null ? null : parent.Element(name);
            return e == null ? null : e.Value.Trim();
        }

        static decimal Dec(string v)
        {
            decimal d;
            return decimal.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : 0m;
        }

        /// <summary>
        /// yyyyMMdd[HHmmss[.XXX]][[±hh:TZ]] → the date and time as written (the zone is not applied);
        /// missing or unreadable gives DateTime.MinValue.
        /// </summary>
        static DateTime Date(string v)
        {
            if (string.IsNullOrWhiteSpace(v))
                return DateTime.MinValue;
            int n = 0;
            while (n < v.Length && (char.IsDigit(v[n]) || v[n] == '.')) n++;
            string s = v.Substring(0, n);
            string[] forms = { "yyyyMMddHHmmss.fff", "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMdd" };
            DateTime d;
            foreach (var f in forms)
                if (s.Length >= f.Length && DateTime.TryParseExact(s.Substring(0, f.Length), f, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    return d;
            return DateTime.MinValue;
        }
    }
}
