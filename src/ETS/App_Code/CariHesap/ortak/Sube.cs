/// <summary>
/// A Sube record with an id, code and name; SubeListResp returns an array of them with a WsError.
/// </summary>
public struct Sube
{
    public int SubeId;
    public string SubeKodu;
    public string SubeAdi;
}

public struct SubeListResp
{
    public WsError Error;
    public Sube[] Subeler;
}
