using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.Configuration;

[WebService(Namespace = "http://www.velmeria.net/ETSWS/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ETSWebService : System.Web.Services.WebService
{
    /// <summary>
    /// The constructor replaces this connection string whenever web.config has an entry named
    /// strCon.
    /// </summary>
    SqlConnection conn = new SqlConnection("Password=<password>;Persist Security Info=True;User ID=SA;Initial Catalog=EDT;Data Source=SUNUCU");
    public ETSWebService () {

        // "~/" opens the web.config at the application root. This runs on every instance.
        System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration("~/");

        if (config.ConnectionStrings.ConnectionStrings.Count > 0)
        {
            // The indexer gives null for a missing name, hence the check below.
            ConnectionStringSettings cs = config.ConnectionStrings.ConnectionStrings["strCon"];

            if (cs != null)
            {
                conn.ConnectionString = cs.ConnectionString;
            }
        }
        // The connection is opened once per instance and every web method assumes it is already
        // open. Each method closes it before returning, so an instance serves a single call.
        conn.Open();
    }
    ~ETSWebService()
    {
        conn.Close();
    }
    /// <summary>
    /// SqlConnection.Close may be called again on a closed connection, so this does not clash with
    /// methods that already closed it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        conn.Close();
        base.Dispose(disposing);
    }
    /// <summary>
    /// Set by UserControl on success. SaveTransaction and SaveInvoice read it afterwards, so
    /// UserControl must run first in the same instance.
    /// </summary>
    private int UserID;
    public bool UserControl(string UserName, string UserPass)
        //Kullanıcı adı ve şifre bilgilerine karşılık Kullanıcı ID sini global değişkene aktarır
    {
        // Only "" is turned away here. A null name is sent to the query as "".
        if (UserName == "")
        {
            return false;
        }
        SqlCommand cmd = new SqlCommand("SELECT KODU,ADI,USERID FROM [USER] WHERE KODU=@KODU AND SIFRESI=@SIFRESI", conn);
        cmd.Parameters.AddWithValue("@KODU", UserName ?? "");
        cmd.Parameters.AddWithValue("@SIFRESI", UserPass ?? "");
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bExist = Rd.Read();
        if (bExist)
        {
            // A NULL USERID gives "" and int.Parse throws.
            UserID = int.Parse(Rd["USERID"].ToString());

        }
        // Only one open reader per connection is allowed here, so it must be closed before the
        // next command runs.
        Rd.Close();
        return bExist;
    }
    /// <summary>
    /// Returns the first column of the first row as text. Both "no rows" and a NULL value come back
    /// as "", and callers cannot tell them apart.
    /// </summary>
    public string sqlLookup(string SqlStr,SqlConnection Conn)
    {
        SqlCommand cmd = new SqlCommand(SqlStr, Conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        if (Rd.Read())
            return (Rd[0].ToString());
        return "";
    }
    /// <summary>
    /// Returns 0 when there are no rows. A NULL first column gives "", and Convert.ToInt32 throws
    /// on it.
    /// </summary>
    public int sqlLookupInteger(string SqlStr, SqlConnection Conn)
    {
        SqlCommand cmd = new SqlCommand(SqlStr, Conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        if (Rd.Read())
            return(Convert.ToInt32(Rd[0].ToString()));
        return 0;
    }
    /// <summary>
    /// Returns 0 when no user has this code. SaveInvoice treats 0 as "use the logged-in user".
    /// </summary>
    public int GetUserid(string UserName)
    {
        int ID = 0;
        if (UserName == "")
        {
            ID = 0;
        }
        SqlCommand cmd = new SqlCommand("SELECT USERID FROM [USER] WHERE KODU=@KODU", conn);
        cmd.Parameters.AddWithValue("@KODU", UserName ?? "");
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bExist = Rd.Read();
        if (bExist)
        {
            ID = int.Parse(Rd["USERID"].ToString());

        }
        Rd.Close();
        return ID;
    }

    /// <summary>
    /// Looks in OTEL_CARI. An id of 0 only passes if a row with CARIID 0 exists.
    /// </summary>
    public bool AccountControl(int CariID)
                                                //Girilen Cari Fiş ID sine karşılık Cari kayıt varlığını sorgular
    {
        SqlCommand cmd = new SqlCommand("SELECT CARIID FROM [OTEL_CARI] WHERE CARIID=" + CariID, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bExist = Rd.Read();
        Rd.Close();
        return bExist;
    }

    public bool DepoControl(int DepoID)
                                             //Girilen Depo ID sine karşılık  depo kayıt varlığını sorgular
    {
        SqlCommand cmd = new SqlCommand("SELECT DEPOID FROM [DEPO] WHERE DEPOID=" + DepoID, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bExist = Rd.Read();
        Rd.Close();
        return bExist;
    }

    /// <summary>
    /// Returns the id itself when found, else 0. Callers test for &gt; 0, so an existing id of 0 or
    /// below counts as missing.
    /// </summary>
    public int MasMerControl(int MasMerID)
                                             //Masraf ID sine karşılık  MasMer kayıt varlığını sorgular
    {
        SqlCommand cmd = new SqlCommand("SELECT MASMERID FROM MASMER WHERE MASMERID=" + MasMerID, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bExist = Rd.Read();
        Rd.Close();
        if (bExist)
        {
            return MasMerID;
        }
        return 0;
    }

    public bool StokControl(int StokID)
                                             //Girilen Stok ID sine karşılık stok kayıt varlığını sorgular
    {
        SqlCommand cmd = new SqlCommand("SELECT STOKID FROM STOK WHERE STOKID=" + StokID, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bExist = Rd.Read();
        Rd.Close();
        return bExist;
    }
    
    /// <summary>
    /// Hands out the next number from SAYACLAR for TableName. The value returned is the one to use
    /// now, and the stored SIRANO always holds the next one. Example: a stored 57 returns 57 and
    /// leaves 58.
    /// </summary>
    public int SayacOku(string TableName)
    {
        // OUTPUT DELETED.SIRANO gives the value from before the increment, in the same statement
        // that bumps it. The read and the increment are therefore one step, not two.
        SqlCommand cmd = new SqlCommand("UPDATE SAYACLAR SET SIRANO=SIRANO+1 OUTPUT DELETED.SIRANO WHERE TABLENAME='" + TableName + "'", conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        int SayacNo = 1;
        if (Rd.Read())
        {
            SayacNo = int.Parse(Rd["SIRANO"].ToString());
            Rd.Close();
        }
        else
        {
            Rd.Close();
            // When no row exists for this table, 1 is returned and 2 is stored. The next call then
            // continues at 2.
            SqlCommand cmd2 = new SqlCommand("INSERT INTO SAYACLAR (SIRANO,TABLENAME) VALUES(2,'" + TableName + "')", conn);
            cmd2.ExecuteNonQuery();
        }
        return SayacNo;
    }

    /// <summary>
    /// An empty string, which is also what a DBNull column gives through ToString, becomes
    /// default(DateTime): day 1, month 1, year 1. Other text is parsed with the current culture,
    /// the same culture that produced it from the reader, so reader values read back as written.
    /// </summary>
    public static DateTime sqlDateTimeParse(string sqlDateTimeString)
    {
        if (sqlDateTimeString == "")
        { return new DateTime(); }
        return DateTime.Parse(sqlDateTimeString);
    }

    /// <summary>
    /// Doubles single quotes so the value stays one literal when placed between '...'. Null becomes
    /// "". Other characters, including LIKE wildcards, pass through unchanged.
    /// </summary>
    private static string SqlText(string Value)
    {
        if (Value == null)
        { return ""; }
        return Value.Replace("'", "''");
    }


    [WebMethod(Description = "İstenilen tüm Cari kartları where parametresi göndererek ulaşmanızı sağlar.")]
    public AccountListResponse GetAccountsByWhereParameter(string UserName, string UserPass, string WhereParameter)
    {
        Account[] ALst = new Account[0];
        AccountListResponse aRes = new AccountListResponse();
        if (!UserControl(UserName, UserPass))
        {
            aRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return aRes;
        }

        // WhereParameter filters the derived table TBL, so it must use these output names. TIP
        // NULL reads as 'CARI' and an empty or NULL DOVIZ as 'TL'. TCKIMLIKNO repeats VDNO, CGRUBU
        // is always '', and ADRES keeps its joining spaces when parts are missing.
        string sqlQuery = "SELECT * FROM (SELECT CARIID,KODU,UNVANI,ISNULL(TIP,'CARI') TIP,'' CGRUBU,ISNULL(ADRES1,'')+' '+ISNULL(ADRES2,'')+' '+ISNULL(SEHIR,'') AS ADRES,ISNULL(VD,'')  AS VD,ISNULL(VDNO,'') AS VDNO, ISNULL(TEL1,'') AS TEL1,ISNULL(TEL2,'') AS TEL2,ISNULL(VDNO,'') AS TCKIMLIKNO,CASE WHEN ISNULL(DOVIZ,'')='' THEN 'TL' ELSE DOVIZ END AS DOVIZ , EK2 FROM OTEL_CARI) AS TBL ";
        if (!string.IsNullOrEmpty(WhereParameter))
        {
            sqlQuery = sqlQuery +" WHERE "+ WhereParameter;
        }
        sqlQuery = sqlQuery +" ORDER BY UNVANI";
        SqlCommand cmd = new SqlCommand(sqlQuery, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        Account Acc = new Account();
        int iC = 0;

        while (Rd.Read())
        {
            // Grows by one slot per row, so the array length ends equal to the row count. The
            // empty check below relies on that.
            if (iC >= ALst.Length)
                Array.Resize(ref ALst, ALst.Length + 1);

            Acc.ID = int.Parse(Rd["CARIID"].ToString());
            Acc.Code = Rd["KODU"].ToString();
            Acc.AccName = Rd["UNVANI"].ToString();
            Acc.AccType = Rd["TIP"].ToString();
            Acc.AccCurr = Rd["DOVIZ"].ToString();
            Acc.Address = Rd["ADRES"].ToString();
            Acc.TaxOffice = Rd["VD"].ToString();
            Acc.TaxOfficeNumber = Rd["VDNO"].ToString();
            Acc.TelI = Rd["TEL1"].ToString();
            Acc.TelII = Rd["TEL2"].ToString();
            Acc.IDNo = Rd["TCKIMLIKNO"].ToString();
            Acc.EK2 = Rd["EK2"] != null ? Rd["EK2"].ToString() : null;
            ALst[iC++]= Acc;
        }
        if (ALst.Length > 0)
        {
            aRes.Accounts = ALst;
        }
        else
        {
            aRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };
        }
        // Closes the connection on the success path. The early error returns leave closing to
        // Dispose.
        conn.Close();
        return aRes;
    }

    [WebMethod(Description = "ID si bilinen Cari kartın bilgilerini döndürür.")]
    public AccountListResponse GetAccountByID(string UserName, string UserPass, string AccID)
    {
        int ID;
        // TryParse leaves 0 on bad input. The leading 0 keeps the number's value: 15 gives
        // CARIID=015, which is 15, and -3 gives CARIID=0-3, which is -3.
        int.TryParse(AccID, out ID);
        return GetAccountsByWhereParameter(UserName, UserPass, "CARIID=0"+ ID);
    }

    [WebMethod(Description = "Kodu bilinen Carinin bilgilerini döndürür.")]
    public AccountListResponse GetAccountByCode(string UserName, string UserPass, string Code)
    {
        return GetAccountsByWhereParameter(UserName, UserPass, "KODU='" + SqlText(Code) + "'");
    }

    [WebMethod(Description = "Adının bir kısmı bilinen Carinin bilgilerini döndürür.")]
    public AccountListResponse GetAccountByNameLike(string UserName, string UserPass, string SrcName)
    {
        // The trailing % makes this a prefix match. A % or _ inside SrcName also acts as a
        // wildcard.
        return GetAccountsByWhereParameter(UserName, UserPass, "UNVANI LIKE '" + SqlText(SrcName) + "%'");
    }

    [WebMethod(Description = "Banka hesaplarını döndürür.")]
    public AccountListResponse GetAccountBank(string UserName, string UserPass)
    {
        return GetAccountsByWhereParameter(UserName, UserPass, "TIP='BANKA'");
    }

    [WebMethod(Description = "Kasa hesaplarını döndürür.")]
    public AccountListResponse GetAccountCash(string UserName, string UserPass)
    {
        return GetAccountsByWhereParameter(UserName, UserPass, "TIP='KASA'");
    }

    [WebMethod(Description = "Sadece Şirket ve Şahıs hesaplarını döndürür.")]
    public AccountListResponse GetAccountCompany(string UserName, string UserPass)
    {
        return GetAccountsByWhereParameter(UserName, UserPass, "TIP='CARI'");
    }

    [WebMethod(Description = "Kasa, Banka, Şirket ve Şahıs dışındaki Gelir, Gider, Vergi vb. hesapları döndürür.")]
    public AccountListResponse GetAccountOther(string UserName, string UserPass)
    {
        // TIP is never NULL at this level, because the inner query maps NULL to 'CARI'.
        return GetAccountsByWhereParameter(UserName, UserPass, "TIP NOT IN('CARI','KASA','BANKA')");
    }

    [WebMethod(Description = "Kasa,Banka, Cari, Gelir, Gider vb. tüm hesapları bir arada döndürür.")]
    public AccountListResponse GetAccountAll(string UserName, string UserPass)
    {
        return GetAccountsByWhereParameter(UserName, UserPass, "1=1");
    }

    #region FATURA KALEMLERİ SERVİSLERİ

    [WebMethod(Description = "Faturada kullanılan kalemlere ait bilgileri where parametresi ile döndürür.")]
    public ItemListResponse GetItemsByWhereParameter(string UserName, string UserPass,string WhereParameter)
    {
        Item[] ILst = new Item[0];
        ItemListResponse iRes = new ItemListResponse();
        if (!UserControl(UserName, UserPass))
        {
            iRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return iRes;
        }
        // Removed stock (KKALDIR set) is always excluded. WhereParameter is ANDed on and uses STOK
        // column names.
        string sqlQuery = "SELECT STOKID,KODU,ADI,TURU FROM STOK WHERE ISNULL(KKALDIR,0)=0  ";
        if (!string.IsNullOrEmpty(WhereParameter))
        {
            sqlQuery = sqlQuery + " AND " + WhereParameter;
        }
        sqlQuery = sqlQuery + " ORDER BY ADI ASC";

        SqlCommand cmd = new SqlCommand(sqlQuery, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        Item Itm = new Item();
        int iC = 0;

        while (Rd.Read())
        {
            if (iC >= ILst.Length)
                Array.Resize(ref ILst, ILst.Length + 1);

            Itm.ID = int.Parse(Rd["STOKID"].ToString());
            Itm.Code = Rd["KODU"].ToString();
            Itm.Name = Rd["ADI"].ToString();
            Itm.Type = Rd["TURU"].ToString();
            ILst[iC++] = Itm;
        }
        if (ILst.Length > 0)
        {
            iRes.Items = ILst;
        }
        else
        {
            iRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };
        }
        conn.Close();
        return iRes;
    }

    [WebMethod(Description = "Tanımlı Şube Listesi.")]
    public SubeListResp GetSubeList(string UserName, string UserPass)
    {
        Sube[] ILst = new Sube[0];
        SubeListResp sRes = new SubeListResp();
        if (!UserControl(UserName, UserPass))
        {
            sRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return sRes;
        }

        string sqlQuery = "SELECT SUBEID,SUBEKODU,SUBEADI FROM SUBELER ORDER BY SUBEID";

        SqlCommand cmd = new SqlCommand(sqlQuery, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        Sube SI = new Sube();
        int iC = 0;

        while (Rd.Read())
        {
            if (iC >= ILst.Length)
                Array.Resize(ref ILst, ILst.Length + 1);

            SI.SubeId = int.Parse(Rd["SUBEID"].ToString());
            SI.SubeKodu = Rd["SUBEKODU"].ToString();
            SI.SubeAdi = Rd["SUBEADI"].ToString();
            ILst[iC++] = SI;
        }
        if (ILst.Length > 0)
        {
            sRes.Subeler = ILst;
        }
        else
        {
            sRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };
        }
        conn.Close();
        return sRes;
    }

    [WebMethod(Description = "Fatura Grupları Listesi.")]
    public FaturaGrupResp GetFatGroupList(string UserName, string UserPass)
    {
        FaturaGrup[] ILst = new FaturaGrup[0];
        FaturaGrupResp fRes = new FaturaGrupResp();
        if (!UserControl(UserName, UserPass))
        {
            fRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return fRes;
        }

        string sqlQuery = "SELECT GRUPADI FROM FATGRUP ORDER BY GRUPADI";

        SqlCommand cmd = new SqlCommand(sqlQuery, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        FaturaGrup FGI = new FaturaGrup();
        int iC = 0;

        while (Rd.Read())
        {
            if (iC >= ILst.Length)
                Array.Resize(ref ILst, ILst.Length + 1);

            FGI.GrupAdi = Rd["GRUPADI"].ToString();
            ILst[iC++] = FGI;
        }
        if (ILst.Length > 0)
        {
            fRes.Gruplar = ILst;
        }
        else
        {
            fRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };
        }
        conn.Close();
        return fRes;
    }

    [WebMethod(Description = "Parametre olarak gönderilen Şubenin tanımlı depolarını listeler.")]
    public DepoListResp GetDepoList(string UserName, string UserPass,int SubeId)
    {
        Depo[] ILst = new Depo[0];
        DepoListResp dRes = new DepoListResp();
        if (!UserControl(UserName, UserPass))
        {
            dRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return dRes;
        }

        // The SubeId text is compared with the integer expression, which SQL Server converts.
        // SubeId 0 also lists depots whose SUBEID is NULL.
        string sqlQuery = "SELECT DEPOID,KODU,DEPOADI FROM DEPO WHERE ISNULL(SUBEID,0)='"+SubeId.ToString()+ "' ORDER BY DEPOADI";

        SqlCommand cmd = new SqlCommand(sqlQuery, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        Depo DI = new Depo();
        int iC = 0;

        while (Rd.Read())
        {
            if (iC >= ILst.Length)
                Array.Resize(ref ILst, ILst.Length + 1);

            DI.DepoId = int.Parse(Rd["DEPOID"].ToString());
            DI.DepoKodu = Rd["KODU"].ToString();
            DI.DepoAdi = Rd["DEPOADI"].ToString();
            ILst[iC++] = DI;
        }
        if (ILst.Length > 0)
        {
            dRes.Depolar = ILst;
        }
        else
        {
            dRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };
        }
        conn.Close();
        
        return dRes;
    }

    [WebMethod(Description = "Yeni Bir Ürün Kartı oluşturmak için kullanılır.")]
    public SaveItemResponse saveItem(string UserName, string UserPass, Item Itm)
    {
        SaveItemResponse iRes = new SaveItemResponse();
        WsError Err = new WsError();
        if (!UserControl(UserName, UserPass))
        {
            Err.ErrCode = "01";
            Err.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            iRes.Error = Err;
            return iRes;
        }
        // Checks run in this order: currency, revenue group, item group, type. The first failure
        // decides the error code.
        if (sqlLookupInteger("SELECT COUNT(*) FROM DOVIZ WHERE KODU='"+SqlText(Itm.CurrencyCode)+"'",conn)<1)
        {
            Err.ErrCode = "03";
            Err.ErrMessage = Itm.CurrencyCode + " Kodlu Döviz Sistemde Tanımlı Değil..";
            iRes.Error = Err;
            return iRes;
        }

        if (sqlLookupInteger("SELECT COUNT(*) FROM GELIRGRUP WHERE KODU='" + SqlText(Itm.RevenueGroupCode) + "'", conn) < 1)
        {
            Err.ErrCode = "04";
            Err.ErrMessage = Itm.RevenueGroupCode + " Kodlu Gelir Grubu Sistemde Tanımlı Değil..";
            iRes.Error = Err;
            return iRes;
        }

        if (sqlLookupInteger("SELECT COUNT(*) FROM STOKGRUP WHERE KODU='" + SqlText(Itm.ItemGroupCode) + "'", conn) < 1)
        {
            Err.ErrCode = "05";
            Err.ErrMessage = Itm.ItemGroupCode + " Kodlu Ürün Grubu Sistemde Tanımlı Değil..";
            iRes.Error = Err;
            return iRes;
        }

        // The comparison is case-sensitive. Type is written unescaped into the SQL below, and this
        // check guarantees it is exactly Mamul.
        if(Itm.Type!= "Mamul")
        {
            Err.ErrCode = "06";
            Err.ErrMessage = "Ürün Türü Sadece Mamul olabilir..";
            iRes.Error = Err;
            return iRes;
        }

        string sql = "";
        int StokId = Itm.ID;
        // An existing STOKID means update. Any other ID, including 0, means insert under a fresh
        // counter number, and the sent ID is ignored.
        if (sqlLookupInteger("SELECT COUNT(*) FROM STOK WHERE STOKID=0" + StokId.ToString(), conn)>0)
        {
            // float.ToString follows the current culture; swapping the comma gives SQL a decimal
            // point, so 12,5 becomes '12.5'. STOKGRUPID is looked up from the group code checked
            // above, with TOP 1 taking one row if the code repeats.
            sql = "UPDATE STOK SET KODU='"+ SqlText(Itm.Code) + "', ADI='"+ SqlText(Itm.Name) + "', TURU='"+Itm.Type+ "',GRUP='" + SqlText(Itm.ItemGroupCode) + "',GGRUP='" + SqlText(Itm.RevenueGroupCode) + "',SFIYAT1='" + Itm.Price.ToString().Replace(",", ".") + "',SDOVIZ='" + SqlText(Itm.CurrencyCode) + "',POSTURU='" + SqlText(Itm.POSType.ToString()) + "',STOKGRUPID=(SELECT TOP 1 SG.STOKGRUPID FROM STOKGRUP SG WHERE SG.KODU='" + SqlText(Itm.ItemGroupCode) + "') WHERE STOKID=0" + StokId.ToString() + " ";
        }
        else
        {
            StokId = SayacOku("STOK");
            sql = "INSERT INTO STOK (STOKID,KODU,ADI,TURU,GRUP,SFIYAT1,SDOVIZ,STOKGRUPID,GGRUP,POSTURU) VALUES("+ StokId.ToString() + ",'"+SqlText(Itm.Code)+"','"+SqlText(Itm.Name)+"','"+Itm.Type+"','"+SqlText(Itm.ItemGroupCode)+"','"+Itm.Price.ToString().Replace(",",".")+"','"+SqlText(Itm.CurrencyCode)+"',  (SELECT TOP 1 SG.STOKGRUPID FROM STOKGRUP SG WHERE SG.KODU='"+ SqlText(Itm.ItemGroupCode)+"'), '" + SqlText(Itm.RevenueGroupCode) + "','" + SqlText(Itm.POSType.ToString()) + "' )";
        }

        SqlCommand cmd = new SqlCommand(sql, conn);
        cmd.ExecuteNonQuery();
        // Either the updated id or the newly allocated one.
        iRes.ItemId = StokId;
        conn.Close();
        return iRes;
    }

    [WebMethod(Description = "Yeni Bir Ürün Grup Kartı oluşturmak için kullanılır. Type=URUN")]
    public SaveItemGroupResponse CreateItemGroup(string UserName, string UserPass, ItemGroup ItemGrp)
    {
        SaveItemGroupResponse gRes = new SaveItemGroupResponse();
        WsError Err = new WsError();
        if (!UserControl(UserName, UserPass))
        {
            Err.ErrCode = "01";
            Err.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            gRes.Error = Err;
            return gRes;
        }
        string sql = "";
        int GrupId = ItemGrp.ID;
        // ID > 0 means update and anything else means insert. The code check skips the group's own
        // row, so keeping the same code passes.
        if (GrupId>0)
        {
            if (sqlLookupInteger("SELECT COUNT(*) FROM STOKGRUP WHERE STOKGRUPID<>" + GrupId.ToString() + " AND KODU='"+SqlText(ItemGrp.Code)+"'", conn)>0)
            {
                Err.ErrCode = "03";
                Err.ErrMessage = "Değişen Grup Kodu daha önce kullanılmış, başka kod ile deneyiniz.";
                gRes.Error = Err;
                return gRes;
            }
            sql = "UPDATE STOKGRUP SET " +
                    " KODU='" + SqlText(ItemGrp.Code) + "',ADI='" + SqlText(ItemGrp.Name) + "',TURU='" + SqlText(ItemGrp.Type) + "'" +
                    " WHERE STOKGRUPID=0" + GrupId.ToString();
        }
        else
        {
            GrupId = SayacOku("STOKGRUP");
            sql = "INSERT INTO STOKGRUP " +
                "(STOKGRUPID,KODU,ADI,TURU) " +
                "VALUES(" + GrupId.ToString() + ",'" + SqlText(ItemGrp.Code) + "','" + SqlText(ItemGrp.Name) + "','" + SqlText(ItemGrp.Type) + "')";
        }
        // Only the write is guarded. Its SQL error text is returned under code 02.
        try
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.ExecuteNonQuery();
            gRes.ItemGroupId = GrupId;
            conn.Close();
        }
        catch (Exception E)
        {
            Err.ErrCode = "02";
            Err.ErrMessage = "SQL Hata: "+E.Message;
            gRes.Error = Err;
            return gRes;
        }
        return gRes;
    }

    [WebMethod(Description = "Departmanda satılan ürünlerin fiyatlarını oluşturmak ve güncellemek için")]
    public WsError saveDepartItemPrice(string UserName, string UserPass,string ItemCode,string DepartCode, float ItemPrice, string ItemPriceCurrencyCode)
    {
        WsError Ret = new WsError();
        // This method reports success as "00", while SaveTransaction and SaveInvoice use "0".
        Ret.ErrCode = "00";
        Ret.ErrMessage = "";
        if (!UserControl(UserName, UserPass))
        {
            Ret.ErrCode = "01";
            Ret.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            return Ret;
        }
        if (sqlLookupInteger("SELECT COUNT(*) FROM DOVIZ WHERE KODU='" + SqlText(ItemPriceCurrencyCode) + "'", conn) < 1)
        {
            Ret.ErrCode = "03";
            Ret.ErrMessage = ItemPriceCurrencyCode + " Kodlu Döviz Sistemde Tanımlı Değil..";
            return Ret;
        }
        if (sqlLookupInteger("SELECT COUNT(*) FROM DEPART WHERE KODU='" + SqlText(DepartCode) + "'", conn) < 1)
        {
            Ret.ErrCode = "04";
            Ret.ErrMessage = DepartCode + " Kodlu Departman Sistemde Tanımlı Değil..";
            return Ret;
        }

        SqlCommand cmd;
        string SQL;

        // The stock is resolved by code and TURU 'Mamul' with TOP 1. Any existing price row for
        // this department and product is removed, then a new one is inserted, so the pair ends
        // with one row.
        if (sqlLookupInteger("SELECT COUNT(*) FROM UFIYAT WHERE DEPART='"+SqlText(DepartCode)+"' AND STOKID IN(SELECT TOP 1 S.STOKID FROM STOK AS S WHERE KODU='"+SqlText(ItemCode)+"' AND TURU='Mamul') ", conn) > 0)
        {
            cmd = new SqlCommand("DELETE FROM UFIYAT WHERE DEPART='"+SqlText(DepartCode)+"' AND STOKID IN(SELECT TOP 1 S.STOKID FROM STOK AS S WHERE KODU='"+SqlText(ItemCode)+"' AND TURU='Mamul') ", conn);
            cmd.ExecuteNonQuery();
        }
        // Same comma-to-point conversion as in saveItem, e.g. 7,25 becomes '7.25'.
        SQL = "INSERT INTO UFIYAT (DEPART,FIYAT,DOVIZK,STOKID) VALUES('"+SqlText(DepartCode)+"','"+ItemPrice.ToString().Replace(",",".")+"','"+SqlText(ItemPriceCurrencyCode)+"',(SELECT TOP 1 S.STOKID FROM STOK AS S WHERE KODU='" + SqlText(ItemCode) + "' AND TURU='Mamul'))";
        cmd = new SqlCommand(SQL, conn);
        cmd.ExecuteNonQuery();
        conn.Close();
        return Ret;
    }

    [WebMethod(Description = "Departmanda satılan ürünlerin silmek için")]
    public WsError deleteDepartItemPrice(string UserName, string UserPass,string ItemCode, string DepartCode)
    {
        WsError Ret = new WsError();
        Ret.ErrCode = "00";
        Ret.ErrMessage = "";
        if (!UserControl(UserName, UserPass))
        {
            Ret.ErrCode = "01";
            Ret.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            return Ret;
        }
        if (sqlLookupInteger("SELECT COUNT(*) FROM DEPART WHERE KODU='" + SqlText(DepartCode) + "'", conn) < 1)
        {
            Ret.ErrCode = "04";
            Ret.ErrMessage = DepartCode + " Kodlu Departman Sistemde Tanımlı Değil..";
            return Ret;
        }

        SqlCommand cmd;

        if (sqlLookupInteger("SELECT COUNT(*) FROM UFIYAT WHERE DEPART='" + SqlText(DepartCode) + "' AND STOKID IN(SELECT TOP 1 S.STOKID FROM STOK AS S WHERE KODU='" + SqlText(ItemCode) + "' AND TURU='Mamul') ", conn) > 0)
        {
            cmd = new SqlCommand("DELETE FROM UFIYAT WHERE DEPART='" + SqlText(DepartCode) + "' AND STOKID IN(SELECT TOP 1 S.STOKID FROM STOK AS S WHERE KODU='" + SqlText(ItemCode) + "' AND TURU='Mamul') ", conn);
            cmd.ExecuteNonQuery();
        }
        conn.Close();
        return Ret;
    }

    #endregion

    #region FATURALI SATIS RAPORLARI
    [WebMethod(Description = "Adisyon ve detaylarını listeleyen servis")]
    public AdisyonDetayListesi getAdisyonDetailList(string UserName, string UserPass,string StartDate,string EndDate)    
    {        
        AdisyonDetayListesi aRes = new AdisyonDetayListesi();  
        WsError Err = new WsError();
        Err.ErrCode = "00";
        Err.ErrMessage = "";
        
        if (!UserControl(UserName, UserPass))
        {
            Err.ErrCode = "01";
            Err.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            aRes.Error = Err;
            return aRes;
        }

        DataSet ds = new DataSet();
        // Rows dated on or after the latest PTARIH date are left out. BETWEEN includes both ends.
        // The date strings are read by SQL Server under its own date settings.
        SqlDataAdapter da = new SqlDataAdapter("SELECT TARIH Tarih, DEPTKODU DepartmanKodu, GGRUP GelirGrupKodu, KODU AS ItemCode, ADET AS Adet, NFIYAT AS TLTutar, TUR AS AdisyonTuru, MUSTERIID AS CariID, CARIKODU as CariKodu, CARIUNVANI AS CariUnvani   FROM QMUH_ADISYON_ISLEM  WHERE TARIH<(SELECT MAX(TARIH) FROM PTARIH) AND TARIH BETWEEN '"+SqlText(StartDate)+"' AND '"+SqlText(EndDate)+"'", conn);
        
        da.Fill(ds);
        if (ds.Tables[0].Rows.Count == 0)
        {
            Err.ErrCode = "02";
            Err.ErrMessage = "Aradığınız koşullara uygun Kayıt Yok!";
            aRes.Error = Err;
            aRes.AdisyonDetayList = null;
        }
        else
        {
            Err.ErrMessage = "";
            aRes.Error = Err;
            aRes.AdisyonDetayList = ds;
        }
        
        conn.Close();
        return aRes;
    }
    #endregion
    
    #region ACENTA TAHSİLAT BORÇ ALACAK RAPORLARI

    [WebMethod(Description = "Acenta Risk Raporunu listeleyen servis")]
    public AcentaRiskRaporu getAcentaRiskRaporu(string UserName, string UserPass,string Date)    
    {        
        AcentaRiskRaporu aRes = new AcentaRiskRaporu();  
        WsError Err = new WsError();
        Err.ErrCode = "00";
        Err.ErrMessage = "";
        
        if (!UserControl(UserName, UserPass))
        {
            Err.ErrCode = "01";
            Err.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            aRes.Error = Err;
            return aRes;
        }

        DataSet ds = new DataSet();
        SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM DBO.FN_ACENTA_YASLANDIRMA('"+SqlText(Date.ToString())+"') ", conn);
        // Raised from SqlCommand's 30-second default.
        da.SelectCommand.CommandTimeout = 600;  //10 dk timeout
        da.Fill(ds);
        if (ds.Tables[0].Rows.Count == 0)
        {
            Err.ErrCode = "02";
            Err.ErrMessage = "Aradığınız koşullara uygun Kayıt Yok!";
            aRes.Error = Err;
            aRes.AcentaRiskList = null;
        }
        else
        {
            Err.ErrMessage = "";
            aRes.Error = Err;
            aRes.AcentaRiskList = ds;
        }
        
        conn.Close();
        return aRes;
    }

    #endregion

    #region GENEL SERVİSLER

    [WebMethod(Description = "Yeni Bir Cari Kart oluşturmak için kullanılır.<BR>Kullanılabilecek Cari Tipleri (<b>AccType</b>):<br>BANKA, CARI, CEK, DEMIRBAS, GELIR, GIDER, KASA, STOK, VERGI<BR>"+
                                            "<br>Kullanılabilecek Döviz Tipleri (<b>AccCurr</b>):<br>CHF,DKK,EURO,GBP,NOK,SEK,TL,USD")]
    public SaveAccountResponse CreateAccount(string UserName, string UserPass, Account Acc)
    {
        SaveAccountResponse sRes = new SaveAccountResponse();
        //Kullanıcı kadı ve şifre geçerli değil ise hataya düşer
        if (!UserControl(UserName, UserPass))
        {
            sRes.Error = new WsError {ErrCode="01",ErrMessage= "Kullanıcı Adı ya da Şifre geçersiz!" };
            return sRes;

        }
        // AccType is matched case-sensitively against this list. It is then written unescaped,
        // which relies on this match.
        string[] AccTypeList = { "BANKA", "CARI", "CEK", "DEMIRBAS", "GELIR", "GIDER", "KASA", "STOK", "VERGI" };
        if (Array.IndexOf(AccTypeList, Acc.AccType) <0)
        {
            sRes.Error = new WsError { ErrCode = "02", ErrMessage = "Cari Tipi olarak sadece CARI, KASA, BANKA girebilirsiniz." };
            return sRes;
        }
        // "" becomes TL, EUR becomes EURO and YTL becomes TL. Other codes pass unchanged. A null
        // AccCurr skips this block and is stored as '' through SqlText.
        string DovizTipi = "TL";
        if (Acc.AccCurr != "")
        {

            DovizTipi = Acc.AccCurr;
           
            if(DovizTipi == "EUR")
            {
                DovizTipi = "EURO";
            } 
            if(DovizTipi == "YTL")
            {
                DovizTipi = "TL";
            }
        }

        // The new id comes from the ETS_CARI counter and the row goes to ETS_CARI, not to
        // OTEL_CARI, which the account queries read.
        int CariTnm = SayacOku("ETS_CARI");

                       
                    string sql = "INSERT INTO ETS_CARI " +
                            "(CARIID,KODU,UNVANI,TIP,CGRUBU,DOVIZ) " +
                            "VALUES(" + CariTnm + ",'" + SqlText(Acc.Code) + "','" + SqlText(Acc.AccName) + "','" +
                            Acc.AccType + "','" + SqlText(Acc.AccGroup) + "','" + SqlText(DovizTipi) + "')";
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                    sRes.AccountId=CariTnm;
                    conn.Close();
                    return sRes;
        
    }

    [WebMethod(Description = "ID si bilinen bir Fatura kalemine ait bilgileri döndürür.")]
    public ItemListResponse GetItemByID(string UserName, string UserPass,int ID)
    {
        return GetItemsByWhereParameter(UserName, UserPass, "STOKID=0"+ID);
    }

    [WebMethod(Description = "Kodu bilinen bir Fatura kalemine ait bilgileri döndürür.")]
    public ItemListResponse GetItemByCode(string UserName, string UserPass, string Code)
    {
        return GetItemsByWhereParameter(UserName, UserPass, "KODU='" + SqlText(Code) + "'");
    }

    [WebMethod(Description = "Adının bir kısmı bilinen bir Fatura kalemine ait bilgileri döndürür.")]
    public ItemListResponse GetItemByNameLike(string UserName, string UserPass, string SrcName)
    {
        return GetItemsByWhereParameter(UserName, UserPass, "ADI LIKE '" + SqlText(SrcName) + "%'");
    }

    [WebMethod(Description = "Stok türündeki Fatura kalemlerine ait bilgileri döndürür.")]
    public ItemListResponse GetItemStock(string UserName, string UserPass)
    {
        return GetItemsByWhereParameter(UserName, UserPass, "TURU='HAMMADDE'");
    }

    [WebMethod(Description = "Ürün türündeki Fatura kalemlerine ait bilgileri döndürür.")]
    public ItemListResponse GetItemProduct(string UserName, string UserPass)
    {
        return GetItemsByWhereParameter(UserName, UserPass, "TURU='MAMUL'");
    }

    [WebMethod(Description = "Hizmet türündeki Fatura kalemlerine ait bilgileri döndürür.")]
    public ItemListResponse GetItemService(string UserName, string UserPass)
    {
        return GetItemsByWhereParameter(UserName, UserPass, "TURU='HIZMET'");
    }

    [WebMethod(Description = "Faturada kullanılan kalemlere ait bilgilerin tümünü döndürür.")]
    public ItemListResponse GetItemAll(string UserName, string UserPass)
    {
        return GetItemsByWhereParameter(UserName, UserPass, "1=1");
    }

    [WebMethod(Description = "Ödeme ve Tahsilat işlemlerini kaydetmek için kullanılır.<br><br><u>Kullanılabilecek işlem tipleri:</u> <br>0-Cari Hesaptan Nakit Tahsilat<br>"+
                                "1-Cari Hesaptan Havale İle Tahsilat<br>2-Cari Hesaptan Evrak İle Tahsilat<br>"+
                                "3-Cari Hesaba Nakit Ödeme<br>4-Cari Hesaba Bankadan Ödeme<br>5-Cari Hesaba Evrak İle Ödeme<br>"+
                                "6-Cari Hesaptan Cari Hesaba Virman<br>7-Kasadan Kasaya Virman<br>8-Kasadan Bankaya Virman<br>9-Bankadan Bankaya Virman<br>10-Bankadan Kasaya Virman<br>"+
                                "11-Kasadan Gider Ödeme<br>12-Bankadan Gider Ödeme<br>13-Kasaya Gelir Kaydı<br>14-Bankaya Gelir Kaydı<br>15-Cari Gider Kaydı<br>"+
                                "19-Genel İşlem")]
    public SaveTransactionResp SaveTransaction(SaveTransactionRequest SaveTransactionRQ)
    {
        SaveTransactionResp sRes = new SaveTransactionResp();
        if (!UserControl(SaveTransactionRQ.UserName, SaveTransactionRQ.UserPass))
        {
            sRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return sRes;
        }
        // Both CariID and CariID2 must exist in OTEL_CARI, even for types that use one account.
        if (!AccountControl(SaveTransactionRQ.Transaction.CariID))
        {
            sRes.Error = new WsError { ErrCode = "02.1", ErrMessage = "CARIID Alanı için tanımlı CARİ Kartı mevcut değil!" };
            return sRes;
        }

        if (!AccountControl(SaveTransactionRQ.Transaction.CariID2))
        {
            sRes.Error = new WsError { ErrCode = "02.2", ErrMessage = "CARIID2 Alanı için tanımlı CARİ Kartı mevcut değil!" };
            return sRes;
        }

        // Only "" is rejected. A null still passes and reaches the procedure as " ".
        if (SaveTransactionRQ.Transaction.EvrakNo == "")
        {
            sRes.Error = new WsError { ErrCode = "03", ErrMessage = "Evrak No Alanı Boş Olamaz!" };
            return sRes;
        }

        if (SaveTransactionRQ.Transaction.Aciklama == "")
        {
            sRes.Error = new WsError { ErrCode = "03", ErrMessage = "Açıklama Alanı Boş Olamaz!" };
            return sRes;
        }

        // Exactly one of Borc and Alacak must be non-zero.
        if (SaveTransactionRQ.Transaction.Borc==0 && SaveTransactionRQ.Transaction.Alacak == 0)
        {
            sRes.Error = new WsError { ErrCode = "04", ErrMessage = "Borç ve Alacak Değeri İkisi Birlikte Boş Olamaz!" };
            return sRes;
        }

        if (SaveTransactionRQ.Transaction.Borc != 0 && SaveTransactionRQ.Transaction.Alacak != 0)
        {
            sRes.Error = new WsError { ErrCode = "05", ErrMessage = "Borç ve Alacak Değeri İkisi Birlikte Dolu Olamaz!" };
            return sRes;
        }
        //İşlem Eğer Daha Önceden Gönderilmiş ise Mükerrer İşlem Engeline Takılır
        SqlCommand cmd = new SqlCommand("SELECT CARIISLID FROM CARIISL WHERE ISNULL(IPTAL,0)=0 AND CARIID=" + SaveTransactionRQ.Transaction.CariID+ " AND RTRIM(LTRIM(EVRAKNO))='" + SqlText(SaveTransactionRQ.Transaction.EvrakNo)+ "'", conn);
        // A duplicate is a non-cancelled row with the same CARIID and the same EVRAKNO after
        // trimming. The trim also ignores the trailing space added when saving.
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bDoneBefore = Rd.Read();
        Rd.Close();

        // With Iptal 1 nothing is saved. Every matching non-cancelled row is flagged, and success
        // is reported as code "0".
        if (SaveTransactionRQ.Iptal == 1)
        {
            if (bDoneBefore)
            {
                SqlCommand cmdI = new SqlCommand("UPDATE CARIISL SET IPTAL=1 WHERE ISNULL(IPTAL,0)=0 AND CARIID=" + SaveTransactionRQ.Transaction.CariID + " AND RTRIM(LTRIM(EVRAKNO))='" + SqlText(SaveTransactionRQ.Transaction.EvrakNo) + "'", conn);
                cmdI.ExecuteNonQuery();
                sRes.Error = new WsError { ErrCode = "0", ErrMessage = "İşlem İptal Edildi" };
                return sRes;
            }
            else
            {
                sRes.Error = new WsError { ErrCode = "04.05", ErrMessage = "Sistemde İptal Edilecek İşlem Mevcut Değil" };
                return sRes;
            }
        }

        if (bDoneBefore)
        {
            sRes.Error = new WsError { ErrCode = "04.2", ErrMessage = "Bu İşlem Daha Önce Kaydedilmiş İşlem Yapamazsınız!" };
            return sRes;
        }

        SqlCommand cmdInsO = new SqlCommand("SPETS_CARI_ISLEM_EKLE", conn);
        cmdInsO.CommandType = System.Data.CommandType.StoredProcedure;

        cmdInsO.Parameters.Add("@FATCOUNTER", System.Data.SqlDbType.Int).Value = SaveTransactionRQ.Transaction.FatCounter;

        cmdInsO.Parameters.Add("@CARIID", System.Data.SqlDbType.Int).Value = SaveTransactionRQ.Transaction.CariID;

        // new DateTime throws on an invalid day, month or year, such as 0. Both Tarih and Vade
        // must be real dates here.
        cmdInsO.Parameters.Add("@TARIH", System.Data.SqlDbType.DateTime).Value = new DateTime(SaveTransactionRQ.Transaction.Tarih.wsY, SaveTransactionRQ.Transaction.Tarih.wsM, SaveTransactionRQ.Transaction.Tarih.wsD);

        cmdInsO.Parameters.Add("@VADE", System.Data.SqlDbType.DateTime).Value = new DateTime(SaveTransactionRQ.Transaction.Vade.wsY, SaveTransactionRQ.Transaction.Vade.wsM, SaveTransactionRQ.Transaction.Vade.wsD);

        // Appending a space turns a null into " ", so the procedure never gets a null for these
        // text fields. With Size set, longer text is cut to that length when sent.
        cmdInsO.Parameters.Add("@ACIKLAMA", System.Data.SqlDbType.NVarChar, 250).Value = SaveTransactionRQ.Transaction.Aciklama + " ";

        cmdInsO.Parameters.Add("@EVRAKNO", System.Data.SqlDbType.NVarChar, 20).Value = SaveTransactionRQ.Transaction.EvrakNo + " ";

        cmdInsO.Parameters.Add("@ISLTUR", System.Data.SqlDbType.NVarChar, 20).Value = SaveTransactionRQ.Transaction.IslTur + " ";

        cmdInsO.Parameters.Add("@BORC", System.Data.SqlDbType.Float).Value = SaveTransactionRQ.Transaction.Borc;

        cmdInsO.Parameters.Add("@ALACAK", System.Data.SqlDbType.Float).Value = SaveTransactionRQ.Transaction.Alacak;

        cmdInsO.Parameters.Add("@DBORC", System.Data.SqlDbType.Float).Value = SaveTransactionRQ.Transaction.DBorc;

        cmdInsO.Parameters.Add("@DALACAK", System.Data.SqlDbType.Float).Value = SaveTransactionRQ.Transaction.DAlacak;

        cmdInsO.Parameters.Add("@DBORC2", System.Data.SqlDbType.Float).Value = SaveTransactionRQ.Transaction.DBorc2;

        cmdInsO.Parameters.Add("@DALACAK2", System.Data.SqlDbType.Float).Value = SaveTransactionRQ.Transaction.DAlacak2;

        cmdInsO.Parameters.Add("@DOVIZ", System.Data.SqlDbType.NVarChar, 10).Value = SaveTransactionRQ.Transaction.Doviz + " ";

        cmdInsO.Parameters.Add("@DOVIZ2", System.Data.SqlDbType.NVarChar, 10).Value = SaveTransactionRQ.Transaction.Doviz2 + " ";

        cmdInsO.Parameters.Add("@CARIID2", System.Data.SqlDbType.Int).Value = SaveTransactionRQ.Transaction.CariID2;

        cmdInsO.Parameters.Add("@ISLEMNO", System.Data.SqlDbType.Int).Value = SaveTransactionRQ.Transaction.IslemNo;

        cmdInsO.Parameters.Add("@KTARIH", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

        // The user found by UserControl at the start of this call.
        cmdInsO.Parameters.Add("@KYAPANID", System.Data.SqlDbType.Int).Value = UserID;

        cmdInsO.Parameters.Add("@SUBEID", System.Data.SqlDbType.Int).Value = SaveTransactionRQ.Transaction.SubeID;

        cmdInsO.Parameters.Add("@GERCEKLESTI", System.Data.SqlDbType.Bit).Value = SaveTransactionRQ.Transaction.Gerceklesti;

        cmdInsO.Parameters.Add("@KONTRATID", System.Data.SqlDbType.Int).Value = SaveTransactionRQ.Transaction.KontratID;
        
        cmdInsO.Parameters.Add("@PLANID", System.Data.SqlDbType.Int).Value = SaveTransactionRQ.Transaction.PlanID;

        // Output parameter. If the procedure leaves it NULL, the parse below throws.
        SqlParameter parID = cmdInsO.Parameters.Add("@CARIISLID", System.Data.SqlDbType.Int);
        parID.Value = 0;
        parID.Direction = System.Data.ParameterDirection.Output;
        cmdInsO.ExecuteNonQuery();

        
        sRes.Error = new WsError { ErrCode = "0", ErrMessage = "İşlem Tamamlandı" };
        sRes.CariislId = int.Parse(parID.Value.ToString());
        sRes.Result = "0";
        sRes.ResultMessage = "İşlem Tamamlandı";
        conn.Close();

        return sRes;
    }

    [WebMethod(Description = "Fatura, Fiş gibi her türlü gelir ve gider kaydı bu servis aracılığı ile yapılır.<BR><B>TUR için kullanılabilecek değerler:</b><br>"+
                                "-2 SATIŞ İADE<br>-1 SATIŞ<br>&nbsp;1 ALIŞ<br>&nbsp;2 ALIŞ İADE ")]
    public SaveInvoiceResp SaveInvoice(SaveInvoiceRequest SaveInvoiceRQ)
    {
        SaveInvoiceResp sRes = new SaveInvoiceResp();
        if (!UserControl(SaveInvoiceRQ.UserName, SaveInvoiceRQ.UserPass))
        {
            sRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return sRes;
        }

        if (!AccountControl(SaveInvoiceRQ.BillMaster.CariId))
        {
            sRes.Error = new WsError { ErrCode = "04.0", ErrMessage = "CARIID Alanı için tanımlı CARİ Kartı mevcut değil!" };
            return sRes;
        }
        // Only "" is rejected. A null FatNo reaches the procedure as " ".
        if (SaveInvoiceRQ.BillMaster.FatNo == "")
        {
            sRes.Error = new WsError { ErrCode = "04.1", ErrMessage = "Fatura Numarası Boş Olamaz!" };
            return sRes;
        }
        // Only the day is checked. A zero month or year still makes new DateTime throw below.
        if (SaveInvoiceRQ.BillMaster.Tarih.wsD <1)
        {
            sRes.Error = new WsError { ErrCode = "04.2", ErrMessage = "Fatura Tarihi Boş Olamaz!" };
            return sRes;
        }

        //İşlem Eğer Daha Önceden Gönderilmiş ise Mükerrer İşlem Engeline Takılır
        SqlCommand cmd = new SqlCommand("SELECT FATID FROM FATURA WHERE ISNULL(FIPTAL,0)=0 AND CARIID=" + SaveInvoiceRQ.BillMaster.CariId+ " AND RTRIM(LTRIM(FATNO))='" + SqlText(SaveInvoiceRQ.BillMaster.FatNo) + "'", conn);
        // Same duplicate rule as in SaveTransaction, keyed on CARIID and trimmed FATNO in FATURA.
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bDoneBefore = Rd.Read();
        Rd.Close();

        if (SaveInvoiceRQ.Iptal==1)
        {
            if (bDoneBefore)
            {
                SqlCommand cmdI = new SqlCommand("UPDATE FATURA SET FIPTAL=1 WHERE ISNULL(FIPTAL,0)=0 AND CARIID=" + SaveInvoiceRQ.BillMaster.CariId + " AND RTRIM(LTRIM(FATNO))='" + SqlText(SaveInvoiceRQ.BillMaster.FatNo) + "'", conn);
                cmdI.ExecuteNonQuery();
                sRes.Error = new WsError { ErrCode = "0", ErrMessage = "" };
                return sRes;
            }
            else
            {
                sRes.Error = new WsError { ErrCode = "04.05", ErrMessage = "Sistemde İptal Edilecek Fatura Mevcut Değil" };
                return sRes;
            }
        }

        if (bDoneBefore)
        {
            sRes.Error = new WsError { ErrCode = "04.2", ErrMessage = "Bu Fatura Daha Önce Kaydedilmiş İşlem Yapamazsınız!" };
            return sRes;
        }

        //Fatura başlığını doldurmak için sp kullanılıyor.

        SqlCommand cmdInsO = new SqlCommand("spETSFATURA_OLUSTUR", conn);
        cmdInsO.CommandType = System.Data.CommandType.StoredProcedure;

        cmdInsO.Parameters.Add("@SUBEID", System.Data.SqlDbType.Int).Value = SaveInvoiceRQ.BillMaster.SubeId;

        cmdInsO.Parameters.Add("@TUR", System.Data.SqlDbType.Int).Value = SaveInvoiceRQ.BillMaster.Tur;

        cmdInsO.Parameters.Add("@TARIH", System.Data.SqlDbType.DateTime).Value = new DateTime(SaveInvoiceRQ.BillMaster.Tarih.wsY, SaveInvoiceRQ.BillMaster.Tarih.wsM, SaveInvoiceRQ.BillMaster.Tarih.wsD);

        // Vade is optional here. A year of 0 sends NULL.
        if (SaveInvoiceRQ.BillMaster.Vade.wsY > 0)
        {
            cmdInsO.Parameters.Add("@VADE", System.Data.SqlDbType.DateTime).Value = new DateTime(SaveInvoiceRQ.BillMaster.Vade.wsY, SaveInvoiceRQ.BillMaster.Vade.wsM, SaveInvoiceRQ.BillMaster.Vade.wsD);
        }
        else
        {
            cmdInsO.Parameters.Add("@VADE", System.Data.SqlDbType.DateTime).Value = DBNull.Value;
        }
        
        cmdInsO.Parameters.Add("@FATNO", System.Data.SqlDbType.NVarChar, 30).Value = SaveInvoiceRQ.BillMaster.FatNo + " ";

        cmdInsO.Parameters.Add("@CARIID", System.Data.SqlDbType.Int).Value = SaveInvoiceRQ.BillMaster.CariId;

        cmdInsO.Parameters.Add("@UNVANI", System.Data.SqlDbType.NVarChar, 250).Value = SaveInvoiceRQ.BillMaster.Unvani + " ";

        cmdInsO.Parameters.Add("@ADRES1", System.Data.SqlDbType.NVarChar, 200).Value = SaveInvoiceRQ.BillMaster.Adres + " ";

        cmdInsO.Parameters.Add("@VD", System.Data.SqlDbType.NVarChar, 30).Value = SaveInvoiceRQ.BillMaster.VD + " ";

        cmdInsO.Parameters.Add("@VDNO", System.Data.SqlDbType.NVarChar, 30).Value = SaveInvoiceRQ.BillMaster.VDNo + " ";

        cmdInsO.Parameters.Add("@DOVIZKODU", System.Data.SqlDbType.NVarChar, 20).Value = SaveInvoiceRQ.BillMaster.DovizKodu + " ";

        cmdInsO.Parameters.Add("@DOVIZKURU", System.Data.SqlDbType.Float).Value = SaveInvoiceRQ.BillMaster.DovizKuru;

        cmdInsO.Parameters.Add("@IND1", System.Data.SqlDbType.Float).Value = SaveInvoiceRQ.BillMaster.Ind1;

        // An unknown depot or expense id is sent as 0 instead of failing the call.
        if (DepoControl(SaveInvoiceRQ.BillMaster.DepoID))
        {
            cmdInsO.Parameters.Add("@DEPOID", System.Data.SqlDbType.Int).Value = SaveInvoiceRQ.BillMaster.DepoID;
        }
        else
        {
            cmdInsO.Parameters.Add("@DEPOID", System.Data.SqlDbType.Int).Value = 0;
        }
        if (MasMerControl(SaveInvoiceRQ.BillMaster.MasMerID)>0)
        {
            cmdInsO.Parameters.Add("@MASMERID", System.Data.SqlDbType.Int).Value = SaveInvoiceRQ.BillMaster.MasMerID;
        }
        else
        {
            cmdInsO.Parameters.Add("@MASMERID", System.Data.SqlDbType.Int).Value = 0;
        }
        
        // A named user who is found wins. Otherwise the authenticated caller is used.
        int user = GetUserid(SaveInvoiceRQ.BillMaster.User);
        if (user >0)
        {
            cmdInsO.Parameters.Add("@USERID", System.Data.SqlDbType.Int).Value = user;
        }
        else
        {
            cmdInsO.Parameters.Add("@USERID", System.Data.SqlDbType.Int).Value = UserID;
        }

        cmdInsO.Parameters.Add("@ACIKLAMA", System.Data.SqlDbType.NVarChar, 200).Value = SaveInvoiceRQ.BillMaster.Aciklama;

        cmdInsO.Parameters.Add("@FATGRUP", System.Data.SqlDbType.NVarChar, 15).Value = SaveInvoiceRQ.BillMaster.FatGrup;

        SqlParameter parID = cmdInsO.Parameters.Add("@FATID", System.Data.SqlDbType.Int);
        parID.Value = 0;
        parID.Direction = System.Data.ParameterDirection.Output;
        cmdInsO.ExecuteNonQuery();

        //'Eğer sp herhangi bir nedenle hata verir ise kayıt yapılamaz kendi sayacını fatura tablosundan kullanıyor
        cmd = new SqlCommand("SELECT FATID FROM FATURA WHERE FATID=" + parID.Value, conn);
        SqlDataReader dr = cmd.ExecuteReader();
        bool bExist = dr.Read();
        dr.Close();
        if (!bExist)
        {
            sRes.Error = new WsError { ErrCode = "04.6", ErrMessage = "Fatura Oluşturulamadı" };
            return sRes;
        }

        // One command serves every line. Its parameters are cleared at the end of each pass so the
        // same names can be added again.
        SqlCommand cmdInsI = new SqlCommand("spETSFATURA_SATIR_OLUSTUR", conn);
        cmdInsI.CommandType = System.Data.CommandType.StoredProcedure;

        //'Gönderilen stok listesinde hatalı stok varsa hem faturayı hemde detayları siliyor
        for (int i = 0; i < SaveInvoiceRQ.BillDetail.Length; i++)
        {
            // Lines already written for this invoice are deleted, then the header. Both are
            // removed by separate statements.
            if (!StokControl(SaveInvoiceRQ.BillDetail[i].StokId))
            {
                SqlCommand cmdDel = new SqlCommand("DELETE FROM FATISL WHERE FATID=0" + parID.Value, conn);
                cmdDel.ExecuteNonQuery();
                SqlCommand cmdDel2 = new SqlCommand("DELETE FROM FATURA WHERE FATID=0" + parID.Value, conn);
                cmdDel2.ExecuteNonQuery();
                sRes.Error = new WsError { ErrCode = "04.7", ErrMessage = "Tanımsız Stok Kartı Göndermişsiniz. İşlem İptal Edildi" };
                return sRes;
            }

            cmdInsI.Parameters.Add("@FATID", System.Data.SqlDbType.Int).Value = parID.Value;

            cmdInsI.Parameters.Add("@STOKID", System.Data.SqlDbType.Int).Value = SaveInvoiceRQ.BillDetail[i].StokId;

            cmdInsI.Parameters.Add("@ACIKLAMA", System.Data.SqlDbType.NVarChar, 200).Value = SaveInvoiceRQ.BillDetail[i].Aciklama + " ";

            cmdInsI.Parameters.Add("@ADET", System.Data.SqlDbType.Float).Value = SaveInvoiceRQ.BillDetail[i].Adet;

            cmdInsI.Parameters.Add("@BFIYAT", System.Data.SqlDbType.Float).Value = SaveInvoiceRQ.BillDetail[i].BirimFiyat;

            cmdInsI.Parameters.Add("@KDV", System.Data.SqlDbType.Float).Value = SaveInvoiceRQ.BillDetail[i].KDV;

            cmdInsI.Parameters.Add("@DOVIZKURU", System.Data.SqlDbType.Float).Value = SaveInvoiceRQ.BillDetail[i].DovizKuru;

            if (SaveInvoiceRQ.BillDetail[i].Vade.wsY > 0)
            {
                cmdInsI.Parameters.Add("@VADE", System.Data.SqlDbType.DateTime).Value = new DateTime(SaveInvoiceRQ.BillDetail[i].Vade.wsY, SaveInvoiceRQ.BillDetail[i].Vade.wsM, SaveInvoiceRQ.BillDetail[i].Vade.wsD);
            }
            else
            {
                cmdInsI.Parameters.Add("@VADE", System.Data.SqlDbType.DateTime).Value = DBNull.Value;
            }
            cmdInsI.Parameters.Add("@SATIRIND", System.Data.SqlDbType.Float).Value = SaveInvoiceRQ.BillDetail[i].SatirInd;

            cmdInsI.Parameters.Add("@SATIRIND2", System.Data.SqlDbType.Float).Value = SaveInvoiceRQ.BillDetail[i].SatirInd1;

            // The header's depot is reused on every line and checked again for each one.
            if (DepoControl(SaveInvoiceRQ.BillMaster.DepoID))
            {
                cmdInsI.Parameters.Add("@DEPOID", System.Data.SqlDbType.Int).Value = SaveInvoiceRQ.BillMaster.DepoID;
            }
            else
            {
                cmdInsI.Parameters.Add("@DEPOID", System.Data.SqlDbType.Int).Value = 0;
            }

            if (MasMerControl(SaveInvoiceRQ.BillDetail[i].MasMerID) > 0)
            {
                cmdInsI.Parameters.Add("@MASMERID", System.Data.SqlDbType.Int).Value = SaveInvoiceRQ.BillDetail[i].MasMerID;
            }
            else
            {
                cmdInsI.Parameters.Add("@MASMERID", System.Data.SqlDbType.Int).Value = 0;
            }

            SqlParameter parSatir = cmdInsI.Parameters.Add("@FATISLID", System.Data.SqlDbType.Int);
            parSatir.Value = 0;
            parSatir.Direction = System.Data.ParameterDirection.Output;
            cmdInsI.ExecuteNonQuery();

            cmdInsI.Parameters.Clear();
        }

        WsError Err= new WsError();
        Err.ErrCode = "0";
        Err.ErrMessage = "İşlem Tamamlandı";
        // Returned only after every line has been written.
        sRes.Fatid = int.Parse(parID.Value.ToString());
        sRes.Result = "0";
        sRes.ResultMessage = "İşlem Tamamlandı";
        sRes.Error = Err;
        conn.Close();
        return sRes;

    }

    [WebMethod(Description = "Fatura iptal bu servis aracılığı ile yapılır.")]
    public CancelInvResp CancelInvoice(string UserName, string UserPass, int Fatid)
    {
        CancelInvResp Ret = new CancelInvResp();
        if (!UserControl(UserName, UserPass))
        {
            Ret.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return Ret;
        }
        // Works on OTEL_FATURA and OTEL_FATISL and removes the rows outright. This is unlike the
        // Iptal path in SaveInvoice, which only flags FATURA.
        SqlCommand cmd = new SqlCommand("SELECT FATID FROM OTEL_FATURA WHERE FATID=" + Fatid, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bExist = Rd.Read();
        Rd.Close();
        if (bExist)
        {
            // Lines are removed before the header.
            SqlCommand cmdDel = new SqlCommand("DELETE FROM OTEL_FATISL WHERE FATID=" + Fatid, conn);
            cmdDel.ExecuteNonQuery();
            SqlCommand cmdDel2 = new SqlCommand("DELETE FROM OTEL_FATURA WHERE FATID=" + Fatid, conn);
            cmdDel2.ExecuteNonQuery();
            Ret.Error = new WsError { ErrCode = "0", ErrMessage = "Fatura İptal Edildi." };
            conn.Close();
            return Ret;
        }
        else
        {
            Ret.Error = new WsError { ErrCode = "05.01", ErrMessage = "Sistemde İptal Edilecek Fatura Mevcut Değil" };
            conn.Close();
            return Ret;
        }

    }

    [WebMethod(Description = "Cari İşlem iptal bu servis aracılığı ile yapılır.")]
    public CancelTransactionResp CancelTransaction(string UserName, string UserPass, int CariIslId)
    {
        CancelTransactionResp Ret = new CancelTransactionResp();
        if (!UserControl(UserName, UserPass))
        {
            Ret.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return Ret;
        }
        SqlCommand cmd = new SqlCommand("SELECT CARIISLID FROM CARIISL WHERE CARIISLID=" + CariIslId, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        bool bExist = Rd.Read();
        Rd.Close();
        if (bExist)
        {
            // Flags the row whatever its current IPTAL value.
            SqlCommand cmdDel = new SqlCommand("UPDATE CARIISL SET IPTAL=1 WHERE CARIISLID=" + CariIslId, conn);
            cmdDel.ExecuteNonQuery();
            Ret.Error = new WsError { ErrCode = "0", ErrMessage = "Cari İşlem İptal Edildi." };
            conn.Close();
            return Ret;
        }
        else
        {
            Ret.Error = new WsError { ErrCode = "06.01", ErrMessage = "Sistemde İptal Edilecek Cari İşlem Mevcut Değil" };
            conn.Close();
            return Ret;
        }

    }

    [WebMethod(Description = "Tüm Gelir Gruplarının Listesine ulaşmanızı sağlar.")]
    public GetRevenueGroupListResponse GetListRevenueGroup(string UserName, string UserPass)
    {
        GelirGrup[] ILst = new GelirGrup[0];
        GetRevenueGroupListResponse iRes = new GetRevenueGroupListResponse();
        if (!UserControl(UserName, UserPass))
        {
            iRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return iRes;
        }
        string sqlQuery = "SELECT KODU,ADI,KDV FROM GELIRGRUP ";
        sqlQuery = sqlQuery + " ORDER BY KODU";
        SqlCommand cmd = new SqlCommand(sqlQuery, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        GelirGrup Grup = new GelirGrup();
        int iC = 0;

        while (Rd.Read())
        {
            // A new object per row, so each array slot holds its own values.
            Grup = new GelirGrup();
            if (iC >= ILst.Length)
                Array.Resize(ref ILst, ILst.Length + 1);

            Grup.GGKodu = Rd["KODU"].ToString();
            Grup.GGAdi = Rd["ADI"].ToString();
            // A NULL KDV reads as "", and KDVOran keeps its initial value.
            if (!string.IsNullOrEmpty(Rd["KDV"].ToString()))
            {
                Grup.KDVOran = Rd["KDV"].ToString();
            }
            ILst[iC++] = Grup;
        }
        if (ILst.Length > 0)
        {
            iRes.GelirGrup = ILst;
        }
        else
        {
            iRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };
        }
        conn.Close();
        return iRes;
    }

    [WebMethod(Description = "Tüm Gelir Departmanlarının Listesine ulaşmanızı sağlar.")]
    public GetDepartCodeListResponse GetListDepartCode(string UserName, string UserPass)
    {
        Departman[] ILst = new Departman[0];
        GetDepartCodeListResponse iRes = new GetDepartCodeListResponse();
        if (!UserControl(UserName, UserPass))
        {
            iRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return iRes;
        }
        // TUR 'B' lists revenue departments. GetListPaymentCode uses 'A' for payment departments.
        string sqlQuery = "SELECT KODU,ADI FROM DEPART WHERE TUR='B'";
        sqlQuery = sqlQuery + " ORDER BY KODU";
        SqlCommand cmd = new SqlCommand(sqlQuery, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        Departman Depart = new Departman();
        int iC = 0;

        while (Rd.Read())
        {
            if (iC >= ILst.Length)
                Array.Resize(ref ILst, ILst.Length + 1);

            Depart.DepartKodu = Rd["KODU"].ToString();
            Depart.DepartAdi = Rd["ADI"].ToString();
            ILst[iC++] = Depart;
        }
        if (ILst.Length > 0)
        {
            iRes.Departman = ILst;
        }
        else
        {
            iRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };
        }
        conn.Close();
        return iRes;
    }

    [WebMethod(Description = "Tüm Tahsilat Departmanlarının Listesine ulaşmanızı sağlar.")]
    public GetPaymentCodeListResponse GetListPaymentCode(string UserName, string UserPass)
    {
        Departman[] ILst = new Departman[0];
        GetPaymentCodeListResponse iRes = new GetPaymentCodeListResponse();
        if (!UserControl(UserName, UserPass))
        {
            iRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return iRes;
        }
        string sqlQuery = "SELECT KODU,ADI FROM DEPART WHERE TUR='A'";
        sqlQuery = sqlQuery + " ORDER BY KODU";
        SqlCommand cmd = new SqlCommand(sqlQuery, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        Departman Depart = new Departman();
        int iC = 0;

        while (Rd.Read())
        {
            if (iC >= ILst.Length)
                Array.Resize(ref ILst, ILst.Length + 1);

            Depart.DepartKodu = Rd["KODU"].ToString();
            Depart.DepartAdi = Rd["ADI"].ToString();
            ILst[iC++] = Depart;
        }
        if (ILst.Length > 0)
        {
            iRes.Departman = ILst;
        }
        else
        {
            iRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };
        }
        conn.Close();
        return iRes;
    }

    [WebMethod(Description = "Folyo İşlem Listelerinden Tahsilatları where parametresi ile almanızı sağlar")]
    public GetFolioPaymentListResponse GetListFolioPayment(string UserName, string UserPass,string WhereParameter)
    {
        HotelFolio[] ILst = new HotelFolio[0];
        GetFolioPaymentListResponse iRes = new GetFolioPaymentListResponse();
        if (!UserControl(UserName, UserPass))
        {
            iRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return iRes;
        }
        string sqlQuery = "SELECT * FROM QFO4_FOLYOCARIISL ";
        if (!string.IsNullOrEmpty(WhereParameter)) {
            sqlQuery = sqlQuery + " WHERE " + WhereParameter;
        }
        SqlCommand cmd = new SqlCommand(sqlQuery, conn);
        SqlDataReader Rd = cmd.ExecuteReader();
        HotelFolio Fol = new HotelFolio();
        int iC = 0;

        while (Rd.Read())
        {
            Fol = new HotelFolio();
            if (iC >= ILst.Length)
                Array.Resize(ref ILst, ILst.Length + 1);

            Fol.Counter = int.Parse(Rd["COUNTER"].ToString());
            // In this view the folio number is in KNO.
            Fol.FolyoNo= int.Parse(Rd["KNO"].ToString());
            string trh = Rd["TARIH"].ToString();
            DateTime dtTarih = sqlDateTimeParse(trh);
            Fol.Tarih.wsD = dtTarih.Day;
            Fol.Tarih.wsM = dtTarih.Month;
            Fol.Tarih.wsY = dtTarih.Year;
            Fol.Dept = Rd["DEPKODU"].ToString();
            Fol.DeptAdi = Rd["DEPADI"].ToString();
            Fol.DovizKodu = Rd["DOVIZKODU"].ToString();
            if (!string.IsNullOrEmpty(Rd["DOVIZTUTAR"].ToString()))
            {
                // ToString and float.Parse both use the current culture, so the value reads back
                // as written.
                Fol.DovizTutar = float.Parse(Rd["DOVIZTUTAR"].ToString());
            }
            Fol.Iade = Rd["IADE"].ToString();
            if (!string.IsNullOrEmpty(Rd["FATID"].ToString()))
            {
                Fol.FatId = int.Parse(Rd["FATID"].ToString());
            }
            if (!string.IsNullOrEmpty(Rd["CARIID"].ToString()))
            {
                Fol.CariId = int.Parse(Rd["CARIID"].ToString());
            }
            Fol.CariUnvani = Rd["CARIUNVANI"].ToString();
            ILst[iC++] = Fol;
        }
        if (ILst.Length > 0)
        {
            iRes.Folio = ILst;
        }
        else
        {
            iRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };
        }
        conn.Close();
        return iRes;
    }

    [WebMethod(Description = "Folyo İşlem Listelerinden where parametresi ile almanızı sağlar")]
    public GetFolioPaymentListResponse GetListFolio(string UserName, string UserPass, string WhereParameter)
     {
        HotelFolio[] ILst = new HotelFolio[0];                                                               
        GetFolioPaymentListResponse iRes = new GetFolioPaymentListResponse();                                                     
        if (!UserControl(UserName, UserPass))                                                                
        {                                                                                                    
            iRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" }; 
            return iRes;                                                                                     
        }                                                                                                    
        string sqlQuery = "SELECT * FROM QFO_FOLYOISL ";                                                       
        if (!string.IsNullOrEmpty(WhereParameter)) {                                                         
            sqlQuery = sqlQuery + " WHERE " + WhereParameter;                                                
        }                                                                                                    
        SqlCommand cmd = new SqlCommand(sqlQuery, conn);                                                     
        SqlDataReader Rd = cmd.ExecuteReader();                                                              
        HotelFolio Fol = new HotelFolio();                                                                       
        int iC = 0;                                                                                          
                                                                                                             
        while (Rd.Read())                                                                                    
        {                                                                                                    
            Fol = new HotelFolio();
            if (iC >= ILst.Length)                                                                           
                Array.Resize(ref ILst, ILst.Length + 1);                                                     
                                                                                                                
            Fol.Counter = int.Parse(Rd["COUNTER"].ToString());                                                
            Fol.FolyoNo= int.Parse(Rd["FOLYONO"].ToString());                                              
            string trh = Rd["TARIH"].ToString();                                                             
            DateTime dtTarih = sqlDateTimeParse(trh);                                                                 
            Fol.Tarih.wsD = dtTarih.Day;                                                                     
            Fol.Tarih.wsM = dtTarih.Month;                                                                   
            Fol.Tarih.wsY = dtTarih.Year;                                                                    
            Fol.Dept = Rd["DEPARTMAN"].ToString();                                                         
            Fol.DeptAdi = Rd["DEPARTMANADI"].ToString();
            if (!string.IsNullOrEmpty(Rd["GELIRGRUBU"].ToString()))
            {
                Fol.GelirGrup = Rd["GELIRGRUBU"].ToString();
            }
            if (!string.IsNullOrEmpty(Rd["GELIRGRUBUADI"].ToString()))
            {
                Fol.GelirGrupAdı = Rd["GELIRGRUBUADI"].ToString();
            }
            Fol.DovizKodu = Rd["DOVIZKODU"].ToString();                                                      
            if (!string.IsNullOrEmpty(Rd["DOVIZTUTAR"].ToString()))
            {
                Fol.DovizTutar = float.Parse(Rd["DOVIZTUTAR"].ToString());
            }
            // The rate is set only when a foreign amount exists. Otherwise DovizKuru keeps its
            // default.
            if (!string.IsNullOrEmpty(Rd["DOVIZTUTAR"].ToString()))
            {
                // TL amount over foreign amount: 350 over 10 gives 35. In float division a
                // DOVIZTUTAR of 0 gives Infinity, or NaN when TUTAR is also 0, with no exception.
                Fol.DovizKuru = (float.Parse(Rd["TUTAR"].ToString())/Fol.DovizTutar);
            }
            // A NULL TUTAR reads as "" and float.Parse throws.
            Fol.TLTutar = float.Parse(Rd["TUTAR"].ToString());
            Fol.Iade = Rd["INDIRIMIADE"].ToString();                                                              
            if (!string.IsNullOrEmpty(Rd["FATID"].ToString()))                                               
            {                                                                                                
                Fol.FatId = int.Parse(Rd["FATID"].ToString());                                               
            }                                                                                                
            if (!string.IsNullOrEmpty(Rd["CARIID"].ToString()))                                              
            {                                                                                                
                Fol.CariId = int.Parse(Rd["CARIID"].ToString());                                             
            }                                                                                                
            Fol.CariUnvani = null;                                                                            
            ILst[iC++] = Fol;                                                                                
        }                                                                                                    
        if (ILst.Length > 0)                                                                                 
        {                                                                                                    
            iRes.Folio = ILst;                                                                            
        }                                                                                                    
        else                                                                                                 
        {                                                                                                    
            iRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!" };               
        }                                                                                                    
        conn.Close();                                                                                        
        return iRes;                                                                                         
    }                                                                                                        

    [WebMethod(Description = "Fatura Listesinin Alınmasını where parametresi ile almanızı sağlar")]
    public GetInvoiceListResponse GetListInvoiceWhereParameter(string UserName, string UserPass, string WhereParameter)
    {
        objBillMaster[] BMst = new objBillMaster[0];
        objBillDetail[] BDtl = new objBillDetail[0];
        GetInvoiceListResponse iRes = new GetInvoiceListResponse();
        if (!UserControl(UserName, UserPass))
        {
            iRes.Error = new WsError { ErrCode = "01", ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!" };
            return iRes;
        }

        // CREATE PROC has to be the only statement in its batch, so it is run through
        // sp_executesql to sit inside the IF. Quotes are doubled once per nesting level: '' in
        // this text becomes ' in the procedure body, and '''' becomes ''. The existence check
        // means only the first call on a database creates it.
        string sqlQueryEFAT= "IF (SELECT COUNT(*) FROM SYSOBJECTS WHERE XTYPE='P' and name='SP_EFATURA_XML_BASE64')=0 " +
                          " BEGIN " +
                          "  DECLARE @SQL NVARCHAR(MAX)= " +
                          "   'CREATE PROC SP_EFATURA_XML_BASE64(@EFATNO NVARCHAR(32))  " +
                          "    AS  " +
                          "    DECLARE @EFAT_XML NVARCHAR(MAX) " +
                          "    SELECT TOP 1 @EFAT_XML= [XML]  FROM EFATURA_LOG WHERE EFATNO=@EFATNO AND ISLEM=''FaturaGonder'' AND [XML] IS NOT NULL  " +
                          "    SELECT CAST(@EFAT_XML AS varbinary(MAX)) FOR XML PATH(''''),BINARY BASE64 '  " +
                          "exec sp_executesql @SQL END ";

        SqlCommand cmd = new SqlCommand(sqlQueryEFAT, conn);
        cmd.ExecuteNonQuery();

        // Same pattern for FN_FIYAT_FORMUL. The result joins VNO, name, room, room type, check-in,
        // check-out, (FACIKLAMA) and *rate with '/'. AD and SOYAD are joined with nothing between
        // them, because '''' collapses to an empty literal. CONVERT style 4 gives dd.mm.yy. Only
        // ODANO is wrapped in ISNULL, so a NULL in any other piece makes the whole result NULL and
        // ACIKLAMA2 comes back as "".
        sqlQueryEFAT = "IF (OBJECT_ID('FN_FIYAT_FORMUL') IS NULL)" +
                       "BEGIN DECLARE @SQL NVARCHAR(MAX)='CREATE FUNCTION FN_FIYAT_FORMUL(@KNO INT)" +
                       "  RETURNS NVARCHAR(500)  "+
                       "     AS " +
                       "BEGIN "+
                       "    DECLARE @SONUC NVARCHAR(500) "+
                       "    SELECT @SONUC = VNO+''/''+(SELECT TOP 1 AD+''''+SOYAD FROM REZKISI WHERE REZKISI.KNO=RES.KNO)+''/''+ISNULL(RES.ODANO,'''')+''/''+RES.ODATIPI+''/''+ "+
                       "   CONVERT(NVARCHAR,CITARIHI,4)+''/''+CONVERT(NVARCHAR,COUTTARIHI,4)+''/(''+FACIKLAMA+'')*''+CAST(DOVIZKURU AS NVARCHAR) FROM RES WHERE KNO=@KNO  "+
                       "    RETURN @SONUC "+
                       "END " +
                       " 'exec sp_executesql @SQL END ";

        cmd = new SqlCommand(sqlQueryEFAT, conn);
        cmd.ExecuteNonQuery();

        // SUBEID, TUR, INDORAN1, DEPOID and MASMERID are constant 0 and FATGRUP is always ''.
        // OZELKOD7 carries ODEMESEKLI. MARKETKODU comes from the highest MARKETID among the
        // reservations on the invoice's lines.
        string sqlQueryMst = "SELECT F.FATID,0 SUBEID,0 TUR,F.TURADI,F.TARIH,F.VADE,F.FATNO,F.EFATNO,F.CARIID,C.MUHKODU,F.UNVANI,F.VD,F.VDNO,F.DOVIZ DOVIZKODU,F.KUR DOVIZKURU,0 INDORAN1,0 DEPOID," +
                            "0 MASMERID,F.ACIKLAMA,'' FATGRUP,TOPLAM,F.KDV,F.GTOPLAM,F.ODEMESEKLI OZELKOD7,C.KODU AS CARIKODU,ISNULL(F.ADRES1,'')+' '+ISNULL(F.ADRES2,'')+' '+ISNULL(F.ADRES3,'') AS ADRES, "+
                            "F.EDEVLET_ILETIMYONTEMI, F.EMAIL,F.ADRES1,F.ADRES2,F.ADRES3,F.ULKEKODU AS ULKE, F.UUID,  C.DOVIZ AS CARIDOVIZKODU, CASE WHEN EDEVLETDURUM=1 THEN 1 ELSE 0 END AS EFATTURU,  F.EFATURA_ENTREFNO as OID, "+
                            "YUVARLAMA, DYUVARLAMA, (SELECT TOP 1 MARKET FROM REZMARKET WHERE ID IN(SELECT MAX(MARKETID) FROM RES WITH (NOLOCK) WHERE RES.KNO IN(SELECT FI.KNO FROM OTEL_FATISL AS FI WITH (NOLOCK) WHERE FI.FATID=F.FATID))) AS MARKETKODU FROM OTEL_FATURA F LEFT JOIN OTEL_CARI C ON C.CARIID=F.CARIID ";
        // WhereParameter is used twice: here against OTEL_FATURA F LEFT JOIN OTEL_CARI C, and
        // below against bare OTEL_FATURA. A condition must therefore be valid in both. Referring
        // to F. or C. works here but fails in the detail query.
        if (!string.IsNullOrEmpty(WhereParameter))
        {
            sqlQueryMst = sqlQueryMst + " WHERE " + WhereParameter;
        }
        sqlQueryMst = sqlQueryMst+ " ORDER BY FATID";
        cmd = new SqlCommand(sqlQueryMst, conn);
        SqlDataReader RdHdr = cmd.ExecuteReader();
        objBillMaster BM= new objBillMaster();
        int iC = 0;

        while (RdHdr.Read())
        {
            BM = new objBillMaster();
            if (iC >= BMst.Length)
                Array.Resize(ref BMst, BMst.Length + 1);

            BM.FatId = int.Parse(RdHdr["FATID"].ToString());
            if (!string.IsNullOrEmpty(RdHdr["SUBEID"].ToString()))
            {
                BM.SubeId = int.Parse(RdHdr["SUBEID"].ToString());
            }
            if (!string.IsNullOrEmpty(RdHdr["TUR"].ToString()))
            {
                BM.Tur = int.Parse(RdHdr["TUR"].ToString());
            }
            BM.TurAdi = RdHdr["TURADI"].ToString();
            string trh = RdHdr["TARIH"].ToString();
            DateTime dtTarih = sqlDateTimeParse(trh);
            BM.Tarih.wsD = dtTarih.Day;
            BM.Tarih.wsM = dtTarih.Month;
            BM.Tarih.wsY = dtTarih.Year;
            string vade = RdHdr["VADE"].ToString();
            DateTime dtVade = sqlDateTimeParse(vade);
            BM.Vade.wsD = dtVade.Day;
            BM.Vade.wsM = dtVade.Month;
            BM.Vade.wsY = dtVade.Year;
            // FatNo is filled from EFATNO, not FATNO.
            BM.FatNo = RdHdr["EFATNO"].ToString();
            if (!string.IsNullOrEmpty(RdHdr["CARIID"].ToString()))
            {
                BM.CariId= int.Parse(RdHdr["CARIID"].ToString());
            }
            BM.CariKodu = RdHdr["CARIKODU"].ToString();
            BM.Unvani = RdHdr["UNVANI"].ToString();
            BM.Adres = RdHdr["ADRES"].ToString();
            BM.VD = RdHdr["VD"].ToString();
            BM.VDNo = RdHdr["VDNO"].ToString();
            // Only AGENCY invoices keep their own currency and rate. Every other type is reported
            // as TL at rate 1.
            if (BM.TurAdi == "AGENCY")
            {
                BM.DovizKodu = RdHdr["DOVIZKODU"].ToString();
                BM.MuhDovizKodu= RdHdr["CARIDOVIZKODU"].ToString();
                if (!string.IsNullOrEmpty(RdHdr["DOVIZKURU"].ToString()))
                {
                    BM.DovizKuru = float.Parse(RdHdr["DOVIZKURU"].ToString());
                }
            }
            else
            {
                BM.DovizKodu = "TL";
                BM.MuhDovizKodu = "TL";
                BM.DovizKuru = 1;
            }
            BM.DocumentMethod = RdHdr["EDEVLET_ILETIMYONTEMI"].ToString();
            BM.EMail = RdHdr["EMAIL"].ToString();
            BM.Adres1 = RdHdr["ADRES1"].ToString();
            BM.Adres2 = RdHdr["ADRES2"].ToString();
            BM.Adres3 = RdHdr["ADRES3"].ToString();
            BM.Ulke = RdHdr["ULKE"].ToString();
            BM.MuhKodu = RdHdr["MUHKODU"].ToString();
            BM.UUID = RdHdr["UUID"].ToString();
            BM.OID = RdHdr["OID"].ToString();
            BM.MarketKodu= RdHdr["MARKETKODU"].ToString();
            // EFATTURU is 1 or 0 from the CASE, which Convert.ToBoolean maps to true or false.
            BM.EFaturaDurum= Convert.ToBoolean(RdHdr["EFATTURU"]);
            if(!string.IsNullOrEmpty(RdHdr["YUVARLAMA"].ToString()))
            {
                BM.Yuvarlama = float.Parse(RdHdr["YUVARLAMA"].ToString());
            }
            if (!string.IsNullOrEmpty(RdHdr["DYUVARLAMA"].ToString()))
            {
                BM.DYuvarlama = float.Parse(RdHdr["DYUVARLAMA"].ToString());
            }

            string EFatXMLBase64 = "";
            // Runs once per header row. When EFATURA_LOG does not exist, EFatura_XML_Base64 is
            // left unset.
            if (sqlLookupInteger("SELECT ISNULL(OBJECT_ID('EFATURA_LOG'),0)", conn) >0)
            {
                EFatXMLBase64 = sqlLookup("SELECT TOP 1 [XML] AS A FROM EFATURA_LOG WHERE EFATNO='"+SqlText(BM.FatNo)+"' AND ISLEM='FaturaGonder' AND [XML] IS NOT NULL", conn);
                if ( EFatXMLBase64 != "")
                {
                    // The XML text is turned into UTF-16 bytes before Base64. A reader must decode
                    // the Base64 and then read the bytes as UTF-16.
                    System.Text.Encoding enc = System.Text.Encoding.Unicode;
                    byte[] Buffer= enc.GetBytes(EFatXMLBase64);
                    BM.EFatura_XML_Base64=Convert.ToBase64String(Buffer);
                }
            }

            if (!string.IsNullOrEmpty(RdHdr["INDORAN1"].ToString()))
            {
                BM.Ind1 = float.Parse(RdHdr["INDORAN1"].ToString());
            }
            if (!string.IsNullOrEmpty(RdHdr["DEPOID"].ToString()))
            {
                BM.DepoID = int.Parse(RdHdr["DEPOID"].ToString());
            }
            if (!string.IsNullOrEmpty(RdHdr["MASMERID"].ToString()))
            {
                BM.MasMerID = int.Parse(RdHdr["MASMERID"].ToString());
            }
            BM.Aciklama = RdHdr["ACIKLAMA"].ToString();
            BM.FatGrup = RdHdr["FATGRUP"].ToString();
            if (!string.IsNullOrEmpty(RdHdr["TOPLAM"].ToString()))
            {
                BM.Toplam = float.Parse(RdHdr["TOPLAM"].ToString());
            }
            if (!string.IsNullOrEmpty(RdHdr["KDV"].ToString()))
            {
                BM.KDV = float.Parse(RdHdr["KDV"].ToString());
            }
            if (!string.IsNullOrEmpty(RdHdr["GTOPLAM"].ToString()))
            {
                BM.GToplam = float.Parse(RdHdr["GTOPLAM"].ToString());
            }

            BM.PaymentType = RdHdr["OZELKOD7"] != null ? RdHdr["OZELKOD7"].ToString() : null;

            BMst[iC++] = BM;
        }

        // Lines are reported with STOKID -1, ADET 1 and BFIYAT equal to TUTAR. The line rate falls
        // back to the invoice's KUR when DOVIZKURU is NULL. VADE is a constant NULL.
        string sqlQueryDtl = "SELECT OTEL_FATISL.FATID,-1 STOKID,1 ADET,TUTAR BFIYAT,KDV,DOVIZ,ISNULL(DOVIZKURU,KUR) DOVIZKURU, DTUTAR,F.CARIDOVIZKODU,F.TURADI, NULL VADE,0 SATIRIND,0 SATIRIND2," +
                             "ACIKLAMA, DEPT,GELIRGRUP,DBO.FN_FIYAT_FORMUL(OTEL_FATISL.KNO) AS ACIKLAMA2, RES.CITARIHI AS GELIS, RES.COUTTARIHI AS AYRILIS " +
                             " FROM OTEL_FATISL " +
                             " LEFT JOIN RES ON RES.KNO=OTEL_FATISL.KNO " +
                             " LEFT JOIN (SELECT FX.FATID, C.DOVIZ AS CARIDOVIZKODU,FX.TURADI FROM OTEL_FATURA AS FX, OTEL_CARI AS C WHERE FX.CARIID=C.CARIID) AS F ON F.FATID=OTEL_FATISL.FATID " +
                             " WHERE OTEL_FATISL.FATID IN (SELECT FATID FROM OTEL_FATURA ";
        // Same filter text, now inside a subquery on OTEL_FATURA with no alias. It picks which
        // invoices' lines are returned.
        if (!string.IsNullOrEmpty(WhereParameter))
        {
            sqlQueryDtl = sqlQueryDtl + " WHERE " + WhereParameter;
        }

        sqlQueryDtl = sqlQueryDtl + ")";

        cmd = new SqlCommand(sqlQueryDtl, conn);
        SqlDataReader RdDtl = cmd.ExecuteReader();
        objBillDetail BD = new objBillDetail();
        iC = 0;

        // Detail rows come back unordered and are tied to headers only by FatId.
        while (RdDtl.Read())
        {
            BD = new objBillDetail();
            if (iC >= BDtl.Length)
                Array.Resize(ref BDtl, BDtl.Length + 1);

            BD.FatId = int.Parse(RdDtl["FATID"].ToString());
            BD.StokId= int.Parse(RdDtl["STOKID"].ToString());
            if (!string.IsNullOrEmpty(RdDtl["ADET"].ToString()))
            {
                BD.Adet = int.Parse(RdDtl["ADET"].ToString());
            }
            if (!string.IsNullOrEmpty(RdDtl["BFIYAT"].ToString()))
            {
                BD.BirimFiyat = float.Parse(RdDtl["BFIYAT"].ToString());
            }
            
            if (!string.IsNullOrEmpty(RdDtl["KDV"].ToString()))
            {
                BD.KDV= float.Parse(RdDtl["KDV"].ToString());
            }
            
            // Foreign amounts are only reported for AGENCY invoices whose account currency is not
            // TL. Otherwise the line is TL at rate 1 with DovizTutar equal to BFIYAT. A NULL
            // DTUTAR on the foreign path makes float.Parse throw.
            if (RdDtl["TURADI"].ToString() == "AGENCY" && RdDtl["CARIDOVIZKODU"].ToString() != "TL")
            {
                if (!string.IsNullOrEmpty(RdDtl["DOVIZKURU"].ToString()))
                {
                    BD.DovizKuru = float.Parse(RdDtl["DOVIZKURU"].ToString());
                }
                BD.DovizKodu= RdDtl["DOVIZ"].ToString();
                BD.DovizTutar = float.Parse(RdDtl["DTUTAR"].ToString());
            }
            else
            {
                BD.DovizKuru = 1;
                BD.DovizKodu = "TL";
                BD.DovizTutar = float.Parse(RdDtl["BFIYAT"].ToString());
            }
            
            // VADE is always NULL in the query, so this always yields day 1, month 1, year 1.
            string vade = RdDtl["VADE"].ToString();
            DateTime dtVade = sqlDateTimeParse(vade);
            BD.Vade.wsD = dtVade.Day;
            BD.Vade.wsM = dtVade.Month;
            BD.Vade.wsY = dtVade.Year;

            string gelis = RdDtl["GELIS"].ToString();
            DateTime dtGelis = sqlDateTimeParse(gelis);
            BD.Gelis.wsD = dtGelis.Day;
            BD.Gelis.wsM = dtGelis.Month;
            BD.Gelis.wsY = dtGelis.Year;

            string ayrilis = RdDtl["AYRILIS"].ToString();
            DateTime dtAyrilis = sqlDateTimeParse(ayrilis);
            BD.Ayrilis.wsD = dtAyrilis.Day;
            BD.Ayrilis.wsM = dtAyrilis.Month;
            BD.Ayrilis.wsY = dtAyrilis.Year;

            if (!string.IsNullOrEmpty(RdDtl["SATIRIND"].ToString()))
            {
                BD.SatirInd= float.Parse(RdDtl["SATIRIND"].ToString());
            }
            if (!string.IsNullOrEmpty(RdDtl["SATIRIND2"].ToString()))
            {
                BD.SatirInd1 = float.Parse(RdDtl["SATIRIND2"].ToString());
            }
            BD.Aciklama = RdDtl["ACIKLAMA"].ToString();
            BD.Aciklama2 = RdDtl["ACIKLAMA2"].ToString();
            BD.Depart = RdDtl["DEPT"].ToString();
            BD.GelirGrup = RdDtl["GELIRGRUP"].ToString();
            BDtl[iC++] = BD;
        }

        // Only an empty header list is reported as an error. Headers with no lines still return
        // with an empty InvoiceDetail.
        if (BMst.Length > 0)
        {
            iRes.InvoiceMaster = BMst;
            iRes.InvoiceDetail = BDtl;
        }
        else
        {
            iRes.Error = new WsError { ErrCode = "99", ErrMessage = "Listenecek kayıt yok!.." };
        }
        conn.Close();
        return iRes;
    }

    [WebMethod(Description = "Fatura İşaretle")]
    public bool SetInvoice(string UserName, string UserPass, int FatId,string FieldName,string FieldValue)
    {
        SqlCommand cmd;
        if (!UserControl(UserName, UserPass))
        {
            return false;
        }
        try
        {
            // Doubling ] keeps FieldName a single bracketed identifier. FieldValue is always
            // written as a quoted string.
            cmd = new SqlCommand("UPDATE OTEL_FATURA SET [" + FieldName.Replace("]", "]]") + "]='" + SqlText(FieldValue) + "' WHERE FATID=" + FatId, conn);
            cmd.ExecuteNonQuery();
            conn.Close();
        }
        catch
        {
            conn.Close();
            return false;
        }
            // True also when no row has this FatId. Only an exception gives false.
            return true;
    }

    [WebMethod(Description = "Faturanın Rezervasyonları")]
    public Rez GetRezListByFatId(string UserName, string UserPass, int FatId)
    {
        Rez Res = new Rez();
        WsError Err = new WsError();
        if (!UserControl(UserName, UserPass))
        {
            Err.ErrCode = "01";
            Err.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            Res.Error = Err;
            return Res;
        }


        DataSet ds = new DataSet();
        // The leading 0 keeps the value: 42 gives FATID=042.
        SqlDataAdapter da = new SqlDataAdapter("SELECT KNO,REZNO,VNO,CITARIHI,COUTTARIHI,MADI1,KISI,COCUK,COCUK2,BEBEK,TOPLAMT,DOVIZKODU FROM RES WHERE KNO IN(SELECT KNO FROM OTEL_FATISL WHERE FATID=0" + FatId + ")", conn);
        da.Fill(ds);
        if (ds.Tables[0].Rows.Count == 0)
        {
            Err.ErrCode = "02";
            Err.ErrMessage = "Aradığınız FatID li Kayıt Yok!";
            Res.Error = Err;
            Res.tRez = null;
        }
        else
        {
            Err.ErrMessage = "";
            Res.Error = Err;
            Res.tRez = ds;
        }

        return Res;
    }

    [WebMethod(Description = "Döviz bozumları")]
    public Exchange GetExchangeList(string UserName, string UserPass,string WhereParameter)
    {
        Exchange Res = new Exchange();
        WsError Err = new WsError();
        if (!UserControl(UserName, UserPass))
        {
            Err.ErrCode = "01";
            Err.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            Res.Error = Err;
            return Res;
        }


        DataSet ds = new DataSet();
        // WhereParameter is required here. An empty one leaves a bare WHERE, and the SQL fails.
        SqlDataAdapter da = new SqlDataAdapter("SELECT TARIH,ADOVIZKODU AS ALINAN_DOVIZ,ADOVIZTUTAR AS ALINAN_DOVIZ_TUTAR,VDOVIZKODU AS VERILEN_DOVIZ,VDOVIZTUTAR AS VERILEN_DOVIZ_TUTAR,YETKILI,ENO,ODANO,ACIKLAMA FROM DOVIZBOZISL WHERE " + WhereParameter, conn);
        da.Fill(ds);
        if (ds.Tables[0].Rows.Count == 0)
        {
            Err.ErrCode = "02";
            Err.ErrMessage = "Aradığınız koşullara uygun Kayıt Yok!";
            Res.Error = Err;
            Res.ExcList = null;
        }
        else
        {
            Err.ErrMessage = "";
            Res.Error = Err;
            Res.ExcList = ds;
        }

        return Res;
    }

    #endregion

    #region MUHASEBE SERVİSLERİ
    [WebMethod(Description = "Muhasebe Faturaları Listesi")]
    public MuhFatResp getMuhFatList(string UserName, string UserPass,string WhereParameter)
    {
        MuhFatResp Res = new MuhFatResp();
        WsError Err = new WsError();
        if (!UserControl(UserName, UserPass))
        {
            Err.ErrCode = "01";
            Err.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            Res.Error = Err;
            return Res;
        }


        DataSet ds = new DataSet();
        // As with GetExchangeList, an empty WhereParameter leaves invalid SQL.
        SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM VW_FATURALIST WHERE " + WhereParameter, conn);
        da.Fill(ds);
        if (ds.Tables[0].Rows.Count == 0)
        {
            Err.ErrCode = "02";
            Err.ErrMessage = "Aradığınız koşullara uygun Kayıt Yok!";
            Res.Error = Err;
            Res.FatList = null;
        }
        else
        {
            Err.ErrMessage = "";
            Res.Error = Err;
            Res.FatList = ds;
        }

        return Res;
    }

    [WebMethod(Description = "Muhasebe Fatura Satırları Listesi")]
    public MuhFatDetayResp getMuhFatDetayList(string UserName, string UserPass,int FatId)
    {
        MuhFatDetayResp Res = new MuhFatDetayResp();
        WsError Err = new WsError();
        if (!UserControl(UserName, UserPass))
        {
            Err.ErrCode = "01";
            Err.ErrMessage = "Kullanıcı Adı ya da Şifre geçersiz!";
            Res.Error = Err;
            return Res;
        }


        DataSet ds = new DataSet();
        // The leading 0 keeps the value, as in GetRezListByFatId.
        SqlDataAdapter da = new SqlDataAdapter("SELECT * FROM VW_FATISL WHERE FATID=0" + FatId, conn);
        da.Fill(ds);
        if (ds.Tables[0].Rows.Count == 0)
        {
            Err.ErrCode = "02";
            Err.ErrMessage = "Aradığınız koşullara uygun Kayıt Yok!";
            Res.Error = Err;
            Res.FatDetayList = null;
        }
        else
        {
            Err.ErrMessage = "";
            Res.Error = Err;
            Res.FatDetayList = ds;
        }

        return Res;
    }
    #endregion
}
