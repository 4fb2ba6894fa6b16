/// <summary>
/// Reuses the Departman record type for its array, paired with a WsError.
/// </summary>
public struct GetPaymentCodeListResponse
{
    public WsError Error;
    public Departman[] Departman;
}
