/// <summary>
/// Two strings, ErrCode and ErrMessage, carried as the Error field of the response structs.
/// </summary>
public struct WsError
{
    public string ErrCode;
    public string ErrMessage;
}
