/*
 * Holds constants and small types the apps share: option keys and option lists shown as choices,
 * the fixed notices for demo mode, app names, conversion and format enums, the parts of a calendar
 * page, and a helper that runs async work synchronously. AsyncHelpers.RunSync gives the calling
 * thread its own queue-based synchronization context, so awaited continuations are posted back to
 * that thread and run in a loop there until the task ends. The previous context is put back
 * afterwards, and a failure of the task is rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>Option keys, option lists and fixed texts shared by the apps.</summary>
public static class C
{
    public const string AllTables = "AllTables";
    public const string AllFilesInOneSheet = "AllFilesInOneSheet";
    public const string ExcelOps = "ExcelOps";
    public const string LowerCaseUpperCase = "LowerCaseUpperCase";
    public const string UpperCase = "UpperCase";
    public const string LowerCase = "LowerCase";
    public const string RemoveSpecialCharacters = "RemoveSpecialCharacters";
    /// <summary>
    /// The number formats on offer: the default, or a dot or a comma as the decimal separator.
    /// </summary>
    public static readonly List<string> DecimalsTypes = new List<string> { "Default", "1234.56", "1234,56" };
    public static readonly List<string> SortDirs = new List<string> { "Ascending", "Descending" };
    public static readonly List<string> SortTypes = new List<string> { "Text", "Numeric", "Date" };
    public static readonly List<string> DocuSizes = new List<string> { "A4", "A3", "A2", "A1", "A0" };
    public static readonly List<string> ExportsList = new List<string> { "Save as Word", "Save as Web Page", "Save as Csv", "Save as Text", "Save as Xml", "Save as Wiki" };
    public static readonly string[] calFields = { "Summary", "Start", "End", "Location", "Description" };
    public const string jalvoro = BaseAp.jalvoro;
    /// <summary>
    /// This is joined at compile time from BaseAp.jalvoro, so every use carries the same text.
    /// </summary>
    public const string cw = "Created with converter tools " + jalvoro;
    public const string unlckForData = "Unlock app to see full data";
    /// <summary>
    /// It starts with a space so it can be appended directly after a value.
    /// </summary>
    public const string unlckForDataUrl = " (demo: unlock app to see full data " + jalvoro + ")";
    /// <summary>
    /// Both demo texts begin and end with line breaks, so they stand apart when appended to a
    /// result.
    /// </summary>
    public const string WatermarkResult = "\r\nDemo mode: a watermark has been added to the result, unlock app to remove it.\r\n";
    public const string dmo = "\r\nDemo mode: only part of the data has been processed, unlock app to process all data.\r\n";
}

/// <summary>App names: also the names of the app's settings files.</summary>
public static class A
{
    public const string AccessToJson = "Ms Access to Json";
    public const string DbfToWord = "Dbf to Word";
    public const string intoSQL = "Into SQL";
}

/// <summary>A flat grid, or one key/value card per row.</summary>
public enum ConvTypes { FlatTable, Cards }

public enum Typ { WptToGpx, GpxToTcx, TcxToGpx, GpxToKml, KmlToGpx, GpxToWpt }

public enum QrType { Text, Url }

/// <summary>The pieces of a month calendar page.</summary>
public class CalTags
{
    public string title;
    public DateTime startDate;
    public DateTime endDate;
    public string beginData;
    public string beginRow;
    public string endRow;
    public string dateCell;
    public string emptyCell;
    public string endData;
    public string eventFormat;
}

/// <summary>Runs async work to completion on the calling thread.</summary>
public static class AsyncHelpers
{
    public static void RunSync(Func<Task> task)
    {
        // Wraps the task in one that returns a dummy true, so the generic overload does all the
        // work.
        RunSync(async () => { await task(); return true; });
    }

    public static T RunSync<T>(Func<Task<T>> task)
    {
        // The current context is saved here and restored in the finally block, so the caller keeps
        // its context even if the pump fails.
        var old = SynchronizationContext.Current;
        var sync = new PumpContext();
        SynchronizationContext.SetSynchronizationContext(sync);
        T ret = default(T);
        try
        {
            // The task starts from inside the pump, so its awaits capture this context and post
            // their continuations to the queue.
            sync.Post(async _ =>
            {
                // Exceptions are stored rather than thrown, and Complete runs in every case, so
                // Run ends once the task finishes.
                try { ret = await task(); }
                catch (Exception e) { sync.Error = e; }
                finally { sync.Complete(); }
            }, null);
            // Blocks and runs queued callbacks on this thread until Complete closes the queue and
            // it is drained.
            sync.Run();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(old);
        }
        if (sync.Error != null)
        {
            // ExceptionDispatchInfo rethrows the stored exception with its original stack trace
            // instead of wrapping it.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(sync.Error).Throw();
        }
        return ret;
    }

    private class PumpContext : SynchronizationContext
    {
        public Exception Error;
        private readonly System.Collections.Concurrent.BlockingCollection<Tuple<SendOrPostCallback, object>> queue =
            new System.Collections.Concurrent.BlockingCollection<Tuple<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state) { queue.Add(Tuple.Create(d, state)); }
        /// <summary>
        /// Synchronous Send is refused; only posted work runs.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) { throw new NotSupportedException("Send"); }
        public void Complete() { queue.CompleteAdding(); }
        public void Run()
        {
            foreach (var work in queue.GetConsumingEnumerable()) { work.Item1(work.Item2); }
        }
        /// <summary>
        /// Returns itself, so any copy still posts into the same queue.
        /// </summary>
        public override SynchronizationContext CreateCopy() { return this; }
    }
}
