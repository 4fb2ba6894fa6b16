/// <summary>
/// Muhasebe Web Servisi - Fatura Log
/// </summary>
public struct MuhFatResp
{
    public WsError Error;
    /// <summary>
    /// FatList is an untyped DataSet whose columns are not declared in this struct.
    /// </summary>
    public System.Data.DataSet FatList;
}

public struct MuhFatDetayResp
{
    public WsError Error;
    public System.Data.DataSet FatDetayList;
}
