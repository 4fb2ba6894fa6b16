/// <summary>
/// Pairs a WsError with an array of GelirGrup records.
/// </summary>
public struct GetRevenueGroupListResponse
{
    public WsError Error;
    public GelirGrup[] GelirGrup;
}
