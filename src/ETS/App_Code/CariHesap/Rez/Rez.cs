/// <summary>
/// Rezervasyon
/// </summary>
public struct Rez
{
    public WsError Error;
    /// <summary>
    /// tRez is a DataSet; its tables and columns are not described here.
    /// </summary>
    public System.Data.DataSet tRez;
}
