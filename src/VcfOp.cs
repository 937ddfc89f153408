/// <summary>
/// Reuses CsvOp, giving its constructor a one-character array holding ':'.
/// </summary>
public class VcfOp : CsvOp
{
    public VcfOp() : base(new[] { ':' })
    {


    }

  
}
