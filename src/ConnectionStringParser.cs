using System.Data.OleDb;

class ConnectionStringParser : IParser
{
    Manager m;
    OleDbOps db;

    public ConnectionStringParser(Manager m)
    {
        this.m = m;
        db = new OleDbOps(m);
    }

    public Dset GetData(string f)
    {
        // The first override argument is a format string, and {0} is replaced by the input path to
        // form the OLE DB connection string.
        string connStr = string.Format(m.O<string[]>("OverrideParserArgs")[0],f);

        OleDbConnection connection = new OleDbConnection(connStr);

        connection.Open();
        // The schema result is discarded. This connection is closed here, and GetDset opens its
        // own.
        connection.GetSchema("Tables", new string[4] { null, null, null, "Table" });
        connection.Close();
       
        return db.GetDset(f, false,connStr);

    }



}
