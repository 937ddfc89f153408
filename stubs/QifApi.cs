// Stand-in for the QifApi library (a modified copy in the original; not served by any registry):
// imports Quicken Interchange Format files into ten typed lists (bank, cash, credit card,
// investment, asset, liability, account list, category list, class list, memorized transactions)
// whose records give their fields through the project's IDictorable, and exports bank
// transactions. Dates and amounts are read into one form (yyyy-MM-dd, invariant decimals).
// Written for this project from the QIF file format; only the members its caller
// (Qif in src/Qif.cs) uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using QifApi.Config;
using QifApi.Transactions;

/// <summary>A record that can give its fields as a row (name → value).</summary>
public interface IDictorable
{
    Dictionary<string, string> toDict();
}

namespace QifApi.Config
{
    public class Configuration
    {
        public WriteDecimalFormatMode WriteDecimalFormatMode { get; set; } = WriteDecimalFormatMode.Default;
        public NumberFormatInfo CustomWriteDecimalFormat { get; set; }
    }
}

namespace QifApi
{
    /// <summary>Default writes amounts in the current culture; Custom in CustomWriteDecimalFormat.</summary>
    public enum WriteDecimalFormatMode { Default, Custom }

    public class QifDom
    {
        readonly Configuration config;

        public QifDom(Configuration config)
        {
            this.config = config ?? new Configuration();
        }

        public List<BasicTransaction> BankTransactions { get; } = new List<BasicTransaction>();
        public List<BasicTransaction> CashTransactions { get; } = new List<BasicTransaction>();
        public List<BasicTransaction> CreditCardTransactions { get; } = new List<BasicTransaction>();
        public List<InvestmentTransaction> InvestmentTransactions { get; } = new List<InvestmentTransaction>();
        public List<BasicTransaction> AssetTransactions { get; } = new List<BasicTransaction>();
        public List<BasicTransaction> LiabilityTransactions { get; } = new List<BasicTransaction>();
        public List<AccountListTransaction> AccountListTransactions { get; } = new List<AccountListTransaction>();
        public List<CategoryListTransaction> CategoryListTransactions { get; } = new List<CategoryListTransaction>();
        public List<ClassListTransaction> ClassListTransactions { get; } = new List<ClassListTransaction>();
        public List<MemorizedTransactionListTransaction> MemorizedTransactionListTransactions { get; } = new List<MemorizedTransactionListTransaction>();

        /// <summary>
        /// Reads the file: "!Type:..." / "!Account" lines choose the list, each line is a field
        /// code letter plus its value, "^" ends a record. Records of unknown types are skipped.
        /// </summary>
        public void Import(string path)
        {
            QifRecord rec = null;
            Func<QifRecord> make = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.TrimEnd();
                if (line.Trim().Length == 0)
                    continue;
                if (line.StartsWith("!"))
                {
                    string h = line.Trim().ToLowerInvariant();
                    if (h.StartsWith("!option") || h.StartsWith("!clear"))
                        continue;
                    make = Maker(h);
                    rec = null;
                    continue;
                }
                if (make == null)
                    continue;
                if (line.StartsWith("^"))
                {
                    rec = null;
                    continue;
                }
                if (rec == null)
                    rec = make();
                rec.Read(line[0], line.Substring(1));
            }
        }

        Func<QifRecord> Maker(string header)
        {
            switch (header.Replace(" ", ""))
            {
                case "!type:bank": return () => Add(BankTransactions, new BasicTransaction());
                case "!type:cash": return () => Add(CashTransactions, new BasicTransaction());
                case "!type:ccard": return () => Add(CreditCardTransactions, new BasicTransaction());
                case "!type:invst": return () => Add(InvestmentTransactions, new InvestmentTransaction());
                case "!type:otha": return () => Add(AssetTransactions, new BasicTransaction());
                case "!type:othl": return () => Add(LiabilityTransactions, new BasicTransaction());
                case "!account": return () => Add(AccountListTransactions, new AccountListTransaction());
                case "!type:cat": return () => Add(CategoryListTransactions, new CategoryListTransaction());
                case "!type:class": return () => Add(ClassListTransactions, new ClassListTransaction());
                case "!type:memorized": return () => Add(MemorizedTransactionListTransactions, new MemorizedTransactionListTransaction());
            }
            return null;
        }

        static T Add<T>(List<T> list, T rec)
        {
            list.Add(rec);
            return rec;
        }

        /// <summary>Writes "!Type:Bank" and the bank transactions (D, T, C, N, P, M, L, ^).</summary>
        public void Export(string path, Encoding encoding)
        {
            IFormatProvider fmt = config.WriteDecimalFormatMode == WriteDecimalFormatMode.Custom && config.CustomWriteDecimalFormat != null
                ? config.CustomWriteDecimalFormat : (IFormatProvider)CultureInfo.CurrentCulture;
            var sb = new StringBuilder();
            sb.Append("!Type:Bank\r\n");
            foreach (var t in BankTransactions)
            {
                sb.Append('D').Append(t.Date).Append("\r\n");
                sb.Append('T').Append(t.Amount.ToString(fmt)).Append("\r\n");
                if (!string.IsNullOrEmpty(t.ClearedStatus)) sb.Append('C').Append(t.ClearedStatus).Append("\r\n");
                if (!string.IsNullOrEmpty(t.Number)) sb.Append('N').Append(t.Number).Append("\r\n");
                if (!string.IsNullOrEmpty(t.Payee)) sb.Append('P').Append(t.Payee).Append("\r\n");
                if (!string.IsNullOrEmpty(t.Memo)) sb.Append('M').Append(t.Memo).Append("\r\n");
                if (!string.IsNullOrEmpty(t.Category)) sb.Append('L').Append(t.Category).Append("\r\n");
                sb.Append("^\r\n");
            }
            File.WriteAllText(path, sb.ToString(), encoding);
        }
    }
}

namespace QifApi.Transactions
{
    /// <summary>A record of named fields in the order read; toDict gives them.</summary>
    public abstract class QifRecord : IDictorable
    {
        protected readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        /// <summary>Field name for a QIF code letter in this record type, or null to ignore it.</summary>
        protected abstract string Name(char code);

        int split;

        public virtual void Read(char code, string value)
        {
            string name = Name(code);
            if (name == null)
                return;
            string key = name;
            if (name.StartsWith("Split"))
            {
                // a split starts at S (category), then E (memo) and $ (amount): Split..., Split...2, ...
                if (code == 'S' || split == 0 || fields.ContainsKey(name + (split > 1 ? split.ToString() : "")))
                    split++;
                key = name + (split > 1 ? split.ToString() : "");
            }
            else if (name == "Amount" && fields.ContainsKey(name))
                return; // U repeats T
            else
                for (int i = 2; fields.ContainsKey(key); i++)
                    key = name + i; // more address lines: Address, Address2, ...
            value = value.Trim();
            if (name == "Date")
                value = NormDate(value);
            else if (name.Contains("Amount"))
                value = NormAmount(value);
            fields[key] = value;
        }

        /// <summary>
        /// An amount with '.' or ',' as the decimal mark (the last mark, unless ',' has three digits
        /// after it) and the other as thousands mark → invariant text; other text stays as written.
        /// </summary>
        static string NormAmount(string v)
        {
            string s = v.Replace(" ", "");
            int last = s.LastIndexOfAny(new[] { '.', ',' });
            if (last >= 0 && s[last] == ',' && (s.Length - last - 1 != 3 || s.IndexOf('.') >= 0))
                s = s.Replace(".", "").Replace(',', '.');
            else
                s = s.Replace(",", "");
            decimal d;
            return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d.ToString(CultureInfo.InvariantCulture) : v;
        }

        /// <summary>
        /// QIF dates (M/D'YY for 2000 on, M/D/YY, M/D/YYYY, D.M.YYYY; spaces allowed) → yyyy-MM-dd;
        /// other text stays as written.
        /// </summary>
        static string NormDate(string v)
        {
            var m = Regex.Match(v.Replace(" ", ""), @"^(\d{1,2})([/.-])(\d{1,2})([/'.-])(\d{2}|\d{4})$");
            if (!m.Success)
                return v;
            int a = int.Parse(m.Groups[1].Value), b = int.Parse(m.Groups[3].Value), y = int.Parse(m.Groups[5].Value);
            if (m.Groups[5].Value.Length == 2)
                y = m.Groups[4].Value == "'" ? 2000 + y : CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(y);
            int month = a, day = b;
            if (m.Groups[2].Value == "." || (a > 12 && b <= 12)) { month = b; day = a; }
            if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(y, month))
                return v;
            return new DateTime(y, month, day).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        protected string Get(string name)
        {
            string v;
            return fields.TryGetValue(name, out v) ? v : "";
        }

        protected void Set(string name, string value)
        {
            if (string.IsNullOrEmpty(value)) fields.Remove(name); else fields[name] = value;
        }

        public Dictionary<string, string> toDict()
        {
            return new Dictionary<string, string>(fields);
        }
    }

    /// <summary>Bank, cash, credit card, asset and liability transactions.</summary>
    public class BasicTransaction : QifRecord
    {
        protected override string Name(char code)
        {
            switch (code)
            {
                case 'D': return "Date";
                case 'T': case 'U': return "Amount";
                case 'C': return "ClearedStatus";
                case 'N': return "Number";
                case 'P': return "Payee";
                case 'M': return "Memo";
                case 'A': return "Address";
                case 'L': return "Category";
                case 'S': return "SplitCategory";
                case 'E': return "SplitMemo";
                case '$': return "SplitAmount";
            }
            return null;
        }

        /// <summary>The date as text: read as yyyy-MM-dd when it is a QIF date, written as given.</summary>
        public string Date { get { return Get("Date"); } set { Set("Date", value); } }
        public decimal Amount
        {
            get { decimal d; return decimal.TryParse(Get("Amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d : 0m; }
            set { fields["Amount"] = value.ToString(CultureInfo.InvariantCulture); }
        }
        public string ClearedStatus { get { return Get("ClearedStatus"); } set { Set("ClearedStatus", value); } }
        public string Number { get { return Get("Number"); } set { Set("Number", value); } }
        public string Payee { get { return Get("Payee"); } set { Set("Payee", value); } }
        public string Memo { get { return Get("Memo"); } set { Set("Memo", value); } }
        public string Category { get { return Get("Category"); } set { Set("Category", value); } }
    }

    public class InvestmentTransaction : QifRecord
    {
        protected override string Name(char code)
        {
            switch (code)
            {
                case 'D': return "Date";
                case 'N': return "Action";
                case 'Y': return "Security";
                case 'I': return "Price";
                case 'Q': return "Quantity";
                case 'T': case 'U': return "Amount";
                case 'C': return "ClearedStatus";
                case 'P': return "TextFirstLine";
                case 'M': return "Memo";
                case 'O': return "Commission";
                case 'L': return "AccountForTransfer";
                case '$': return "AmountTransferred";
            }
            return null;
        }

    }

    public class AccountListTransaction : QifRecord
    {
        protected override string Name(char code)
        {
            switch (code)
            {
                case 'N': return "Name";
                case 'T': return "Type";
                case 'D': return "Description";
                case 'L': return "CreditLimit";
                case '/': return "StatementBalanceDate";
                case '$': return "StatementBalance";
            }
            return null;
        }
    }

    public class CategoryListTransaction : QifRecord
    {
        protected override string Name(char code)
        {
            switch (code)
            {
                case 'N': return "Name";
                case 'D': return "Description";
                case 'T': return "TaxRelated";
                case 'I': return "IncomeCategory";
                case 'E': return "ExpenseCategory";
                case 'B': return "BudgetAmount";
                case 'R': return "TaxSchedule";
            }
            return null;
        }

        public override void Read(char code, string value)
        {
            // T, I and E are flags: present means yes
            base.Read(code, (code == 'T' || code == 'I' || code == 'E') && value.Trim().Length == 0 ? "True" : value);
        }
    }

    public class ClassListTransaction : QifRecord
    {
        protected override string Name(char code)
        {
            switch (code)
            {
                case 'N': return "ClassName";
                case 'D': return "Description";
            }
            return null;
        }
    }

    /// <summary>Memorized transactions: the bank fields plus K (type) and the amortization fields.</summary>
    public class MemorizedTransactionListTransaction : BasicTransaction
    {
        protected override string Name(char code)
        {
            switch (code)
            {
                case 'K': return "Type";
                case '1': return "AmortizationFirstPaymentDate";
                case '2': return "AmortizationTotalYears";
                case '3': return "AmortizationCurrentPayment";
                case '4': return "AmortizationPeriodsPerYear";
                case '5': return "AmortizationInterestRate";
                case '6': return "AmortizationCurrentLoanBalance";
                case '7': return "AmortizationOriginalLoanAmount";
            }
            return base.Name(code);
        }
    }
}
