/// <summary>
/// Sort direction for a server list, or Off for unsorted.
/// </summary>
public enum ServerSortState
{
    Off,
    Ascending,
    Descending
}
