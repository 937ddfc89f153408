/// <summary>
/// Holds one cell's position: its column as text and as a number, and its row.
/// </summary>
public class ExcellCell
{
    internal string col;
    internal int colNum;
    internal int row;
}
