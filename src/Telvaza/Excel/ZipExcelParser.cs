/*
 * Reads an .xlsx package directly from its zip entries with LINQ to XML and returns each worksheet
 * as rows that map cell references to text. ParseSheets lists the sheets from xl/workbook.xml. For
 * each sheet, ReadSheet finds the sheet part through the workbook relationships, loads the shared
 * string table and reads the cells. Errors are passed to Manager.HandleException and then skipped,
 * so the caller gets whatever sheets did load, possibly none, instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.IO.Compression;

namespace Telvaza.Excel
{
    /// <summary>
    /// sheets stays null until ParseExcelData sets it.
    /// </summary>
    public class  ExcelFile
    {
        public List<ExcelSheet> sheets
        {
            get; set;
        }
    }
    public class ZipExcelParser : BaseFileOps
    {
        Manager m;
        public ZipExcelParser(Manager manager)
        {
            this.m = manager;
        }

        public ExcelFile ParseExcelData(string f)
        {
            ExcelFile xlsfile = new ExcelFile();
            xlsfile.sheets = ParseSheets(f);
            return xlsfile;
        }

        /// <summary>
        /// Loads one entry as XML. The stream can be closed before returning because XDocument.Load
        /// reads all of it first. A null entry throws, and ParseSheets catches that.
        /// </summary>
        public XDocument ZipIntoXML(ZipArchiveEntry entry)
        {
            XDocument xdoc = null;
            using (Stream stream = entry.Open())
            {
                xdoc = XDocument.Load(stream);
            }
            return xdoc;
        }

      
        List<ExcelSheet> ParseSheets(string file)
        {
            List<ExcelSheet> sheets = new List<ExcelSheet>();
            try
            {
                ZipArchive zip = new ZipArchive(base.ReadStream(file));
                // A package may have no shared strings part. A null entry here just leaves each
                // sheet's list empty and is not an error.
                ZipArchiveEntry ssEntry = zip.GetEntry("xl/sharedStrings.xml");
                
                XNamespace xmlns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                XNamespace relationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                XDocument workbook = ZipIntoXML(zip.GetEntry("xl/workbook.xml"));
                var sheetElements = workbook.Root.Element(xmlns + "sheets").Elements(xmlns + "sheet");

                // A sheet whose name or id attribute is missing, or whose part fails to read, is
                // reported and left out, and the remaining sheets are still read.
                foreach (var e in sheetElements.Select(e => e).ToList())
                {
                    try
                    {
                        ExcelSheet s = new ExcelSheet();
                        s.sheetName = e.Attribute("name").Value;
                        s.id = e.Attribute(relationshipsNs + "id").Value;
                        s.Data = new List<ExcelRow>();
                        ReadSheet(s, zip, ssEntry);
                        sheets.Add(s);
                    }
                    catch (Exception e1)
                    {
                        m.HandleException(e1);
                    }
                }
                zip.Dispose();
            }
            catch(Exception e2)
            {
                m.HandleException(e2);
            }
            return sheets;
        }

        /// <summary>
        /// Finds the relationship whose Id equals the sheet's r:id and returns its Target, such as
        /// worksheets/sheet1.xml. With no match the result is null. The rels file is read again for
        /// every sheet.
        /// </summary>
        string GetNameOfTheFile(ExcelSheet sheet,ZipArchive zip)
        {
            string target = string.Empty;
            using (Stream stream = zip.GetEntry("xl/_rels/workbook.xml.rels").Open())
            {
                XDocument rels = XDocument.Load(stream);
                target = (from x in rels.Descendants()
                       where (string)x.Attribute("Id") == sheet.id
                       select (string)x.Attribute("Target")).FirstOrDefault();
            }
            return target;
        }
        void ReadSheet(ExcelSheet sheet, ZipArchive zip, ZipArchiveEntry sharedStringsEntry)
        {
            // A target is relative to xl/, or absolute from the package root.
            string target = GetNameOfTheFile(sheet, zip);
            ZipArchiveEntry sheetEntry = zip.GetEntry(target?.StartsWith("/") == true ? target.Substring(1) : "xl/" + target);
            // Shared strings are loaded again for each sheet; each entry's text joins all its runs.
            sheet.sharedStrings = new List<string>();
            if (sharedStringsEntry != null)
            {
                using (Stream sharedStringsStream = sharedStringsEntry.Open())
                {
                    XDocument sharedStringsDoc = XDocument.Load(sharedStringsStream);
                    sheet.sharedStrings = sharedStringsDoc.Root.Elements().Select(ci => ci.Value).ToList();
                }
            }
            if (sheetEntry == null) return;
            using (Stream sheetStream = sheetEntry.Open())
            {
                XDocument sheetDoc = XDocument.Load(sheetStream);
                XNamespace xmlns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                XElement sheetdata = sheetDoc.Root.Element(xmlns + "sheetData");
                XElement dim = sheetDoc.Root.Element(xmlns + "dimension");
                
                // A ref such as A1:D20 splits into its two corners. A one-cell ref such as A1
                // gives a single element, and dimension stays unset when the sheet has no
                // dimension element.
                if (dim != null && dim.Attribute("ref") != null && dim.Attribute("ref").Value != null)
                {
                    sheet.dimension = dim.Attribute("ref").Value.Split(':');
                }

                sheet.Data = new List<ExcelRow>();
                // Each row produces an ExcelRow even when none of its cells pass the checks below,
                // so empty rows keep their place with an empty dictionary. A row without an r
                // attribute throws, and the whole sheet is lost.
                if (sheetdata.Elements().Any())
                {
                    foreach (var row in sheetdata.Elements())
                    {
                        Dictionary<string, string> rowData = new Dictionary<string, string>();
                        
                        foreach (var cell in row.Elements())
                        {
                            // Only cells with at least one child element are kept; the value is the
                            // <v> child (a formula's result), else the first child.
                            if (cell.Elements().Any() && cell.Elements().First() != null)
                            {
                                var val = (cell.Element(xmlns + "v") ?? cell.Elements().First()).Value;
                                // Cells without an r reference are dropped. Two cells with the
                                // same reference in one row make Add throw.
                                if (cell.Attribute("r") != null)
                                {
                                    var cellRef = cell.Attribute("r").Value;
                                    // t="s" makes the value a shared string index. A value that
                                    // does not parse as an int drops the cell, and an index past
                                    // the list throws, which loses the whole sheet.
                                    if ((string)cell.Attribute("t") == "s")
                                    {
                                        int id = 0;
                                        bool parsed = int.TryParse(val, out id);
                                       if(parsed) rowData.Add(cellRef, sheet.sharedStrings[id]);
                                        
                                    }
                                    else rowData.Add(cellRef, val);
                                }
                            }
                        }
                        sheet.Data.Add(new ExcelRow() { RowData = rowData ,RowNum= (row.Attribute("r").Value)});
                    }
                }
            }
        }

        /// <summary>
        /// Adds item, or alt when item is already in the list. alt itself is not checked, so adding
        /// Name three times with alt Name_1 gives Name, Name_1, Name_1.
        /// </summary>
        public void SafeAdd(List<string> s,string item,string alt)
        {
            if (s.Contains(item)) s.Add(alt);
            else
                s.Add(item);
        }


    }
}
