/// <summary>
/// FaturaGrup wraps one name string; FaturaGrupResp returns an array of them with a WsError.
/// </summary>
public struct FaturaGrup
{
    public string GrupAdi;
}

public struct FaturaGrupResp
{
    public WsError Error;
    public FaturaGrup[] Gruplar;
}
