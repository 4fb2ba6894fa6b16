/// <summary>
/// Plain data shapes for invoice lists: InvoiceListResponse nests an InvoiceDetail array inside
/// each Invoice, while GetInvoiceListResponse returns objBillMaster headers and objBillDetail lines
/// as two separate flat arrays whose entries each carry a FatId.
/// </summary>
public struct InvoiceListResponse
{
    public WsError Error;
    public Invoice[] Invoices;
}

public struct Invoice
{
    public int InvoiceId;
    public string Name;
    public string Address;
    public string TaxBody;
    public string TaxNo;
    public float BasisAmount;
    public float VATAmount;
    public float TotalAmount;
    public InvoiceDetail[] InvoiceDetails;
}

public struct InvoiceDetail
{
    public int InvoiceId;
    public string DepartmentCode;
    public string IncomeGroupCode;
    public string Note;
    public float UnitPrice;
    public float VATRate;
    public float Total;
}

public struct GetInvoiceListResponse
{
    public WsError Error;
    public objBillMaster[] InvoiceMaster;
    public objBillDetail[] InvoiceDetail;
}
