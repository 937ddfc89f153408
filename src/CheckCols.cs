/// <summary>
/// Pairs a column name with a selected flag; both can be changed later.
/// </summary>
public class CheckCols
{
    public CheckCols(string name, bool isSelected)
    {
        this.Name = name;
        this.IsSelected = isSelected;
    }
    public string Name { set; get; }
    public bool IsSelected { set; get; }
}
