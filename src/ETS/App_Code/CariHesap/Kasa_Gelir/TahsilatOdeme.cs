/// <summary>
/// Pairs a WsError with ExcList, an untyped System.Data.DataSet result.
/// </summary>
public struct Exchange
{
    public WsError Error;
    public System.Data.DataSet ExcList;
}
