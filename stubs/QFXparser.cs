// Stand-in for the QFXparser library (a modified copy in the original, whose constructor takes the
// program's Manager; not served by any registry): reads a QFX/OFX file (1.x SGML through the Sgml
// stand-in, or 2.x XML) into a statement: account number, ledger balance and every STMTTRN
// transaction. Written for this project from the OFX file format; only the members its caller
// (Qfx in src/Qfx.cs) uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace QFXparser
{
    public class Balance
    {
        public decimal Amount { get; set; }
        public DateTime AsOf { get; set; }
    }

    public class StatementTransaction
    {
        public string Type { get; set; }
        public DateTime PostedOn { get; set; }
        public decimal Amount { get; set; }
        public string TransactionId { get; set; }
        public string RefNumber { get; set; }
        public string Name { get; set; }
        public string Memo { get; set; }
    }

    public class Statement
    {
        public string AccountNum { get; set; }
        public IEnumerable<StatementTransaction> Transactions { get; set; }
        /// <summary>Zero amount and DateTime.MinValue when the file has no LEDGERBAL.</summary>
        public Balance LedgerBalance { get; set; }
    }

    public class FileParser
    {
        readonly string text;

        /// <summary>Reads the file through the program's file operations.</summary>
        public FileParser(string path, Manager m)
        {
            text = new BaseFileOps(m).readFileBody(path);
        }

        /// <summary>
        /// The first ACCTID and LEDGERBAL of the file and all its STMTTRN elements; a file without
        /// them gives an empty statement. A file with no tags throws.
        /// </summary>
        public Statement BuildStatement()
        {
            int lt = text.IndexOf('<');
            if (lt < 0)
                throw new FormatException("No QFX body found");
            var sgml = new Sgml.SgmlReader { InputStream = new StringReader(text.Substring(lt)), DocType = "OFX" };
            var all = XDocument.Load(sgml).Descendants().ToList();

            var st = new Statement { LedgerBalance = new Balance() };
            var acct = all.FirstOrDefault(e => e.Name == "ACCTID");
            st.AccountNum = acct == null ? null : acct.Value.Trim();
            var bal = all.FirstOrDefault(e => e.Name == "LEDGERBAL");
            if (bal != null)
            {
                st.LedgerBalance.Amount = Dec(Val(bal, "BALAMT"));
                st.LedgerBalance.AsOf = Date(Val(bal, "DTASOF"));
            }
            st.Transactions = all.Where(e => e.Name == "STMTTRN").Select(t => new StatementTransaction
            {
                Type = Val(t, "TRNTYPE"),
                PostedOn = Date(Val(t, "DTPOSTED")),
                Amount = Dec(Val(t, "TRNAMT")),
                TransactionId = Val(t, "FITID"),
                RefNumber = Val(t, "REFNUM"),
                Name = Val(t, "NAME"),
                Memo = Val(t, "MEMO")
            }).ToList();
            return st;
        }

        static string Val(XElement e, string name)
        {
            var c = e.Element(name);
            return c == null ? null : c.Value.Trim();
        }

        static decimal Dec(string v)
        {
            decimal d;
            return decimal.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : 0m;
        }

        /// <summary>yyyyMMdd[HHmmss][.xxx][tz] → date and time as written; unreadable → MinValue.</summary>
        static DateTime Date(string v)
        {
            string digits = new string((v ?? "").TakeWhile(char.IsDigit).ToArray());
            if (digits.Length < 8)
                return DateTime.MinValue;
            digits = digits.Length >= 14 ? digits.Substring(0, 14) : digits.Substring(0, 8) + "000000";
            DateTime d;
            return DateTime.TryParseExact(digits, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : DateTime.MinValue;
        }
    }
}
