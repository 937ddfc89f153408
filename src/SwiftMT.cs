using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SwiftMT.Domain.Entities.MT940Message
{
    /// <summary>
    /// One MT940 customer statement: header (:20:, :25:, :28C:, :60F:), one :61:/:86: pair a
    /// transaction, footer (:62F:, :64:), ended by "-". ToString gives the message text.
    /// </summary>
    public class MT940_Message
    {
        public MT940_Header MT940_Header { get; set; } = new MT940_Header();
        public List<MT940_TransactionBlock> MT940_TransactionBlocks { get; set; } = new List<MT940_TransactionBlock>();
        public MT940_Footer MT940_Footer { get; set; } = new MT940_Footer();

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(MT940_Header);
            foreach (var b in MT940_TransactionBlocks)
                sb.Append(b);
            sb.Append(MT940_Footer);
            sb.Append("-\r\n");
            return sb.ToString();
        }

        /// <summary>SWIFT amount: no sign, comma as the decimal mark (e.g. 1234,50).</summary>
        internal static string Amount(decimal a)
        {
            return Math.Abs(a).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
        }

        /// <summary>Balance field body: D/C mark, YYMMDD, currency, amount.</summary>
        internal static string Balance(string dc, DateTime date, string currency, decimal amount)
        {
            return (string.IsNullOrEmpty(dc) ? "C" : dc) + date.ToString("yyMMdd", CultureInfo.InvariantCulture) + currency + Amount(amount);
        }

        /// <summary>Text cut into lines of at most 65 characters, at spaces where it can.</summary>
        internal static IEnumerable<string> Lines65(string text)
        {
            text = (text ?? "").Trim();
            while (text.Length > 65)
            {
                int cut = text.LastIndexOf(' ', 65);
                if (cut <= 0) cut = 65;
                yield return text.Substring(0, cut);
                text = text.Substring(cut).TrimStart();
            }
            yield return text;
        }
    }

    public class MT940_Header
    {
        public string AccountNumber { get; set; }
        public string AccountOwnerName { get; set; }
        public string OpeningBalance_DebitCredit { get; set; }
        public DateTime OpeningBalance_Date { get; set; }
        public decimal OpeningBalance_Amount { get; set; }
        public string OpeningBalance_Currency { get; set; }

        /// <summary>:20: carries the owner name as the statement reference (16 characters at most).</summary>
        public override string ToString()
        {
            string reference = string.IsNullOrWhiteSpace(AccountOwnerName) ? "NONREF" : AccountOwnerName.Trim();
            if (reference.Length > 16) reference = reference.Substring(0, 16);
            return ":20:" + reference + "\r\n"
                + ":25:" + AccountNumber + "\r\n"
                + ":28C:00001/001\r\n"
                + ":60F:" + MT940_Message.Balance(OpeningBalance_DebitCredit, OpeningBalance_Date, OpeningBalance_Currency, OpeningBalance_Amount) + "\r\n";
        }
    }

    public class MT940_TransactionBlock
    {
        public DateTime TransactionLine_ValueDate { get; set; }
        public DateTime TransactionLine_BookingDate { get; set; }
        public string TransactionLine_DebitCredit { get; set; }
        /// <summary>Funds code: one character (the third letter of the currency by SWIFT).</summary>
        public string TransactionLine_CurrencyChar { get; set; }
        public decimal TransactionLine_Amount { get; set; }
        /// <summary>Goes to the supplementary details line of :61:.</summary>
        public string TransactionCodeDescription { get; set; }
        /// <summary>Three characters of the identification code after the type letter (default MSC).</summary>
        public string TransactionDetail_TransactionCode { get; set; }
        /// <summary>Type letter of the identification code: N, F or S (default N).</summary>
        public string TransactionDetail_TransactionType { get; set; }
        /// <summary>The customer reference of :61: (default NONREF).</summary>
        public string TransactionDetail_SequenceNumber { get; set; }
        /// <summary>The :86: information to the account owner.</summary>
        public string TransactionDetail_TransactionTitle { get; set; }

        /// <summary>
        /// :61:YYMMDDMMDD D/C [funds] amount type+code reference [newline details]; :86: title.
        /// </summary>
        public override string ToString()
        {
            string type = string.IsNullOrWhiteSpace(TransactionDetail_TransactionType) ? "N" : TransactionDetail_TransactionType.Trim().Substring(0, 1).ToUpperInvariant();
            string code = string.IsNullOrWhiteSpace(TransactionDetail_TransactionCode) ? "MSC" : (TransactionDetail_TransactionCode.Trim().ToUpperInvariant() + "XXX").Substring(0, 3);
            string reference = string.IsNullOrWhiteSpace(TransactionDetail_SequenceNumber) ? "NONREF" : TransactionDetail_SequenceNumber.Trim();
            if (reference.Length > 16) reference = reference.Substring(0, 16);
            var sb = new StringBuilder(":61:");
            sb.Append(TransactionLine_ValueDate.ToString("yyMMdd", CultureInfo.InvariantCulture));
            sb.Append(TransactionLine_BookingDate.ToString("MMdd", CultureInfo.InvariantCulture));
            sb.Append(string.IsNullOrEmpty(TransactionLine_DebitCredit) ? "D" : TransactionLine_DebitCredit);
            if (!string.IsNullOrWhiteSpace(TransactionLine_CurrencyChar) && char.IsLetter(TransactionLine_CurrencyChar.Trim()[0]))
                sb.Append(TransactionLine_CurrencyChar.Trim()[0]);
            sb.Append(MT940_Message.Amount(TransactionLine_Amount));
            sb.Append(type).Append(code).Append(reference).Append("\r\n");
            if (!string.IsNullOrWhiteSpace(TransactionCodeDescription))
            {
                string det = TransactionCodeDescription.Trim();
                sb.Append(det.Length > 34 ? det.Substring(0, 34) : det).Append("\r\n");
            }
            if (!string.IsNullOrWhiteSpace(TransactionDetail_TransactionTitle))
            {
                string pre = ":86:";
                int n = 0;
                foreach (var l in MT940_Message.Lines65(TransactionDetail_TransactionTitle))
                {
                    if (n++ == 6) break;
                    sb.Append(pre).Append(l).Append("\r\n");
                    pre = "";
                }
            }
            return sb.ToString();
        }
    }

    public class MT940_Footer
    {
        public string ClosingBalance_DebitCredit { get; set; }
        public DateTime ClosingBalance_Date { get; set; }
        public decimal ClosingBalance_Amount { get; set; }
        public string ClosingBalance_Currency { get; set; }
        public string AvailableBalance_DebitCredit { get; set; }
        public DateTime AvailableBalance_Date { get; set; }
        public decimal AvailableBalance_Amount { get; set; }
        public string AvailableBalance_Currency { get; set; }

        public override string ToString()
        {
            return ":62F:" + MT940_Message.Balance(ClosingBalance_DebitCredit, ClosingBalance_Date, ClosingBalance_Currency, ClosingBalance_Amount) + "\r\n"
                + ":64:" + MT940_Message.Balance(AvailableBalance_DebitCredit, AvailableBalance_Date, AvailableBalance_Currency, AvailableBalance_Amount) + "\r\n";
        }
    }
}

namespace SwiftMT.Domain.Entities.SwiftFile
{
    /// <summary>
    /// Swift Basic Header Block (1), e.g. "{1:F01AAAABBCCXXXX0000000000}".
    /// </summary>
    public class SwiftFile_HeaderBlock
    {
        public string BlockId { get { return "1"; } }
        public string ApplicationId { get; set; } = "F";
        public string ServiceId { get; set; } = "01";
        /// <summary>Logical terminal address: padded with X and cut to 12 characters.</summary>
        public string LogicalTerminalAddress { get; set; }
        public string SessionNumber { get; set; } = "0000";
        public string SequenceNumber { get; set; } = "000000";

        public override string ToString()
        {
            return "{" + BlockId + ":" + ApplicationId + ServiceId + (LogicalTerminalAddress + "XXXXXXXXXXXX").Substring(0, 12) + SessionNumber + SequenceNumber + "}";
        }
    }

    /// <summary>
    /// Swift Text Block (4): the message text (e.g. an MT940 message) between "{4:" and "-}".
    /// </summary>
    public class SwiftFile_TextBlock
    {
        public string BlockId { get { return "4"; } }
        public string Text { get; set; }

        public override string ToString()
        {
            string text = (Text ?? "").TrimEnd();
            if (text.EndsWith("-"))
                text = text.Substring(0, text.Length - 1).TrimEnd();
            return "{" + BlockId + ":\r\n" + text + "\r\n-}";
        }
    }
}
