// Stand-in for the CodaParser library (not served by any registry): a small reader of Belgian CODA
// (version 2) bank statement files with only the members src/Coda.cs uses. Each 128-character
// record is read by its fixed positions: 0 header, 1 old balance, 21/22/23 movement, 31/32/33
// information, 4 free communication, 8 new balance, 9 trailer; every 0 … 9 block is one Statement
// whose Transactions are its movements (one per 21 record, with the counterparty of 22/23 and a
// SEPA direct debit read from a structured communication of type 127).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CodaParser.Statements;
using CodaParser.Values;

namespace CodaParser.Values
{
    public class SepaDirectDebit
    {
        public DateTime SettlementDate;
        /// <summary>0 unspecified, 1 recurrent, 2 one-off, 3 first, 4 last.</summary>
        public int Type;
        /// <summary>0 unspecified, 1 SEPA core, 2 SEPA B2B.</summary>
        public int Scheme;
        /// <summary>0 paid, otherwise the reason for refusal.</summary>
        public int PaidReason;
        public string CreditorIdentificationCode;
        public string MandateReference;
    }
}

namespace CodaParser.Statements
{
    public class AccountOtherParty
    {
        public string Name;
        public string CurrencyCode;
        public string Number;
        public string Bic;
    }

    public class Transaction
    {
        public int StatementSequence;
        public int TransactionSequence;
        public decimal Amount;
        public DateTime TransactionDate;
        public SepaDirectDebit SepaDirectDebit;
        /// <summary>The counterparty from records 22/23; null when the movement names none.</summary>
        public AccountOtherParty Account;
    }

    public class Statement
    {
        public List<Transaction> Transactions = new List<Transaction>();
    }
}

namespace CodaParser
{
    public class Parser
    {
        public IEnumerable<Statement> ParseFile(string path)
        {
            var ret = new List<Statement>();
            Statement st = null;
            Transaction tr = null;
            string communication = "";
            int statementSeq = 0;
            int n = 0;
            foreach (var raw in File.ReadLines(path))
            {
                n++;
                if (raw.Trim().Length == 0)
                    continue;
                var l = raw.PadRight(128);
                string code = l[0] == '2' || l[0] == '3' ? l.Substring(0, 2) : l.Substring(0, 1);
                if (code != "0" && st == null)
                    throw new InvalidDataException($"CODA line {n}: record {code} before the 0 header record");
                switch (code)
                {
                    case "0":
                        st = new Statement();
                        ret.Add(st);
                        tr = null;
                        break;
                    case "1":
                        statementSeq = Int(F(l, 126, 3));
                        break;
                    case "21":
                        Sepa(tr, communication);
                        tr = new Transaction
                        {
                            StatementSequence = statementSeq,
                            TransactionSequence = Int(F(l, 3, 4)),
                            Amount = Amount(l[31], F(l, 33, 15)),
                            TransactionDate = Date(F(l, 116, 6)),
                        };
                        st.Transactions.Add(tr);
                        // type 1 = structured: a 3-digit kind then the text, continued in 22 and 23
                        communication = l[61] == '1' ? l.Substring(62, 53) : "";
                        break;
                    case "22":
                        Need(tr, n);
                        if (communication.Length > 0)
                            communication += l.Substring(10, 53);
                        var bic = F(l, 99, 11);
                        if (bic.Length > 0)
                            Party(tr).Bic = bic;
                        break;
                    case "23":
                        Need(tr, n);
                        if (communication.Length > 0)
                            communication += l.Substring(82, 43);
                        var number = F(l, 11, 34);
                        var currency = F(l, 45, 3);
                        var name = F(l, 48, 35);
                        if (number.Length + currency.Length + name.Length > 0)
                        {
                            var p = Party(tr);
                            p.Number = number;
                            p.CurrencyCode = currency;
                            p.Name = name;
                        }
                        break;
                    case "31": case "32": case "33": case "4": case "8":
                        break;
                    case "9":
                        Sepa(tr, communication);
                        tr = null;
                        communication = "";
                        st = null;
                        break;
                    default:
                        throw new InvalidDataException($"CODA line {n}: unknown record type '{code}'");
                }
            }
            Sepa(tr, communication);
            return ret;
        }

        static void Need(Transaction tr, int n)
        {
            if (tr == null)
                throw new InvalidDataException($"CODA line {n}: movement continuation without a 21 record");
        }

        static AccountOtherParty Party(Transaction tr) => tr.Account ??= new AccountOtherParty();

        // Type 127, European direct debit: settlement date, type, scheme, paid/reason, creditor id,
        // mandate reference (positions within the joined structured communication).
        static void Sepa(Transaction tr, string c)
        {
            if (tr == null || c.Length < 3 + 6 + 3 + 70 || !c.StartsWith("127"))
                return;
            tr.SepaDirectDebit = new SepaDirectDebit
            {
                SettlementDate = Date(c.Substring(3, 6)),
                Type = Int(c.Substring(9, 1)),
                Scheme = Int(c.Substring(10, 1)),
                PaidReason = Int(c.Substring(11, 1)),
                CreditorIdentificationCode = c.Substring(12, 35).Trim(),
                MandateReference = c.Substring(47, 35).Trim(),
            };
        }

        /// <summary>The field at 1-based position <paramref name="pos"/>, trimmed.</summary>
        static string F(string l, int pos, int len) => l.Substring(pos - 1, len).Trim();

        static int Int(string s) => int.TryParse(s, out int v) ? v : 0;

        /// <summary>15 digits with three implied decimals; sign 1 is a debit.</summary>
        static decimal Amount(char sign, string digits)
        {
            decimal v = decimal.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out var d) ? d / 1000m : 0m;
            return sign == '1' ? -v : v;
        }

        static DateTime Date(string ddmmyy) =>
            DateTime.TryParseExact(ddmmyy, "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;
    }
}
