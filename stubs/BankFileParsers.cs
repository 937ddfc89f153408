// Stand-in for the BankFileParsers library (not served by any registry): a small BAI2 reader with
// only the members src/Bai2.cs uses. BaiParser reads the comma-separated records 01, 02, 03, 16, 49,
// 98 and 99 (88 continuations joined to the record they continue); BaiTranslator turns them into
// one SummaryHeader per account amount of an 03 record and one DetailSummary per 16 record, with
// group as-of dates, the file creation date and time, implied decimals and type-code descriptions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BankFileParsers
{
    /// <summary>One record: its code and its text after the code, one part per physical line.</summary>
    public class BaiRecord
    {
        public string Code;
        public List<string> Parts = new List<string>();
    }

    public class BaiAccount
    {
        public BaiRecord Identifier;
        public List<BaiRecord> Details = new List<BaiRecord>();
        public BaiRecord Trailer;
    }

    public class BaiGroup
    {
        public BaiRecord Header;
        public List<BaiAccount> Accounts = new List<BaiAccount>();
        public BaiRecord Trailer;
    }

    public class BaiFile
    {
        public BaiRecord Header;
        public List<BaiGroup> Groups = new List<BaiGroup>();
        public BaiRecord Trailer;
    }

    public class BaiParser
    {
        public BaiFile Parse(string fileName)
        {
            var file = new BaiFile();
            BaiGroup group = null;
            BaiAccount account = null;
            BaiRecord last = null;
            int n = 0;
            foreach (var raw in File.ReadLines(fileName))
            {
                n++;
                var line = raw.Trim();
                if (line.Length == 0)
                    continue;
                int comma = line.IndexOf(',');
                string code = comma < 0 ? line.TrimEnd('/') : line.Substring(0, comma);
                string rest = comma < 0 ? "" : line.Substring(comma + 1);
                if (code == "88")
                {
                    if (last == null)
                        throw new InvalidDataException($"BAI2 line {n}: continuation without a record");
                    last.Parts.Add(Cut(last.Code, rest));
                    continue;
                }
                var rec = new BaiRecord { Code = code };
                rec.Parts.Add(Cut(code, rest));
                last = rec;
                switch (code)
                {
                    case "01": file.Header = rec; break;
                    case "02": group = new BaiGroup { Header = rec }; file.Groups.Add(group); break;
                    case "03":
                        account = new BaiAccount { Identifier = rec };
                        Need(group, n).Accounts.Add(account);
                        break;
                    case "16": Need(account, n).Details.Add(rec); break;
                    case "49": Need(account, n).Trailer = rec; account = null; break;
                    case "98": Need(group, n).Trailer = rec; group = null; break;
                    case "99": file.Trailer = rec; break;
                    default: throw new InvalidDataException($"BAI2 line {n}: unknown record code '{code}'");
                }
            }
            if (file.Header == null)
                throw new InvalidDataException("Not a BAI2 file: no 01 file header record");
            return file;
        }

        static T Need<T>(T container, int n) where T : class
        {
            if (container == null)
                throw new InvalidDataException($"BAI2 line {n}: record out of order");
            return container;
        }

        // A "/" ends a record. The text field of a 16 record may itself hold slashes, so there only
        // a final one is dropped.
        static string Cut(string code, string text)
        {
            if (code == "16")
                return text.EndsWith("/") ? text.Substring(0, text.Length - 1) : text;
            int slash = text.IndexOf('/');
            return slash < 0 ? text : text.Substring(0, slash);
        }
    }

    public class SummaryHeader
    {
        public DateTime Date;
        public DateTime CreationDate;
        public string SenderIdentification;
        public string ReceiverIndetification;
        public string FileIdentificationNumber;
        public string CurrencyCode;
        public string CustomerAccountNumber;
        public decimal Amount;
        public string Count;
        public string FundType;
        public string TypeCode;
        public string TypeDescription;
    }

    public class DetailSummary
    {
        public DateTime Date;
        public DateTime CreationDate;
        public string FileIdentificationNumber;
        public decimal Amount;
        public string CustomerAccountNumber;
        public string SenderIdentification;
        public string BankReferenceNumber;
        public string CustomerReferenceNumber;
        public string Text;
        public string TypeCode;
        public string TypeDescription;
        public string FundType;
        public string Immediate;
        public string OneDay;
        public string TwoOrMoreDays;
    }

    public class TranslatedBaiFile
    {
        public List<SummaryHeader> Summaries = new List<SummaryHeader>();
        public List<DetailSummary> Details = new List<DetailSummary>();
    }

    public static class BaiTranslator
    {
        /// <summary>Reads the comma-separated fields of a record across its continuation lines.</summary>
        class Fields
        {
            readonly List<string[]> parts;
            int part;
            int pos;
            public Fields(BaiRecord r)
            {
                parts = (r?.Parts ?? new List<string>()).Where(p => p.Length > 0).Select(p => p.Split(',')).ToList();
            }
            public bool More
            {
                get
                {
                    while (part < parts.Count && pos >= parts[part].Length) { part++; pos = 0; }
                    return part < parts.Count;
                }
            }
            public string Next() => More ? parts[part][pos++].Trim() : "";
            /// <summary>The text field: the rest of the record, continuation lines joined by a space.</summary>
            public string Rest()
            {
                var rest = new List<string>();
                if (More)
                {
                    rest.Add(string.Join(",", parts[part].Skip(pos)));
                    rest.AddRange(parts.Skip(part + 1).Select(p => string.Join(",", p)));
                }
                part = parts.Count;
                return string.Join(" ", rest.Select(t => t.Trim())).Trim();
            }
        }

        class Funds
        {
            public string Type, Immediate, OneDay, TwoOrMoreDays;
        }

        public static TranslatedBaiFile Translate(BaiFile file)
        {
            var ret = new TranslatedBaiFile();
            var h = new Fields(file.Header);
            string sender = h.Next(), receiver = h.Next();
            var created = Date(h.Next(), h.Next(), DateTime.MinValue);
            string fileId = h.Next();
            foreach (var g in file.Groups)
            {
                var gh = new Fields(g.Header);
                gh.Next(); gh.Next(); gh.Next(); // ultimate receiver, originator, group status
                var asOf = Date(gh.Next(), "", created.Date);
                gh.Next(); // as-of time
                var groupCurrency = gh.Next();
                foreach (var a in g.Accounts)
                {
                    var ar = new Fields(a.Identifier);
                    string accountNumber = ar.Next();
                    string currency = First(ar.Next(), groupCurrency, "USD");
                    while (ar.More)
                    {
                        string type = ar.Next(), amount = ar.Next(), count = ar.Next();
                        var funds = ReadFunds(ar, currency);
                        if (type.Length == 0)
                            continue;
                        ret.Summaries.Add(new SummaryHeader
                        {
                            Date = asOf, CreationDate = created, SenderIdentification = sender,
                            ReceiverIndetification = receiver, FileIdentificationNumber = fileId,
                            CurrencyCode = currency, CustomerAccountNumber = accountNumber,
                            Amount = Amount(amount, currency), Count = count, FundType = funds.Type,
                            TypeCode = type, TypeDescription = Describe(type)
                        });
                    }
                    foreach (var d in a.Details)
                    {
                        var dr = new Fields(d);
                        string type = dr.Next(), amount = dr.Next();
                        var funds = ReadFunds(dr, currency);
                        ret.Details.Add(new DetailSummary
                        {
                            Date = asOf, CreationDate = created, FileIdentificationNumber = fileId,
                            Amount = Amount(amount, currency), CustomerAccountNumber = accountNumber,
                            SenderIdentification = sender, TypeCode = type, TypeDescription = Describe(type),
                            FundType = funds.Type, Immediate = funds.Immediate, OneDay = funds.OneDay,
                            TwoOrMoreDays = funds.TwoOrMoreDays,
                            BankReferenceNumber = dr.Next(), CustomerReferenceNumber = dr.Next(), Text = dr.Rest()
                        });
                    }
                }
            }
            return ret;
        }

        public static IEnumerable<SummaryHeader> GetSummaryInformation(TranslatedBaiFile file) => file.Summaries;

        public static IEnumerable<DetailSummary> GetDetailInformation(TranslatedBaiFile file) => file.Details;

        // Funds type S carries three amounts, V a value date and time, D a count of day/amount pairs.
        static Funds ReadFunds(Fields r, string currency)
        {
            var f = new Funds { Type = r.Next() };
            switch (f.Type.ToUpperInvariant())
            {
                case "S":
                    f.Immediate = Amount(r.Next(), currency).ToString(CultureInfo.InvariantCulture);
                    f.OneDay = Amount(r.Next(), currency).ToString(CultureInfo.InvariantCulture);
                    f.TwoOrMoreDays = Amount(r.Next(), currency).ToString(CultureInfo.InvariantCulture);
                    break;
                case "V":
                    r.Next(); r.Next();
                    break;
                case "D":
                    int.TryParse(r.Next(), out int pairs);
                    for (int i = 0; i < pairs; i++) { r.Next(); r.Next(); }
                    break;
            }
            return f;
        }

        static string First(params string[] values) => values.First(v => !string.IsNullOrEmpty(v));

        static readonly Dictionary<string, int> decimals = new Dictionary<string, int>
        {
            ["JPY"] = 0, ["KRW"] = 0, ["CLP"] = 0, ["ISK"] = 0, ["VND"] = 0, ["XAF"] = 0, ["XOF"] = 0,
            ["BHD"] = 3, ["KWD"] = 3, ["OMR"] = 3, ["JOD"] = 3, ["TND"] = 3, ["LYD"] = 3, ["IQD"] = 3,
        };

        /// <summary>Amounts carry no decimal point: the currency's minor-unit digits are implied.</summary>
        static decimal Amount(string s, string currency)
        {
            if (!decimal.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var v))
                return 0m;
            int places = decimals.TryGetValue(currency.ToUpperInvariant(), out var p) ? p : 2;
            for (int i = 0; i < places; i++)
                v /= 10m;
            return v;
        }

        /// <summary>YYMMDD plus an optional HHMM (2400 and 9999 mean end of day, kept as the date).</summary>
        static DateTime Date(string date, string time, DateTime fallback)
        {
            if (!DateTime.TryParseExact(date, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                return fallback;
            if (time?.Length == 4 && int.TryParse(time.Substring(0, 2), out int hh) && int.TryParse(time.Substring(2), out int mm) && hh < 24 && mm < 60)
                d = d.AddHours(hh).AddMinutes(mm);
            return d;
        }

        static readonly Dictionary<string, string> descriptions = new Dictionary<string, string>
        {
            ["010"] = "Opening Ledger", ["015"] = "Closing Ledger", ["020"] = "Average Closing Ledger MTD",
            ["025"] = "Average Closing Ledger YTD", ["030"] = "Current Ledger", ["040"] = "Opening Available",
            ["045"] = "Closing Available", ["050"] = "Average Closing Available MTD",
            ["055"] = "Average Closing Available YTD", ["060"] = "Current Available",
            ["100"] = "Total Credits", ["108"] = "Credit (Any Type)", ["115"] = "Lockbox Deposit",
            ["140"] = "Total ACH Credits", ["142"] = "ACH Credit Received", ["145"] = "ACH Concentration Credit",
            ["165"] = "Preauthorized ACH Credit", ["195"] = "Incoming Money Transfer",
            ["206"] = "Book Transfer Credit", ["208"] = "International Money Transfer Credit",
            ["275"] = "ZBA Credit", ["301"] = "Commercial Deposit", ["354"] = "Interest Credit",
            ["399"] = "Miscellaneous Credit", ["400"] = "Total Debits", ["409"] = "Debit (Any Type)",
            ["451"] = "ACH Debit Received", ["455"] = "Preauthorized ACH Debit", ["475"] = "Check Paid",
            ["495"] = "Outgoing Money Transfer", ["506"] = "Book Transfer Debit",
            ["508"] = "International Money Transfer Debit", ["575"] = "ZBA Debit",
            ["698"] = "Miscellaneous Fees", ["699"] = "Miscellaneous Debit",
        };

        /// <summary>Known codes by name; others by their range (status, credit, debit, loan, custom).</summary>
        static string Describe(string code)
        {
            if (descriptions.TryGetValue(code, out var d))
                return d;
            if (!int.TryParse(code, out int c))
                return null;
            return c < 100 ? "Account Status" : c < 400 ? "Credit" : c < 700 ? "Debit"
                : c < 900 ? "Loan" : "Customized";
        }
    }
}
