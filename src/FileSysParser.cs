/*
 * Turns files into table rows. ProcessDirectory lists only the top-level files of a directory, and
 * ProcessFile adds one row per file with its name, readable size and creation and last-write
 * times, plus the full path when the IncludePath option is set. The constructor does not create
 * table, so a caller must assign it before any file is processed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;

    /// <summary>
    /// Parser for local file info
    /// </summary>
    public class FileSysParser
    {
        public Manager m;
        public Tbl table;

        public const string Column_Path = "Path";
        public const string Column_Name = "Name";
        public const string Column_Size = "Size";
        public const string Column_Created = "Created";
        public const string Column_LastModified = "Last modified";


        public FileSysParser(Manager m)
        {
            this.m = m;
        }

        public void ProcessDirectory(string targetDirectory)
        {

            // Process the list of files found in the directory.
            string[] fileEntries = Directory.GetFiles(targetDirectory);
            foreach (string fileName in fileEntries)
                ProcessFile(fileName);
        }

        public void ProcessFile(string path)
        {
            Dictionary<string, string> item = new Dictionary<string, string>();
            var fi = new FileInfo(path);
            item[Column_Name] = fi.Name;
            item[Column_Size] = ReadableSize(fi.Length);
            item[Column_Created] = fi.CreationTime + "";
            item[Column_LastModified] = fi.LastWriteTime + "";
            // Rows carry Path only when this option is on, so the column set depends on it.
            if (m.O<bool>("IncludePath"))
                item[Column_Path] = path;
            table.data.Add(item);
        }

        public string ReadableSize(long len)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            int order = 0;
            // Integer division drops the remainder: 1536 bytes gives order 1 and len 1, so "1 KB".
            // The loop stops at TB, leaving larger values as a TB count.
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len = len / 1024;
            }

            // Adjust the format string to your preferences. For example "{0:0.#}{1}" would
            // show a single decimal place, and no space.
            return String.Format("{0:0.##} {1}", len, sizes[order]);
        }

    }
