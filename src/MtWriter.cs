/*
 * Renders Dset tables as SWIFT MT940 statement text with the SwiftMT library and writes it to
 * files. Save normalizes the rows, then either renders only the first table into wop.filename or
 * renders each non-empty table into its own file in wop.foldername. RenderTable builds the header
 * and footer from the inherited Val, ValDate and ValDecimal lookups, which take only a name and no
 * row. It builds one transaction block per row through the Prop helpers and returns the message's
 * ToString. Because header, footer and currency come from those row-independent lookups, every
 * table rendered in one Save call gets the same balances and account data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;


    public class MtWriter : BasePropBuilder, IWriter
    {
        public MtWriter(Manager man)
            : base(man)
        {

        }

        public bool SupportManyTablesInOneFile { get { return false; } }

        /// <summary>
        /// One file holds one message, so this accepts only a Dset with exactly one table.
        /// </summary>
        public bool OkToSaveAllInOneFile(Dset data)
        {
            if (data.tables.Count == 1)
                return true;
            return false;
        }
        public string Save(Dset ds, WriterOptions wop)
        {
            var nothingWritten = true;
            StringBuilder sb = new StringBuilder();
            g.NormalizeColumnsAmountForEveryRow(ds, true);
            // On this path only tables[0] is rendered; any other table is not written.
            if (wop.AllAsOneFile || wop.FolderNameIsEmpty)
            {
                var all = RenderTable(ds.tables[0], sb);
                // RenderTable's result stays empty unless its block reaches the ToString
                // assignment, and an empty result writes no file.
                if (all != string.Empty)
                {
                    WriteToFile(wop.filename, all);
                    sb.AppendLine("saved into " + wop.filename);
                    nothingWritten = false;
                }
            }
            else
            {
                foreach (var item in ds.tables)
                {
                    if (item.data != null && item.data.Count > 0)
                    {
                        var tb = RenderTable(item, sb);
                        if (tb != string.Empty)
                        {
                            // With folder "out", table "acct", tag "v1" and extension ".sta" the
                            // file is "out\acct-v1.sta", so wop.extenstion must carry its own dot.
                            var fname = wop.foldername + "\\" + item.name + "-" + g.tag + wop.extenstion;
                            WriteToFile(fname, tb);

                            sb.AppendLine(fname + " created.");
                            nothingWritten = false;
                        }
                    }

                }
            }
            // Reaching this point without writing any file makes the assertion fail with the
            // no-data message.
            Assertions.IsFalse(nothingWritten, "No data converted from input files.");
            return sb.ToString();
        }

        private string RenderTable(Tbl t, StringBuilder sb)
        {
            string ret = string.Empty;
            m.RunSafe(() =>
            {
                SwiftMT.Domain.Entities.MT940Message.MT940_Message mt940_message = new SwiftMT.Domain.Entities.MT940Message.MT940_Message();

                mt940_message.MT940_Header = new SwiftMT.Domain.Entities.MT940Message.MT940_Header()
                {
                    AccountNumber = Val("AccountNumber", ""),
                    AccountOwnerName = Val("AccountOwnerName", ""),
                    OpeningBalance_DebitCredit = Val("OpeningBalance_DebitCredit", ""),
                    OpeningBalance_Date = ValDate("OpeningBalance_Date"),
                    OpeningBalance_Amount = ValDecimal("OpeningBalance_Amount"),
                    OpeningBalance_Currency = Val("Currency", "")
                };
                List<SwiftMT.Domain.Entities.MT940Message.MT940_TransactionBlock> lines = new List<SwiftMT.Domain.Entities.MT940Message.MT940_TransactionBlock>();
                foreach (var item in t.data)
                {
                    lines.Add(new SwiftMT.Domain.Entities.MT940Message.MT940_TransactionBlock()
                    {

                        TransactionLine_ValueDate = PropDate("TransactionLine_ValueDate", item),
                        TransactionLine_BookingDate = PropDate("TransactionLine_BookingDate", item),
                        TransactionLine_DebitCredit = DebitCredit("TransactionLine_DebitCredit", item),
                        TransactionLine_Amount = PropDecimal("TransactionLine_Amount", item),
                        TransactionCodeDescription = Prop("TransactionCodeDescription", item, ""),
                        TransactionDetail_TransactionCode = Prop("TransactionDetail_TransactionCode", item, ""),
                        TransactionDetail_TransactionType = Prop("TransactionDetail_TransactionType", item, ""),
                        TransactionDetail_SequenceNumber = Prop("TransactionDetail_SequenceNumber", item, ""),
                        TransactionDetail_TransactionTitle = Prop("TransactionDetail_TransactionTitle", item, ""),
                        TransactionLine_CurrencyChar = PropChar("Currency", item, Val("ManualCurrency", ""))

                    });
                }
                mt940_message.MT940_TransactionBlocks = lines;
                mt940_message.MT940_Footer = new SwiftMT.Domain.Entities.MT940Message.MT940_Footer()
                {
                    ClosingBalance_DebitCredit = Val("ClosingBalance_DebitCredit", ""),
                    ClosingBalance_Date = ValDate("ClosingBalance_Date"),
                    ClosingBalance_Amount = ValDecimal("ClosingBalance_Amount"),
                    AvailableBalance_DebitCredit = Val("AvailableBalance_DebitCredit", ""),
                    AvailableBalance_Date = ValDate("AvailableBalance_Date"),
                    AvailableBalance_Amount = ValDecimal("AvailableBalance_Amount"),
                    AvailableBalance_Currency = Val("Currency", ""),
                    ClosingBalance_Currency = Val("Currency", "")
                };


                ret = mt940_message.ToString();
            });
            return ret;
        }

        /// <summary>
        /// A value defaults to D and becomes C only for c, 1, credit, in or r in any letter case. Any
        /// other text gives D.
        /// </summary>
        private string DebitCredit(string v, Dictionary<string, string> r)
        {
            var ret = "D";
            // The whole lowered text must match a word exactly, so "Cr" and "debit" both give D.
            var str = Prop(v, r, "").ToLower();
            if (creditWords.Contains(str))
                ret = "C";
            return ret;
        }

        /// <summary>
        /// The text is trimmed and uppercased and only its first character is kept: " usd " gives
        /// "U". Text that is empty after trimming returns def unchanged.
        /// </summary>
        private string PropChar(string v, Dictionary<string, string> r, string def = "D")
        {
            var ret = def;
            var str = Prop(v, r, def).ToUpper().Trim();
            var length = str.Length;
            if (length == 1)
                ret = str;
            else if (length > 1)
                ret = str.Substring(0, 1);
            return ret;
        }

        /// <summary>
        /// Shared by all instances and written in lower case, because DebitCredit compares lowered
        /// text against it.
        /// </summary>
        static List<string> creditWords = new List<string>() { "c", "1", "credit", "in", "r" };
    }
