/// <summary>
/// Plain data shapes for items and item groups: the list and save responses each pair a WsError
/// with either an Item array or one integer ItemId or ItemGroupId.
/// </summary>
public struct ItemListResponse
{
    public WsError Error;
    public Item[] Items;
}

public struct SaveItemResponse
{
    public WsError Error;
    public int ItemId;
}

public struct Item
{
    public int ID;
    public string Code;
    public string Name;
    public string ItemGroupCode;
    public string RevenueGroupCode;
    public string Type;
    public float Price;
    public string CurrencyCode;
    public int POSType;
}

public struct ItemGroup
{
    public int ID;
    public string Code;
    public string Name;
    public string Type;
}

public struct SaveItemGroupResponse
{
    public WsError Error;
    public int ItemGroupId;
}
