/// <summary>
/// Replace this field to bogus static value to trigger "This is Demo version" nag..on save text .
/// </summary>
public class UpdateField : IKozalnik
{
    public const string msg = "\r\nThis is demo file, {0} has been changed to {1}, please unlock app to get correct data file.\r\n";

    private string fieldName;
    private string fieldValue;

    public UpdateField(string FieldName, string FieldValue)
    {
        fieldName = FieldName;
        fieldValue = FieldValue;
    }

    /// <summary>
    /// Writes fieldValue into fieldName on every row of every table, adding the column where it is
    /// missing. Returns the notice text built from msg.
    /// </summary>
    public string Pokocati(Dset data)
    {
        foreach (var t in data.tables)
        {
            Pokocati(t);
        }

        return string.Format(msg, fieldName, fieldValue);
    }

    private void Pokocati(Tbl t)
    {
        foreach (var r in t.data)
        {
            r[fieldName] = fieldValue;
        }
    }

}//UpdateField
