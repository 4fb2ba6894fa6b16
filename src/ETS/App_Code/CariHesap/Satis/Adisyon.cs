/// <summary>
/// Adisyon
/// </summary>
public struct AdisyonDetayListesi
{
    public WsError Error;
    /// <summary>
    /// Detail rows come as an untyped DataSet; read columns by name.
    /// </summary>
    public System.Data.DataSet AdisyonDetayList;
}
