/// <summary>
/// Plain data shapes for an account list and a save result: each response pairs a WsError with
/// either an array of Account records or one integer AccountId.
/// </summary>
public struct AccountListResponse
{
    public WsError Error;
    public Account[] Accounts;
}

public struct SaveAccountResponse
{
    public WsError Error;
    public int AccountId;
}

public struct Account
{
    public int ID;
    public string Code;
    public string AccName;
    public string AccType;
    public string AccGroup;
    public string AccCurr;
    public string Address;
    public string TaxOffice;
    public string TaxOfficeNumber;
    public string TelI;
    public string TelII;
    public string IDNo;
    public string EK2;
}
