/*
 * Reads a payment file line by line and hands each non-blank line to a Conversion method chosen by
 * its record code, so this code only routes lines while all row building happens in Conversion.
 * GetData creates a table named after the file and fills it through SaveFile. A single Conversion
 * carries the table, the layout and the PECount and ADCount counters from call to call, so the
 * order of records in the file shapes what it builds. The classes after ACHMain hold record fields
 * as plain strings.
 */
using System;
using System.Linq;
using System.IO;
using System.Dynamic;
using Telvaza;
namespace ACH_Decomp
{
    /// <summary>
    /// Parses one payment file into a single table. The layout value picks the record format: 1 and 2
    /// dispatch on the first character of each line, and 3 dispatches on the first two characters.
    /// For any other layout, lines are read but nothing is converted or logged.
    /// </summary>
    public class ACHMain:IParser
    {
        /// <summary>
        /// Passed to the Conversion that SaveFile creates for each file.
        /// </summary>
        Manager m;
        /// <summary>
        /// Set once per parser and checked for every line in SaveFile, so one instance reads every
        /// file with the same layout.
        /// </summary>
        int layout;

        public ACHMain(Manager m,int layout)
        {
            this.m = m;
            this.layout = layout;
        }

        /// <summary>
        /// The dataset gets the full path, but the table is named from the file name only, so
        /// in/pay.ach gives a table named pay. Read errors from SaveFile are not caught here and
        /// reach the caller.
        /// </summary>
        public Dset GetData(string f)
        {
            string dsetname = Path.GetFileNameWithoutExtension(f);
            Dset d = new Dset(f);
            Tbl t = d.AddNewTable(dsetname);
            SaveFile(f, t);
            return d;
        }
        /// <summary>
        /// Lines are routed in file order and the counters only increase, so they count positions
        /// across the whole file, not within each batch.
        /// </summary>
        public void SaveFile(String inputFile,Tbl t)
        {
            using (StreamReader reader = new StreamReader(inputFile))
            {
                String line;
                int count = 0;
                int PECount = 0;
                int ADCount = 0;
                // One Conversion serves the whole file, so the table, layout and the running counters
                // it holds persist from record to record.
                Conversion conversion = new Conversion(m);
                // The table and layout must be set before the first converter call, because every
                // call in the loop works through this one Conversion.
                conversion.tbl = t;
                conversion.layout = layout;
                // Blank lines are skipped. With layout 3, a line of one character still makes Substring
                // throw, which ends the read.
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    // In layouts 1 and 2 the key is a single character. Contains on a
                    // one-character string matches only that exact character, so "6" selects entry
                    // lines and nothing else.
                    if (layout == 1)
                    {
                        if (line.Substring(0, 1).Contains("1"))
                        {
                            conversion.FHRConv(line);
                            count++;

                        }
                        else if (line.Substring(0, 1).Contains("5"))
                        {
                            conversion.BHRConv(line);
                            count++;
                        }
                        else if (line.Substring(0, 1).Contains("6"))
                        {
                            // The counter is bumped and copied to conversion before the call, so SECCheck
                            // sees the running number including this line: 1 for the first type 6
                            // line, 2 for the next.
                            PECount++;
                            conversion.PECount = PECount;
                            conversion.SECCheck(line);
                            count++;
                        }
                        else if (line.Substring(0, 1).Contains("7"))
                        {
                            // ADCount counts type 7 lines across the whole file and is copied
                            // before ARConv runs, so the first such line sees 1.
                            ADCount++;
                            conversion.ADCount = ADCount;
                            conversion.ARConv(line);
                            count++;
                        }
                        else if (line.Substring(0, 1).Contains("8"))
                        {

                            conversion.BCRConv(line);
                            count++;
                        }
                        else if (line.Substring(0, 1).Contains("9"))
                        {
                            conversion.FCRConv(line);
                            count++;
                        }
                        else
                        {
                            // Lines with any other first character are logged with their raw text
                            // and skipped. count does not change and no converter sees them.
                            Logger.LogWeb(5, "Unknown line number. Raw ACH line: \n" + line);
                        }
                    }
                    else if (layout == 2)
                    {
                        if (line.Substring(0, 1).Contains("1"))
                        {
                            conversion.FHRConv(line);
                            count++;
                        }
                        else if (line.Substring(0, 1).Contains("5"))
                        {
                            conversion.BHRConv(line);
                            count++;
                        }
                        else if (line.Substring(0, 1).Contains("6"))
                        {
                            PECount++;
                            conversion.PECount = PECount;
                            conversion.SECCheck(line);
                            count++;
                        }
                        else if (line.Substring(0, 1).Contains("7"))
                        {
                            ADCount++;
                            conversion.ADCount = ADCount;
                            conversion.ARConv(line);
                            count++;
                        }
                        else if (line.Substring(0, 1).Contains("8"))
                        {

                            conversion.BCRConv(line);
                            count++;
                        }
                        else if (line.Substring(0, 1).Contains("9"))
                        {
                            conversion.FCRConv(line);
                            count++;
                        }
                        else
                        {
                            Logger.LogWeb(5, "Unknown line number. Raw ACH line: \n" + line);
                        }
                    }
                    else if (layout == 3)
                    {
                        // The keys here are two characters long. Contains on a two-character
                        // substring matches only that exact pair, so "01" needs both characters to
                        // match.
                        if (line.Substring(0, 2).Contains("01"))
                        {
                            conversion.WIRE_FileHeader(line);
                            count++;
                        }
                        else if (line.Substring(0, 2).Contains("02"))
                        {
                            conversion.WIRE_GroupHeader(line);
                            count++;
                        }
                        else if (line.Substring(0, 2).Contains("03"))
                        {
                            PECount++;
                            conversion.WIRE_AcctID(line);
                            count++;
                        }
                        else if (line.Substring(0, 2).Contains("16"))
                        {
                            // ADCount counts "16" lines and is set on conversion before WIRE_TransDetail
                            // runs.
                            ADCount++;
                            conversion.ADCount = ADCount;
                            conversion.WIRE_TransDetail(line);
                            count++;
                        }
                        else if (line.Substring(0, 2).Contains("88"))
                        {
                            conversion.WIRE_Continuation(line);
                            count++;
                        }
                        else if (line.Substring(0, 2).Contains("49"))
                        {
                            conversion.WIRE_AccountTrailer(line);
                            count++;
                        }
                        else if (line.Substring(0, 2).Contains("98"))
                        {
                           conversion.WIRE_GroupTrailer(line);
                            count++;
                        }
                        else if (line.Substring(0, 2).Contains("99"))
                        {
                            conversion.WIRE_FileTrailer(line);
                            count++;
                        }
                        else
                        {
                            // Any other two-character code is logged with its raw line and
                            // skipped, and count is not raised.
                            Logger.LogWeb(5, "Unknown line number. Raw WIRE line: \n" + line);
                        }
                    }
                   
                }
            
            }
            
            


        }
    }
    
    /// <summary>
    /// Every field in these record classes is a string, so dates, times, amounts and counts are
    /// held as raw text.
    /// </summary>
    class FileHeader
    {
        public string RecordCode;
        public string ABAFRB;
        public string ReceiverIdentification;
        public string FileCreationDate;
        public string FileCreationTime;

        public string FileIDNumber;
        public string PhysicalRecordLength;
        public string BlockSize;
        public string VersionNumber;
    }
    class GroupHeader
    {
        public string RecordCode;
        public string ReceiverIdentification;
        public string ABAFRB;
        public string GroupStatus;
        public string AsOfDate;
        public string AsOfTime;
        public string CurrencyCode;
        public string AsOfDateModififer;

    }
    class AccountIdentifier
    {
        public string RecordCode;
        public string CustomerAccountNumber;
        public string CurrencyCode;
        public string TypeCode;
        public string Amount;
        public string ItemCount;
        public string FundsType;

    }
    class TransactionDetail
    {
        public string RecordCode;
        public string TypeCode;
        public string Amount;
        public string FundsType;
        public string StateSite;
        public string Text;
        public string SField1;
        public string SField2;
        public string SField3;
        public string VField1;
        public string VField2;
        public string D1;
        public string D2;
        public string D3;
        public string D4;
        public string D5;
        public string D6;

    }
    class DType
    {
        public string dayAvail;
        public string amtAvail;
    }
    class ContinuationRecord
    {
        public string RecordCode;
        public string NextField;
    }
    class AccountTrailer
    {
        public string RecordCode;
        public string AccountControlTotal;
        public string NumberOfRecords;
    }
    class GroupTrailer
    {
        public string RecordCode;
        public string GroupControlTotal;
        public string NumberOfAccounts;
        public string NumberOfRecords;
    }
    class FileTrailer
    {
        public string RecordCode;
        public string FileControlTotal;
        public string NumberOfGroups;
        public string NumberOfRecords;

    }
    

}
