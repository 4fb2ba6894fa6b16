/// <summary>
/// A Depo record, plus a response pairing a WsError with a Depo array.
/// </summary>
public struct Depo
{
    public int DepoId;
    public string DepoKodu;
    public string DepoAdi;
}

public struct DepoListResp
{
    public WsError Error;
    public Depo[] Depolar;
}
