/*
 * Renames the files listed in the Path column of every row, building each new name from the old
 * one by the enabled options in a fixed order. Target paths produced in one Transform call are
 * remembered, so files that end up with the same name get numbered suffixes. A dry run only
 * reports the planned renames; otherwise each file is moved and dropped from the input list.
 * Outcomes and per-step errors go into the returned text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;

/*
 * Renames files, folders
 * 
 * 1. Works with full set - files in particular folder
 * 
 */

class Renamer : IDSetBuilder
{
    Manager m;
    /// <summary>
    /// Full target paths already handed out in the current Transform call; reset at its start, so
    /// numbering spans all tables of one call.
    /// </summary>
    List<string> newFilesList;

    public Renamer(Manager man)
    {
        m = man;
    }

    public string Transform(Dset data,bool dry)
    {
        newFilesList = new List<string>();

        StringBuilder sb = new StringBuilder();
        foreach (Tbl t in data.tables)
        {
            ProcessTable(t, sb, dry);
        }

        return sb.ToString();
    }

    private void ProcessTable(Tbl t, StringBuilder sb,bool dry)
    {

        m.RunSafe(() =>
        {
            foreach (Dictionary<string, string> row in t.data)
            {
                ProcessRow(row, sb,dry);
            }
        });
        
    }

    /// <summary>
    /// Keeps only ASCII letters, digits, dots and underscores: "Été 2024-v1" becomes "t2024v1", and
    /// a name made only of other characters becomes empty.
    /// </summary>
    public string RemoveSpecialCharacters(string str)
    {
        StringBuilder sb = new StringBuilder();
        foreach (char c in str)
        {
            if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c=='.' || c=='_' )
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    void ProcessRow(System.Collections.Generic.Dictionary<string, string> row, StringBuilder sb,bool dry)
    {
        m.RunSafe(() =>
        {

            string filePath = row["Path"];
            string oldName = Path.GetFileName(filePath);
            string dir = Path.GetDirectoryName(filePath);
            string newName = Path.GetFileNameWithoutExtension(filePath);
            string ext = Path.GetExtension(filePath);

            // The steps run in this order, each on the previous result; if both case options are
            // on, upper case wins because it runs later.
            if (m.O<bool>("RemovePrefixBeforeCharacterChecked"))
            {
                newName = RemovePrefixBeforeCharacter(newName, sb);
            }

            if (m.O<bool>("RemoveSuffixAfterWordChecked"))
            {
                newName = RemoveSuffixAfterWord(newName, sb);
            }

            if (m.O<bool>("RemovePrefixBeforeWordChecked"))
            {
                newName = RemovePrefixBeforeWord(newName, sb);
            }

            if (m.O<bool>("RemoveSuffixAfterCharacterChecked"))
            {
                newName = RemoveSuffixAfterCharacter(newName, sb);
            }

            if (m.O<bool>("ReplaceWordWithChecked"))
            {
                newName = ReplaceWordWith(newName);
            }

            if (m.O<bool>(C.LowerCase))
            {
                newName = newName.ToLower();
            }

            if (m.O<bool>(C.UpperCase))
            {
                newName = newName.ToUpper();
            }

            if (m.O<bool>(C.RemoveSpecialCharacters))
            {
                newName = RemoveSpecialCharacters(newName);
            }

            string baseName = newName;

            string newFile = dir + "\\" + newName + ext;
            // The first free name is taken: if two files both become a.txt, the first keeps it and
            // the second gets a_1.txt, then a_2.txt and so on, with at most 999 numbered names
            // tried. Only names from this run are checked, not files already on disk.
            for (int i = 1; i < 1000; i++)
            {
                if (newFilesList.Contains(newFile))
                {
                    newName = baseName + "_" + i;
                    newFile = dir + "\\" + newName + ext;
                }
                else
                {
                    newFilesList.Add(newFile);
                    break;
                }
            }

            // The comparison is ordinal, so a change of case alone counts as a rename.
            if (newName + ext != oldName)
            {
                if (dry)
                {
                    sb.AppendFormat("\r\n\"{0}\" will be renamed to \"{1}{2}\"", oldName, newName, ext);
                }
                else
                {
                    try
                    {
                        // File.Move throws if the target already exists, which lands in the catch
                        // below and is logged for this file only.
                        File.Move(filePath, newFile);
                        sb.AppendFormat("\r\n\"{0}\" renamed to \"{1}{2}\"", oldName, newName, ext);
                        m.InputItems.Remove(filePath);
                    }
                    catch (Exception e)
                    {
                        sb.AppendFormat("\r\n\"Error renaming {0}\" to \"{1}{2}\":{3}", oldName, newName, ext, e.Message);
                    }
                }
            } else
            {
                sb.AppendFormat("\r\n\"{0}{1}\" will remain.", newName,ext);
            }
        });
    }

    string ReplaceWordWith(string newName)
    {
        // An empty or null search word makes string.Replace throw, which this method does not
        // catch.
        return newName.Replace(m.O<string>("ReplaceWordWith"), m.O<string>("ReplaceWordWithThisOne"));
    }

    string RemovePrefixBeforeWord(string newName,StringBuilder sb)
    {
        string res = newName;
        try
        {
            int pos = ValidateWord(newName, "RemovePrefixBeforeWord");
            // The cut starts at the word, so the word stays: "old_report" with word "report"
            // becomes "report".
            res = res.Substring(pos, newName.Length - pos);

        }
        catch (AssertionException e)
        {
            // On failure the name passes on unchanged and the error is logged, so later steps
            // still run.
            sb.AppendFormat("\r\nError processing {0}: {1}", newName, e.Message);
        }

        return res;
    }

    string RemoveSuffixAfterWord(string newName, StringBuilder sb)
    {
        string res = newName;
        try
        {
            int pos = ValidateWord(newName, "RemoveSuffixAfterWord");
            // The cut ends where the word starts, so the word goes too: "report_final" with
            // "_final" becomes "report".
            res = res.Substring(0, pos);
        }
        catch (AssertionException e)
        {
            sb.AppendFormat("\r\nError processing {0}: {1}", newName, e.Message);
        }

        return res;
    }

    int ValidateWord(string newName,string optionKey)
    {
        string word = m.O<string>(optionKey);

        // IndexOf finds the first match, case-sensitively and by the current culture; an empty
        // word matches at 0.
        int pos = newName.IndexOf(word);
        Assertions.IsTrue(pos >= 0, "Word " + word + " hasn't been found");

        return pos;
    }

    string RemoveSuffixAfterCharacter(string newName,StringBuilder sb)
    {
        string res = newName;
        try
        {
            int pos = ValidateNumberPosition(newName, "RemoveSuffixAfterCharacter");
            // With 3, "abcdef" becomes "abc".
            res = res.Substring(0, pos);
        }
        catch (AssertionException e)
        {
            sb.AppendFormat("\r\nError processing {0}: {1}", newName, e.Message);
        }

        return res;            
        
    }

    string RemovePrefixBeforeCharacter(string newName,StringBuilder sb)
    {
        string res = newName;
        try
        {
            int pos = ValidateNumberPosition(newName, "RemovePrefixBeforeCharacter");
            // The number is a zero-based cut point: 3 turns "abcdef" into "def".
            res = res.Substring(pos, newName.Length - pos);

        }
        catch (AssertionException e)
        {
            sb.AppendFormat("\r\nError processing {0}: {1}", newName, e.Message);
        }

        return res;

    }

    private int ValidateNumberPosition(string newName, string optionKey)
    {
        // A missing option becomes an empty string here and fails the number check.
        string pos = m.O<object>(optionKey) + "";
        int n = 0;
        bool res = int.TryParse(pos, out n);
        Assertions.IsTrue(res, "Position character# must be number.");
        Assertions.IsTrue(n > 0, "Number must be more than zero.");
        // So n runs from 1 to length minus 1, and either cut keeps at least one character.
        Assertions.IsTrue(n < newName.Length, "Number must be less than string length.");

        return n;
    }
}
