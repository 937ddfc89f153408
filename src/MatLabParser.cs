using BilSimser.GeoJson;
using csmatio.io;
using csmatio.types;
using System;
using System.Globalization;
using System.IO;
using System.Windows;

/*
 * reads Matlab file
 */
class MatLabParser : IParser
{
    Manager m;

    public MatLabParser(Manager m)
    {
        this.m = m;
    }


    public Dset GetData(string fileName)
    {
        Dset ds = new Dset(Path.GetFileNameWithoutExtension(fileName));

        try
        {
            var matFileReader = new MatFileReader(fileName);

            // Each array is converted on its own, so one bad variable does not drop the others.
            foreach (MLArray mla in matFileReader.Data)
            {
                m.RunSafe(() =>
                {
                    ds.Add(MlaToTbl(mla), false, false);
                });
            }
        }
        catch (IOException e)
        {
            // Only IOException is turned into the invalid-file message. Other errors propagate.
            m.HandleException(e);
            Assertions.Throw("Invalid binary MAT-file! Please select a valid binary MAT-file.");
        }

        return ds;
    }

    private Tbl MlaToTbl(MLArray mla)
    {
        return mla.toTbl();
    }
}

/// <summary>
/// Turns a MAT-file variable into a table named after it: M rows × N columns of text, one column
/// a field for a struct (one row a struct element), one column for a char array (one row a line).
/// </summary>
public static class MLArrayExtensions
{
    public static Tbl toTbl(this MLArray a)
    {
        var t = new Tbl(a.Name);
        if (a is MLStructure s)
        {
            for (int i = 0; i < s.Size; i++)
            {
                var row = t.newRecord();
                foreach (string f in s.FieldNames)
                    row[f] = Text(s[f, i]);
            }
        }
        else if (a is MLChar c)
        {
            for (int i = 0; i < c.M; i++)
                t.newRecord()[a.Name] = c.GetString(i);
        }
        else
        {
            for (int i = 0; i < a.M; i++)
            {
                var row = t.newRecord();
                for (int j = 0; j < a.N; j++)
                    row["Col" + (j + 1)] = Element(a, a.Index(i, j));
            }
        }
        return t;
    }

    // Element k (column-major) of a numeric, logical or cell array as text; complex as "re+imi".
    static string Element(MLArray a, int k)
    {
        if (a is MLCell c)
            return Text(c.Cells[k]);
        var n = a as MLNumericArray;
        if (n == null)
            return "";
        string re = Convert.ToString(n.Real.GetValue(k), CultureInfo.InvariantCulture);
        if (n.Imag == null)
            return re;
        string im = Convert.ToString(n.Imag.GetValue(k), CultureInfo.InvariantCulture);
        return re + (im.StartsWith("-") ? "" : "+") + im + "i";
    }

    // A nested array in one cell: a one-line string or a scalar as its value, else "[MxN class]".
    static string Text(MLArray a)
    {
        if (a is MLChar c && c.M == 1)
            return c.GetString(0);
        if (a.Size == 1 && !(a is MLStructure))
            return Element(a, 0);
        return "[" + a.M + "x" + a.N + " " + a.TypeName + "]";
    }
}
