using System;
using System.Collections.Generic;
using System.Linq;

namespace ACH_Decomp
{
    /// <summary>
    /// Turns each record of a payment file into one row of tbl, every field kept as trimmed text
    /// under its name, with RecordCode first. NACHA records (layout 1 and 2) are 94 characters at fixed
    /// positions; WIRE records (layout 3) are comma-separated, their fields named and ordered as the
    /// record classes beside ACHMain declare them.
    /// </summary>
    public class Conversion
    {
        Manager m;
        public Tbl tbl;
        public int layout;
        /// <summary>Running number of the entry detail (type 6) being converted, set by the caller.</summary>
        public int PECount;
        /// <summary>Running number of the addenda (type 7) or WIRE detail (16) being converted.</summary>
        public int ADCount;
        /// <summary>Standard entry class code of the current batch; it picks the entry detail layout.</summary>
        string sec = "";

        public Conversion(Manager m)
        {
            this.m = m;
        }

        Dictionary<string, string> Fixed(string line, params (string name, int pos, int len)[] fields)
        {
            line = line.PadRight(94);
            var row = tbl.newRecord();
            row["RecordCode"] = line.Substring(0, 1);
            foreach (var f in fields)
                row[f.name] = line.Substring(f.pos - 1, f.len).Trim();
            return row;
        }

        public void FHRConv(string line)
        {
            Fixed(line, ("PriorityCode", 2, 2), ("ImmediateDestination", 4, 10), ("ImmediateOrigin", 14, 10),
                ("FileCreationDate", 24, 6), ("FileCreationTime", 30, 4), ("FileIDModifier", 34, 1),
                ("RecordSize", 35, 3), ("BlockingFactor", 38, 2), ("FormatCode", 40, 1),
                ("ImmediateDestinationName", 41, 23), ("ImmediateOriginName", 64, 23), ("ReferenceCode", 87, 8));
        }

        public void BHRConv(string line)
        {
            var row = Fixed(line, ("ServiceClassCode", 2, 3), ("CompanyName", 5, 16), ("CompanyDiscretionaryData", 21, 20),
                ("CompanyIdentification", 41, 10), ("StandardEntryClassCode", 51, 3), ("CompanyEntryDescription", 54, 10),
                ("CompanyDescriptiveDate", 64, 6), ("EffectiveEntryDate", 70, 6), ("SettlementDate", 76, 3),
                ("OriginatorStatusCode", 79, 1), ("OriginatingDFIIdentification", 80, 8), ("BatchNumber", 88, 7));
            sec = row["StandardEntryClassCode"];
        }

        /// <summary>
        /// Entry detail: positions 40-78 depend on the batch's entry class (CTX and CIE differ from
        /// PPD, CCD, WEB, TEL and the rest).
        /// </summary>
        public void SECCheck(string line)
        {
            var middle = sec == "CTX"
                ? new[] { ("IdentificationNumber", 40, 15), ("NumberOfAddendaRecords", 55, 4), ("ReceivingCompanyName", 59, 16), ("DiscretionaryData", 77, 2) }
                : sec == "CIE"
                ? new[] { ("IndividualName", 40, 15), ("IndividualIdentificationNumber", 55, 22), ("DiscretionaryData", 77, 2) }
                : new[] { ("IndividualIdentificationNumber", 40, 15), ("IndividualName", 55, 22), ("DiscretionaryData", 77, 2) };
            var row = Fixed(line, new[] { ("TransactionCode", 2, 2), ("ReceivingDFIIdentification", 4, 8), ("CheckDigit", 12, 1),
                ("DFIAccountNumber", 13, 17), ("Amount", 30, 10) }
                .Concat(middle).Concat(new[] { ("AddendaRecordIndicator", 79, 1), ("TraceNumber", 80, 15) }).ToArray());
            row["EntryNumber"] = PECount.ToString();
        }

        public void ARConv(string line)
        {
            var row = Fixed(line, ("AddendaTypeCode", 2, 2), ("PaymentRelatedInformation", 4, 80),
                ("AddendaSequenceNumber", 84, 4), ("EntryDetailSequenceNumber", 88, 7));
            row["AddendaNumber"] = ADCount.ToString();
        }

        public void BCRConv(string line)
        {
            Fixed(line, ("ServiceClassCode", 2, 3), ("EntryAddendaCount", 5, 6), ("EntryHash", 11, 10),
                ("TotalDebitEntryDollarAmount", 21, 12), ("TotalCreditEntryDollarAmount", 33, 12),
                ("CompanyIdentification", 45, 10), ("MessageAuthenticationCode", 55, 19),
                ("OriginatingDFIIdentification", 80, 8), ("BatchNumber", 88, 7));
        }

        /// <summary>File control; the all-9 lines that fill the last block are no records and are skipped.</summary>
        public void FCRConv(string line)
        {
            if (line.Trim().Trim('9').Length == 0)
                return;
            Fixed(line, ("BatchCount", 2, 6), ("BlockCount", 8, 6), ("EntryAddendaCount", 14, 8), ("EntryHash", 22, 10),
                ("TotalDebitEntryDollarAmount", 32, 12), ("TotalCreditEntryDollarAmount", 44, 12));
        }

        // WIRE records: comma-separated, ended by "/"; field i of the record goes under the class's
        // i-th field name (declaration order).
        Dictionary<string, string> Csv(string line, Type record)
        {
            var values = line.Split('/')[0].Split(',');
            var names = record.GetFields().Select(f => f.Name).ToArray();
            var row = tbl.newRecord();
            for (int i = 0; i < names.Length && i < values.Length; i++)
                row[names[i]] = values[i].Trim();
            return row;
        }

        public void WIRE_FileHeader(string line) => Csv(line, typeof(FileHeader));
        public void WIRE_GroupHeader(string line) => Csv(line, typeof(GroupHeader));
        public void WIRE_AcctID(string line) => Csv(line, typeof(AccountIdentifier));
        public void WIRE_AccountTrailer(string line) => Csv(line, typeof(AccountTrailer));
        public void WIRE_GroupTrailer(string line) => Csv(line, typeof(GroupTrailer));
        public void WIRE_FileTrailer(string line) => Csv(line, typeof(FileTrailer));

        public void WIRE_Continuation(string line)
        {
            var row = tbl.newRecord();
            row["RecordCode"] = "88";
            row["NextField"] = line.Length > 3 ? line.Substring(3).Trim() : "";
        }

        /// <summary>
        /// Type code, amount and funds type, then the funds-type fields (S: three amounts, V: value
        /// date and time, D: a count then day/amount pairs), then StateSite and the rest as Text.
        /// </summary>
        public void WIRE_TransDetail(string line)
        {
            var v = line.Split(',');
            int i = 0;
            string Next() => i < v.Length ? v[i++].Trim() : "";
            var row = tbl.newRecord();
            row["RecordCode"] = Next();
            row["TypeCode"] = Next();
            row["Amount"] = Next();
            var funds = row["FundsType"] = Next();
            if (funds == "S")
                for (int k = 1; k <= 3; k++) row["SField" + k] = Next();
            else if (funds == "V")
                for (int k = 1; k <= 2; k++) row["VField" + k] = Next();
            else if (funds == "D" && int.TryParse(Next(), out int pairs))
                for (int k = 1; k <= 2 * pairs; k++) { var d = Next(); if (k <= 6) row["D" + k] = d; }
            row["StateSite"] = Next();
            row["Text"] = i < v.Length ? string.Join(",", v.Skip(i)).TrimEnd().TrimEnd('/').Trim() : "";
            row["DetailNumber"] = ADCount.ToString();
        }
    }
}
