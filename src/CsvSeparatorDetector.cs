/*
 * Guesses the field separator of delimited text by counting candidate characters that fall outside
 * quoted fields in the first rows, then picking the most frequent one. The file overload opens a
 * reader, scans 10 rows against a copy of the public Separators list, and keeps a comma as the
 * result if anything throws, passing the exception to the Manager. The reader overload does the
 * quote-aware scanning and can be used on its own with any reader, row limit and candidate list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class CsvSeparatorDetector
{
    private Manager m;

    /// <summary>
    /// Order matters: when two candidates reach the same count, the one listed earlier wins.
    /// </summary>
    public List<char> Separators = new List<char> { ',',';','\t','|', };

    public CsvSeparatorDetector(Manager man)
    {
        m = man;
    }

    public char Detect(string filePath)
    {
        char seperator = ',';
        try
        {
            using (var reader = new StreamReader(filePath))
            {
                // A '\0' from the scan, meaning no candidate was found, is returned as is and does
                // not fall back to the comma.
                seperator = Detect(reader, 10, Separators.ToArray());
            }
        }
        catch (Exception ex)
        {
            m.HandleException(ex);

        }
        return seperator;

    }
    /// <summary>
    /// Reads one character at a time until rowCount unquoted newlines or end of input, keeping a
    /// count per candidate in the same order as separators.
    /// </summary>
    public char Detect(TextReader reader, int rowCount, IList<char> separators)
    {
        IList<int> separatorsCount = new int[separators.Count];

        int character;
        int row = 0;
        bool quoted = false;
        bool firstChar = true;
        while (row < rowCount)
        {
            character = reader.Read();

            switch (character)
            {
                // A quote opens a quoted field only when it is the first character of a field;
                // inside quotes, a doubled quote is an escaped quote and a single one closes the
                // field.
                case '"':
                    if (quoted)
                    {
                        if (reader.Peek() != '"') // Value is quoted and current character is " and next character is not ".
                            quoted = false;
                        else
                            reader.Read(); // Value is quoted and current and next characters are "" - read (skip) peeked qoute.
                    }
                    else
                    {
                        if (firstChar)
                            quoted = true;
                    }
                    break;
                // A newline inside quotes belongs to the value and does not end the row.
                case '\n':
                    if (!quoted)
                    {
                        ++row;
                        firstChar = true;
                        continue;
                    }
                    break;
                // End of input sets row to the limit so the loop stops after this pass.
                case -1:
                    row = rowCount;
                    break;
                default:
                    if (!quoted)
                    {
                        // Inside quotes a candidate character is data and is not counted.
                        int index = separators.IndexOf((char)character);
                        if (index != -1)
                        {
                            ++separatorsCount[index];
                            firstChar = true;
                            continue;
                        }
                    }
                    break;
            }
            // Every character that reaches this point ends the start of the field, so a quote that
            // appears later in the field is treated as ordinary text.
            if (firstChar)
                firstChar = false;
        }

        // With separators ',' and ';', the input a;b,c;d gives counts [1, 2], so ';' is returned;
        // an empty candidate list makes Max throw.
        int maxCount = separatorsCount.Max();
        if (maxCount == 0)
        {
            // '\0' signals that no candidate appeared outside quotes.
            return '\x0';
        }
        else
        {
            return separators[separatorsCount.IndexOf(maxCount)];
        }
    }
}
