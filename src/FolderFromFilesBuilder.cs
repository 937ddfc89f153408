/*
 * Moves each file listed in a table into a folder named after the file without its extension,
 * inside the table's Path directory. When dry is true, Transform only describes the folders and
 * moves; otherwise it performs them, collecting report lines in one StringBuilder. Each row needs
 * a "Name" key holding a file name relative to Path. CollectFolders merges equal stems, so "a.txt"
 * and "a.jpg" share folder "a".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;



    public class FolderFromFilesBuilder : IDSetBuilder
    {
        Manager man;
        BaseFileOps bp;
        public FolderFromFilesBuilder(Manager man)
        {
            this.man = man;
            bp = new BaseFileOps();
        }

        public string Transform(Dset data, bool dry)
        {
            var sb = new StringBuilder();

            if (dry)
            {
                foreach (var t in data.tables)
                {
                    PreviewTable(t, sb);
                }
            }
            else
            {
                foreach (var t in data.tables)
                {
                    ProcessTable(t, sb);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// For path "docs" and name "a.txt" the target is docs\a\a.txt. An existing target leaves
        /// the source in place. Any exception is passed to man.HandleException and then returned as
        /// an error line.
        /// </summary>
        public String MoveFile(string path, string name)
        {
            string s = "";
            try
            {
                string sourcePath = Path.Combine(path, name);
                string destPath = Path.Combine(path, Path.GetFileNameWithoutExtension(name), name);

                // Check if the file already exists.
                if (File.Exists(destPath))
                {
                    s = name + " already exists.";
                }
                else
                {
                    File.Move(sourcePath, destPath);
                    s = name + " moved.";
                }
            }
            catch (Exception e)
            {
                s = "Error moving " + name + " file:" + e.Message;
                man.HandleException(e);
            }
            return s;
        }

        void ProcessTable(Tbl t, StringBuilder sb)
        {
            // Folders are created first because File.Move fails when the destination directory
            // does not exist; a table with no rows produces only a blank line.
            Dictionary<string, string> names = CollectFolders(t);
            sb.AppendLine();
            if (names.Count > 0)
            {
                sb.AppendLine("Creating folders into: " + t.Path);
                foreach (var n in names.Keys)
                {
                    sb.AppendLine(bp.CreateDir(t.Path, n));
                }

                sb.AppendLine();
                sb.AppendLine("Moving files into folders: " + t.Path);
                foreach (var row in t.data)
                {
                    var k = row["Name"];
                    sb.AppendLine(MoveFile(t.Path, k));
                }
            }
        }

        /// <summary>
        /// Mirrors ProcessTable step for step but touches no files.
        /// </summary>
        void PreviewTable(Tbl t, StringBuilder sb)
        {
            Dictionary<string, string> names = CollectFolders(t);
            sb.AppendLine();
            if (names.Count > 0)
            {
                sb.AppendLine("Following folders will be created into: " + t.Path);
                foreach (var n in names.Keys)
                {
                    sb.AppendLine(n);
                }

                sb.AppendLine();
                sb.AppendLine("Following files will be moved into newly created folders: " + t.Path);
                foreach (var row in t.data)
                {
                    var k = Path.GetFileNameWithoutExtension(row["Name"]);
                    sb.AppendLine(row["Name"] + " into " + k + " folder.");
                }
            }
        }

        public Dictionary<string, string> CollectFolders(Tbl t)
        {
            // Used as a set: keys and values are both the stem, and a repeated stem overwrites its
            // own entry.
            Dictionary<string, string> set = new Dictionary<string, string>();
            foreach (var row in t.data)
            {
                var k = Path.GetFileNameWithoutExtension(row["Name"]);
                set[k] = k;
            }
            return set;
        }
    }
