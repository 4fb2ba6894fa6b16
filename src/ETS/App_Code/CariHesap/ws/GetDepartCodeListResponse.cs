/// <summary>
/// Pairs a WsError with an array of Departman records.
/// </summary>
public struct GetDepartCodeListResponse
{
    public WsError Error;
    public Departman[] Departman;
}
