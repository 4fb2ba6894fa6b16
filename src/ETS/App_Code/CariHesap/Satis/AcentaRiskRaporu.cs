/// <summary>
/// Satış Raporları
/// </summary>
public struct AcentaRiskRaporu
{
    public WsError Error;
    /// <summary>
    /// The report rows come as a DataSet with no declared column layout.
    /// </summary>
    public System.Data.DataSet AcentaRiskList;
}
