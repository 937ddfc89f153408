/*
 * Reads one Paradox table into a Dset with a single table, and writes each table of a Dset as a
 * Paradox table through an OLE DB connection. GetData names the table after the file and streams
 * records through ParadoxReader into string dictionaries. It then builds a column schema from the
 * Paradox field types. Errors go to the Manager's HandleException instead of being thrown, so a
 * partly read table can still be returned. Save opens one connection on the target folder,
 * shortens each table name and hands the table to OleDbOps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data.OleDb;

public class Paradox : IParser, IWriter
{
    /// <summary>
    /// The Manager receives every caught exception and status message; the same instance is passed
    /// on to OleDbOps.
    /// </summary>
    Manager m;
    Gen g;
    OleDbOps db;

    public Paradox(Manager m)
    {
        this.m = m;
        g = new Gen();
        db = new OleDbOps(m);
    }

    /// <summary>
    /// Returns false; GetData likewise puts exactly one Tbl in its Dset.
    /// </summary>
    public bool SupportManyTablesInOneFile
    {
        get
        {
            return false;
        }
    }
    public Dset GetData(string filepath)
    {
        // The table name is the file name without folder or extension, e.g. "C:\data\CUST.DB"
        // gives "CUST". It names both the Dset and its Tbl, and it tells ParadoxReader which table
        // to open.
        string tableName = Path.GetFileNameWithoutExtension(filepath);
        Dset data = new Dset(tableName);

        List<Dictionary<string, string>> lines = new List<Dictionary<string, string>>();
        var oneTable = new Tbl(tableName, lines);
        // The table is added before reading starts, so if opening or reading fails the caller
        // still gets a Dset holding this table; rows are appended to lines afterwards.
        data.Add(oneTable, false, false);

        try
        {
            // ParadoxReader takes the containing folder and the bare table name, so the path is
            // split: for the example above, "C:\data" and "CUST".
            var ptab = new ParadoxReader.ParadoxTable(Directory.GetParent(filepath).ToString(), tableName);

            int i = 0;
            foreach (var rec in ptab.Enumerate())
            {
                i++;
                // The status is sent once per record with the running count, so a 500-record file
                // sends 500 updates ending with "Reading 500 records from ...".
                m.PlayEffect("Status", string.Format("Reading {0} records from {1}.", i, filepath));
                var row = new Dictionary<string, string>();
                try
                {
                    for (int fld = 0; fld < ptab.FieldCount; fld++)
                    {
                        try
                        {
                            // Concatenating with "" turns every value into text and a null value
                            // into an empty string. A repeated field name makes Add throw; the
                            // catch below reports it, and the row keeps the first value.
                            row.Add(ptab.FieldNames[fld], rec.DataValues[fld] + ""); // convert any object into string
                        }
                        catch (Exception er)
                        {
                            m.HandleException(er);
                        }
                    }
                }
                catch (Exception er)
                {
                    // Reached only by a failure outside the per-field catch; the row is then
                    // dropped instead of being added half-built.
                    m.HandleException(er);
                    continue;
                }
                lines.Add(row);
            }
            // set schema (types of columns what we got from paradox)

            try
            {
                // The schema is built after all rows, from the header alone, so it is set even
                // when the table has no records.
                for (int i2 = 0; i2 < ptab.FieldCount; i2++)
                {
                    var fname = ptab.FieldNames[i2];
                    ParadoxReader.ParadoxFile.FieldInfo ft = ptab.FieldTypes[i2];


                    // Every field first gets string with size 0. Only types with their own case
                    // below replace it, so memo, BLOb, OLE, graphic, BCD and bytes fields stay
                    // plain strings, as do any unlisted types.
                    oneTable.Schema[fname] = new ColumnSchema(fname, "".GetType(), 0); //default

                    switch (ft.fType)
                    {
                        case ParadoxReader.ParadoxFieldTypes.Alpha:
                            {

                                // Alpha fields stay strings but carry their declared Paradox size.
                                oneTable.Schema[fname] = new ColumnSchema(fname, "".GetType(), ft.fSize);
                                break;
                            }

                        case ParadoxReader.ParadoxFieldTypes.MemoBLOb:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.BLOb:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.FmtMemoBLOb:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.OLE:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Graphic:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.BCD:
                            {
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Bytes:
                            {
                                break;
                            }

                        // Date, Time and Timestamp all map to DateTime, so a time-only field is
                        // typed as a full date.
                        case ParadoxReader.ParadoxFieldTypes.Date:
                        case ParadoxReader.ParadoxFieldTypes.Time:
                        case ParadoxReader.ParadoxFieldTypes.Timestamp:
                            {
                                oneTable.Schema[fname] = new ColumnSchema(fname, new DateTime().GetType(), 0);
                                break;
                            }
                        // Number maps to double; Short, Long and AutoInc map to int; Currency maps
                        // to decimal; Logical maps to bool; all of these get size 0.
                        case ParadoxReader.ParadoxFieldTypes.Number:
                            {

                                oneTable.Schema[fname] = new ColumnSchema(fname, 0.0.GetType(), 0);
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Short:
                        case ParadoxReader.ParadoxFieldTypes.Long:
                        case ParadoxReader.ParadoxFieldTypes.AutoInc:
                            {
                                oneTable.Schema[fname] = new ColumnSchema(fname, 0.GetType(), 0);
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Currency:
                            {
                                oneTable.Schema[fname] = new ColumnSchema(fname, 0m.GetType(), 0);
                                break;
                            }
                        case ParadoxReader.ParadoxFieldTypes.Logical:
                            {
                                oneTable.Schema[fname] = new ColumnSchema(fname, false.GetType(), 0);
                                break;
                            }

                    }
                }
            }
            catch (Exception er)
            {
                // A failure here stops schema building at that column, so later columns get no
                // entry; the rows already read are still returned.
                m.HandleException(er);
            }
        }
        catch (Exception er)
        {
            // Catches failures to open or enumerate the table; rows gathered before the failure
            // stay in the returned Dset.
            m.HandleException(er);
        }

        return data;
    }
    /// <summary>
    /// Returns false, so a Dset with several tables is never written to one Paradox file.
    /// </summary>
    public bool OkToSaveAllInOneFile(Dset data)
    {
        return false;
    }

    // DB
    public string Save(Dset ds, WriterOptions wp)
    {
        StringBuilder sb = new StringBuilder();
        // The data source is the folder wp.foldername rather than a file, with Paradox 4.x
        // extended properties for the Jet OLE DB provider.
        var conStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + wp.foldername + ";Extended Properties=Paradox 4.x;";
        using OleDbConnection connection = new OleDbConnection(conStr);
        connection.Open();

        // prepare data
        g.NormalizeColumnsAmountForEveryRow(ds, true);
        // Tables are saved one after another over the same open connection. The using declaration
        // closes it when Save returns, including after an exception.
        foreach (var table in ds.tables)
        {
            // format for paradox condition
            table.name = g.MakeValName(0, table.name, "tb");
            // Names longer than 8 characters are cut to their first 8, e.g. a made-valid name
            // "customers" becomes "customer".
            if (table.name.Length > 8)
                table.name = table.name.Substring(0, 8);
            db.SaveTable(table, connection);
            // The returned text has one "<name> Saved" line per table, using the shortened name.
            sb.AppendLine(table.name + " Saved");
        }

        return sb.ToString();
    }
}
