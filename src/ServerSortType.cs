/// <summary>
/// Selects which server list field entries are sorted by.
/// </summary>
public enum ServerSortType
{
    Name,
    Ip,
    Ping,
    Players,
    Map,
    Version
}
