/*
 * Converts an X12 file into serialised interchanges, one FileItem per output, using the OopFactory
 * parser. The encoding is guessed from the first six bytes. Files up to MaximumSize are parsed
 * whole, while larger ones are read transaction by transaction and grouped into chunks that are
 * each parsed on their own. Each result goes to a temp file whose text AddFileToDs copies into the
 * FileSet before deleting the file. Failures are passed to the Manager, and whatever was collected
 * so far is returned.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Schema;
using OopFactory.X12.Parsing;
using OopFactory.X12.Parsing.Model;
using System.Linq;
using System.Collections.Generic;


public class X12ToXml : BaseFileOps, ITextConvert
{
    Gen g;
    Manager m;
    /// <summary>
    /// A separate BaseFileOps, used only to read back the temp files.
    /// </summary>
    BaseFileOps bp;


    public X12ToXml(Manager man)
    {
        g = new Gen();
        m = man;
        bp = new BaseFileOps(man);
    }

    /// <summary>
    /// Attached to the parser so that syntax warnings are logged through Logger.LogWeb.
    /// </summary>
    void parser_ParserWarning(Object sender, X12ParserWarningEventArgs args)
    {
        Logger.LogWeb(5, args.Message);
    }


    public FileSet Convert(string inputFilename)
    {
        string shortf = Path.GetFileNameWithoutExtension(inputFilename);
        FileSet retval = new FileSet();
        
            try{
                const int MaximumSize = 10241440;
                // With false, the parser reports syntax problems through ParserWarning rather than
                // throwing.
                bool throwExceptionOnSyntaxErrors = false;

                // Create a name and temporary file for saving the output 

                string outputFilename = Path.GetTempFileName();
                X12Parser parser = new X12Parser(throwExceptionOnSyntaxErrors);
                parser.ParserWarning += new X12Parser.X12ParserWarningEventHandler(parser_ParserWarning);
                FileInfo fi = new FileInfo(inputFilename);

                // Determine the correct encoding (Unicode or UTF8)
                byte[] buffer = new byte[6];
                using (Stream inputStream = new FileStream(inputFilename,FileMode.Open,FileAccess.Read))
                {
                    inputStream.Read(buffer, 0, 6);
                    inputStream.Close();
                }
                Encoding encoding;
                // In UTF-16 little-endian, ASCII characters have zero high bytes at odd offsets,
                // e.g. "ISA" is 49 00 53 00 41 00. A file shorter than six bytes leaves zeros in
                // the buffer and is also read as Unicode.
                if(buffer[1] == 0 && buffer[3] == 0 && buffer[5] == 0)
                    encoding = Encoding.Unicode;
                else
                    encoding = Encoding.UTF8;

                if (fi.Length <= MaximumSize)
                {
                    using (Stream inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
                    {
                        List<Interchange>  interchanges = parser.ParseMultiple(inputStream, encoding);

                        if (interchanges.Count >= 1)
                        {
                            using (Stream outStream = new FileStream(outputFilename, FileMode.Create))
                            {
                                interchanges.First().Serialize(outStream);
                            }
                            AddFileToDs(retval, outputFilename, shortf);
                        }
                        else File.Delete(outputFilename); // no interchange: the temp file is unused

                        // Each extra interchange gets a new temp file and is named shortf plus its
                        // index, e.g. "claims1" and "claims2", while the first one keeps shortf.
                        if (interchanges.Count > 1)
                        {
                            for (int i = 1; i < interchanges.Count; ++i )
                            {
                                outputFilename = Path.GetTempFileName();
                                using (Stream outStream = new FileStream(outputFilename, FileMode.Create))
                                {
                                    interchanges[i].Serialize(outStream);
                                }
                                AddFileToDs(retval, outputFilename, shortf + i);
                            }
                        }
                    }
                }
                else
                {
                    // Process exceptionally large files in streaming mode so as to avoid
                    // the performance penalty of reading the entire file into RAM

                    using (Stream inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
                    {
                        X12StreamReader reader = new X12StreamReader(inputStream, encoding);

                        X12FlatTransaction x12transaction = reader.ReadNextTransaction();
                        X12FlatTransaction nextx12transaction = reader.ReadNextTransaction();
                        int counter = 1;

                        // Runs until the reader returns a transaction whose first entry is null or
                        // empty.
                        while (!String.IsNullOrEmpty(nextx12transaction.Transactions.First()))
                        {
                            // Consecutive transactions are merged while their combined size stays
                            // below MaximumSize and they share the same ISA and GS segments, so
                            // each chunk can be re-parsed as one interchange.
                            if (x12transaction.GetSize() + nextx12transaction.GetSize() < MaximumSize &&
                                x12transaction.IsaSegment == nextx12transaction.IsaSegment &&
                                x12transaction.GsSegment == nextx12transaction.GsSegment)
                            {
                                x12transaction.Transactions.AddRange(nextx12transaction.Transactions);
                            }
                            else
                            {
                                // write the result
                                File.Delete(outputFilename); // the start's unused temp file; a later one is already deleted
                                outputFilename = Path.GetTempFileName();
                                using (Stream outStream = new FileStream(outputFilename, FileMode.Create))
                                {
                                    var interchanges = parser.ParseMultiple(x12transaction.ToString());
                                    interchanges.First().Serialize(outStream);
                                }
                                // The transaction that did not fit starts the next chunk.
                                x12transaction = nextx12transaction;
                                AddFileToDs(retval, outputFilename, shortf + counter);
                                counter++;
                            }
                            nextx12transaction = reader.ReadNextTransaction();
                        }
                        // still more segments left
                        using (Stream outStream = new FileStream(outputFilename, FileMode.Create))
                        {
                            var interchanges = parser.ParseMultiple(x12transaction.ToString());
                            interchanges.First().Serialize(outStream);
                        }
                        AddFileToDs(retval, outputFilename, shortf + counter);
                    }
                }
            }catch(AssertionException ase)
            {
                m.HandleException(ase);
            }catch( Exception x)
            {
                // Every other exception also shows this message through m.PlayEffect before being
                // handled.
                m.PlayEffect("msg", "No data was generated from incoming XSD.\r\nSchema could be stored into multiple XSD files.\r\nPlease make sure they all specified in step 1. ");
                m.HandleException(x);
            }
            return retval;
    }

    /// <summary>
    /// Only the text of each temp file is kept in the result; the temp file is deleted.
    /// </summary>
    private void AddFileToDs(FileSet retf, String outputFilename, String name)
    {
        retf.files.Add(new FileItem() { body = bp.readFileBody(outputFilename), name = name});
        File.Delete(outputFilename);
    }

}
