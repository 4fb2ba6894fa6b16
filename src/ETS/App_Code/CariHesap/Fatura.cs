/// <summary>
/// Fatura
/// </summary>
public struct GetFolioPaymentListResponse
{
    public WsError Error;
    public HotelFolio[] Folio;
}

/// <summary>
/// Each entry holds a currency amount (DovizTutar), a TL amount (TLTutar) and the rate between them
/// (DovizKuru) as separate floats; the struct does not keep the three consistent.
/// </summary>
public struct HotelFolio
{
    public int Counter;
    public int FolyoNo;
    /// <summary>
    /// Dates travel as a WsTarihFormat, which is three separate integers rather than a DateTime.
    /// </summary>
    public WsTarihFormat Tarih;
    public string Dept;
    public string DeptAdi;
    public string GelirGrup;
    public string GelirGrupAdı;
    public string DovizKodu;
    public float DovizTutar;
    public float TLTutar;
    public float DovizKuru;
    public string Iade;
    public int FatId;
    public int CariId;
    public string CariUnvani;
}

/// <summary>
/// The user name and password travel inside the request body next to the objTransaction payload,
/// with Iptal as a plain int flag.
/// </summary>
public struct SaveTransactionRequest
{
    public string UserName; /*Kullanıcı adı*/
    public string UserPass; /*Kullanıcı şifresi*/
    public int Iptal;
    public objTransaction Transaction;
}

/// <summary>
/// Amounts come in three Borc/Alacak pairs: a plain pair, a D-prefixed pair beside Doviz and a D…2
/// pair beside Doviz2.
/// </summary>
public struct objTransaction
{
    public int SubeID;
    public int CariID;
    public int FatCounter;
    public WsTarihFormat Tarih;
    public WsTarihFormat Vade;
    public string Aciklama;
    public string EvrakNo;
    public string IslTur;
    public string Doviz;
    public string Doviz2;
    public float Borc;
    public float Alacak;
    public float DBorc;
    public float DAlacak;
    public float DBorc2;
    public float DAlacak2;
    public int CariID2;
    public int IslemNo;
    /// <summary>
    /// KTarih is a third WsTarihFormat date, alongside Tarih and Vade.
    /// </summary>
    public WsTarihFormat KTarih;
    public int KYapanID;
    public int Gerceklesti;
    public int KontratID;
    public int PlanID;
}

/// <summary>
/// The outcome can show up in two places, the WsError and the Result and ResultMessage strings, so
/// callers should check both; CariislId carries the returned integer id.
/// </summary>
public struct SaveTransactionResp
{
    public WsError Error;
    public int CariislId;
    public string Result;
    public string ResultMessage;
}

/// <summary>
/// Same outcome fields as SaveTransactionResp, but with no id.
/// </summary>
public struct CancelTransactionResp
{
    public WsError Error;
    public string Result;
    public string ResultMessage;
}

/// <summary>
/// Same credential and Iptal shape as SaveTransactionRequest; one objBillMaster header goes with an
/// array of objBillDetail lines.
/// </summary>
public struct SaveInvoiceRequest
{
    public string UserName; /*Kullanıcı adı*/
    public string UserPass; /*Kullanıcı şifresi*/
    public int Iptal;
    public objBillMaster BillMaster;
    public objBillDetail[] BillDetail;
}

public struct SaveInvoiceResp
{
    public WsError Error;
    public string Result;
    public string ResultMessage;
    public int Fatid;
}

public struct CancelInvResp
{
    public WsError Error;
    public string Result;
    public string ResultMessage;
}

/// <summary>
/// Toplam, KDV and GToplam are stored side by side as floats; the struct does not enforce any
/// relation between them.
/// </summary>
public struct objBillMaster
{
    public int FatId;
    public int SubeId;
    public int Tur;
    public string TurAdi;
    public WsTarihFormat Tarih;
    public WsTarihFormat Vade;
    public string FatNo;
    public int CariId;
    public string CariKodu;
    public string Unvani;
    /// <summary>
    /// The address is held both whole in Adres and split across Adres1 to Adres3; nothing here
    /// keeps the two forms in step.
    /// </summary>
    public string Adres;
    public string VD;
    public string VDNo;
    public string DovizKodu;
    public float DovizKuru;
    public float Ind1;      //sıfır verilecek
    public int DepoID;      //0 verilecek
    public int MasMerID;    //0 verilecek
    public int UserID;      //0 verilecek
    public string Aciklama;
    public string FatGrup;
    public float Toplam;
    public float KDV;
    public float GToplam;
    public string User;
    public string PaymentType;  //Nakit
    public string DocumentMethod;   //Nakit
    public string EMail;
    public string Adres1;   //adres ilk dolu bölüm
    public string Adres2;   //adres ikinci dolu bölüm
    public string Adres3;   //adres üçüncü dolu bölüm
    public string Ulke;
    public string MuhKodu;
    public string MuhDovizKodu;
    public string UUID;
    public string OID;
    public string MarketKodu;
    public string EFatura_XSLT;
    /// <summary>
    /// The XML travels as Base64 text in a string, next to an XSLT string and the EFaturaDurum
    /// bool.
    /// </summary>
    public string EFatura_XML_Base64;
    public bool EFaturaDurum;
    public float Yuvarlama;
    public float DYuvarlama;
}

public struct objBillDetail
{
    public int FatId;   //boş geçilecek
    public int StokId;  //0 verilecek
    public float Adet;
    public float BirimFiyat;
    public float KDV;
    public float DovizKuru;
    public WsTarihFormat Vade;  //bugünün tarihi
    public float SatirInd;
    public float SatirInd1;
    public int DepoID;
    public int MasMerID;
    public string Aciklama;
    public string Aciklama2;
    public string Depart;
    public string GelirGrup;
    public string DovizKodu;
    public float DovizTutar;
    public WsTarihFormat Gelis; //bugünün tarihi
    public WsTarihFormat Ayrilis;   //bugünün tarihi
}
