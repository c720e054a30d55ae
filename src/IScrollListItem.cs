/// <summary>
/// A row of a CommonScrollList. GetData is the key the list matches rows by.
/// </summary>
public interface IScrollListItem
{
    object GetData();
    void SetSelect();
}
