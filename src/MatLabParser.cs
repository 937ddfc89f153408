using BilSimser.GeoJson;
using csmatio.io;
using csmatio.types;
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
