// Tests of ETSWebService through SOAP, as its users call it, on the service that `make test` starts
// with tests/data.sql. One test for each job the service does, then the error paths the jobs rest on.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

/// <summary>
/// Drives the ETS web service through SOAP over HTTP and checks its answers, and at times checks
/// the rows it stored by reading the database directly with Sql. Main runs the tests in a fixed
/// order through Run, which turns any exception into a failure and carries on, then exits with 1 if
/// any test failed. All tests share one running service and database, so what one test saves stays
/// for the later ones; the tests use distinct account and item codes. Call wraps the arguments in
/// an envelope, posts it, turns a SOAP fault into an exception and returns the answer, which All,
/// Get and Err read by element name.
/// </summary>
class EtsTests
{
    /// <summary>
    /// Ns is the namespace of the method element that Call writes, and also the start of the
    /// SOAPAction header.
    /// </summary>
    const string Url = "http://127.0.0.1:8080/ETS.asmx", Ns = "http://www.velmeria.net/ETSWS/";
    /// <summary>
    /// Valid credentials for every call. Tests that need a login failure send the same user with a
    /// wrong password instead.
    /// </summary>
    const string Login = "<UserName>admin</UserName><UserPass>secret</UserPass>";
    /// <summary>
    /// Changed only by Run on the main thread. The threads in CreateAccount never touch these
    /// counters.
    /// </summary>
    static int passed, failed;

    static void Main()
    {
        Run("find accounts", FindAccounts);
        Run("create account", CreateAccount);
        Run("find items", FindItems);
        Run("save item", SaveItem);
        Run("save item group", SaveItemGroup);
        Run("department item prices", DepartmentPrices);
        Run("branches, invoice groups, depots", BranchesGroupsDepots);
        Run("revenue groups and departments", RevenueGroupsAndDepartments);
        Run("check detail report", CheckDetailReport);
        Run("agency risk report", AgencyRiskReport);
        Run("account transactions", AccountTransactions);
        Run("invoices", Invoices);
        Run("hotel invoices", HotelInvoices);
        Run("folio lists", FolioLists);
        Run("exchange list", ExchangeList);
        Run("accounting invoices", AccountingInvoices);
        Run("errors: login and empty lists", LoginAndEmptyListErrors);
        Run("errors: accounts, items, item groups", CardErrors);
        Run("errors: transactions", TransactionErrors);
        Run("errors: invoices", InvoiceErrors);
        Console.WriteLine(passed + " passed, " + failed + " failed");
        // A non-zero exit status tells the caller that at least one test failed.
        Environment.Exit(failed == 0 ? 0 : 1);
    }

    static void Run(string name, Action test)
    {
        // Any exception marks the test failed: a failed Eq, a SOAP fault raised by Call, or a
        // network error. The next test still runs, but a test ends at its first failing check, so
        // its later checks are not reached.
        try { test(); passed++; Console.WriteLine("ok   " + name); }
        catch (Exception e) { failed++; Console.WriteLine("FAIL " + name + ": " + e.Message); }
    }

    /// <summary>
    /// Both sides are compared as text, so Eq(8, "8") passes. A null reads as an empty string, so
    /// Eq("", null) passes too.
    /// </summary>
    static void Eq(object expected, object actual, string what)
    {
        if (!Equals(Convert.ToString(expected), Convert.ToString(actual)))
            throw new Exception(what + ": expected '" + expected + "', got '" + actual + "'");
    }

    // ---- helpers: a SOAP call, and the values of the answer's elements by name ----

    static XmlDocument Call(string method, string args)
    {
        // The args text goes between the method tags as it is, without escaping, so callers pass
        // ready XML. Child elements inherit the method element's default namespace.
        string env = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                     "<soap:Body><" + method + " xmlns=\"" + Ns + "\">" + args + "</" + method + "></soap:Body></soap:Envelope>";
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);
        req.Method = "POST";
        req.ContentType = "text/xml; charset=utf-8";
        // The action is the quoted namespace followed directly by the method name.
        req.Headers.Add("SOAPAction", "\"" + Ns + method + "\"");
        byte[] body = Encoding.UTF8.GetBytes(env);
        using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
        WebResponse resp;
        // An HTTP error status raises WebException. Its response, such as a SOAP fault sent with
        // status 500, is still read below; only a failure with no response at all is rethrown.
        try { resp = req.GetResponse(); }
        catch (WebException e) { if ((resp = e.Response) == null) throw; }
        XmlDocument d = new XmlDocument();
        using (resp) d.Load(resp.GetResponseStream());
        // A fault becomes an exception carrying the method name and only the first line of the
        // fault string, which Run then prints.
        if (Get(d, "faultstring") != null) throw new Exception(method + ": " + Get(d, "faultstring").Split('\n')[0]);
        return d;
    }

    static List<string> All(XmlDocument d, string name)
    {
        List<string> r = new List<string>();
        // local-name() matches an element whatever its namespace or prefix, and nodes come back in
        // document order, so a list's rows give their values in the order the service wrote them.
        foreach (XmlNode n in d.SelectNodes("//*[local-name()='" + name + "']")) r.Add(n.InnerText);
        return r;
    }

    /// <summary>
    /// Gives the first match, or null when the answer has no such element.
    /// </summary>
    static string Get(XmlDocument d, string name) { List<string> a = All(d, name); return a.Count > 0 ? a[0] : null; }

    /// <summary>
    /// Gives null when the answer has no ErrCode. The success code differs by method, "0" for some
    /// and "00" for others, so tests compare the exact text.
    /// </summary>
    static string Err(XmlDocument d) { return Get(d, "ErrCode"); }

    static string Sql(string query)
    {
        // Connects straight to the database the service uses, on port 14330, to check what a call
        // stored. FindAccounts counts open connections to this same port.
        using (SqlConnection c = new SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=EDT;User ID=SA;Password=ets;MultipleActiveResultSets=True"))
        {
            c.Open();
            // ExecuteScalar returns the first column of the first row. The invariant culture
            // writes 12.5 with a dot, and a NULL value or no row gives an empty string.
            return Convert.ToString(new SqlCommand(query, c).ExecuteScalar(), CultureInfo.InvariantCulture);
        }
    }

    static string NewAccount(string code, string name, string type, string curr)
    {
        // ID 0 asks the service for a new account, whose id comes back in AccountId.
        XmlDocument d = Call("CreateAccount", Login + "<Acc><ID>0</ID><Code>" + code + "</Code><AccName>" + name + "</AccName><AccType>" +
                             type + "</AccType><AccCurr>" + curr + "</AccCurr></Acc>");
        // Any ErrCode counts as a failure here, so callers always get either an id or an
        // exception.
        if (Err(d) != null) throw new Exception("CreateAccount " + code + ": " + Err(d));
        return Get(d, "AccountId");
    }

    /// <summary>
    /// Builds a saveItem request: an id of 0 adds an item, a known id updates it. The price is
    /// fixed at 12.5; CardErrors changes one field at a time to make each call invalid.
    /// </summary>
    static string Item(int id, string code, string name, string group, string revenue, string type, string curr)
    {
        return Login + "<Itm><ID>" + id + "</ID><Code>" + code + "</Code><Name>" + name + "</Name><ItemGroupCode>" + group +
               "</ItemGroupCode><RevenueGroupCode>" + revenue + "</RevenueGroupCode><Type>" + type +
               "</Type><Price>12.5</Price><CurrencyCode>" + curr + "</CurrencyCode><POSType>1</POSType></Itm>";
    }

    /// <summary>
    /// Sends a date as separate day, month and year elements, the form the request types use.
    /// </summary>
    static string Date(int d, int m, int y) { return "<wsD>" + d + "</wsD><wsM>" + m + "</wsM><wsY>" + y + "</wsY>"; }

    /// <summary>
    /// Iptal 1 cancels the saved transaction that has the same EvrakNo. The amounts are floats
    /// joined into the text in the current culture's format, so only whole values such as 250 give
    /// the same text under any culture.
    /// </summary>
    static XmlDocument Transaction(int iptal, string cariId, string evrakNo, float borc, float alacak, string vade)
    {
        return Call("SaveTransaction", "<SaveTransactionRQ>" + Login + "<Iptal>" + iptal + "</Iptal><Transaction><SubeID>1</SubeID><CariID>" +
                    cariId + "</CariID><Tarih>" + Date(10, 1, 2026) + "</Tarih><Vade>" + vade + "</Vade><Aciklama>Konaklama</Aciklama><EvrakNo>" +
                    evrakNo + "</EvrakNo><IslTur>0</IslTur><Doviz>TL</Doviz><Doviz2>TL</Doviz2><Borc>" + borc + "</Borc><Alacak>" + alacak +
                    "</Alacak><CariID2>" + cariId + "</CariID2><KTarih>" + Date(10, 1, 2026) + "</KTarih><Gerceklesti>1</Gerceklesti>" +
                    "</Transaction></SaveTransactionRQ>");
    }

    /// <summary>
    /// Each stock id becomes one line of 3 units at 12.5 with KDV 10. With no ids, as in the cancel
    /// calls, the invoice is sent with no lines.
    /// </summary>
    static XmlDocument Invoice(int iptal, string cariId, string fatNo, params int[] stokIds)
    {
        StringBuilder lines = new StringBuilder();
        foreach (int s in stokIds)
            lines.Append("<objBillDetail><StokId>" + s + "</StokId><Adet>3</Adet><BirimFiyat>12.5</BirimFiyat><KDV>10</KDV><DovizKuru>1</DovizKuru>" +
                         "<Vade>" + Date(5, 2, 2026) + "</Vade><Aciklama>Satir " + s + "</Aciklama></objBillDetail>");
        return Call("SaveInvoice", "<SaveInvoiceRQ>" + Login + "<Iptal>" + iptal + "</Iptal><BillMaster><SubeId>1</SubeId><Tur>-1</Tur><Tarih>" +
                    Date(5, 2, 2026) + "</Tarih><FatNo>" + fatNo + "</FatNo><CariId>" + cariId + "</CariId><Unvani>Gezi</Unvani>" +
                    "<DovizKodu>TL</DovizKodu><DovizKuru>1</DovizKuru><DepoID>10</DepoID><Aciklama>Subat</Aciklama><FatGrup>KONAKLAMA</FatGrup>" +
                    "<EFaturaDurum>false</EFaturaDurum></BillMaster><BillDetail>" + lines + "</BillDetail></SaveInvoiceRQ>");
    }

    // ---- one test a job ----

    static void FindAccounts()
    {
        // The account type decides which list an account appears in: KASA for cash, BANKA for
        // banks, CARI for companies, GELIR among the others.
        string cash = NewAccount("J1K", "Ana Kasa", "KASA", "TL"), bank = NewAccount("J1B", "Deniz Bankasi", "BANKA", "TL");
        string company = NewAccount("J1C", "Deniz Turizm", "CARI", "TL"), other = NewAccount("J1G", "Oda Geliri", "GELIR", "TL");
        // The code is sent in lower case, so the lookup has to ignore case to find J1C.
        Eq("Deniz Turizm", Get(Call("GetAccountByCode", Login + "<Code>j1c</Code>"), "AccName"), "by code");
        // Expects exactly the two accounts whose names contain Deniz, in the order J1B then J1C.
        Eq("J1B J1C", string.Join(" ", All(Call("GetAccountByNameLike", Login + "<SrcName>Deniz</SrcName>"), "Code")), "by name");
        Eq("J1G", Get(Call("GetAccountByID", Login + "<AccID>" + other + "</AccID>"), "Code"), "by id");
        // Only the first ID of each list is checked, so the new bank and cash accounts have to be
        // listed first.
        Eq(bank, Get(Call("GetAccountBank", Login), "ID"), "banks");
        Eq(cash, Get(Call("GetAccountCash", Login), "ID"), "cash");
        if (!All(Call("GetAccountCompany", Login), "ID").Contains(company)) throw new Exception("company account not listed");
        List<string> others = All(Call("GetAccountOther", Login), "AccType");
        if (!others.Contains("GELIR") || others.Contains("KASA") || others.Contains("CARI")) throw new Exception("other accounts: " + string.Join(",", others));
        if (!All(Call("GetAccountAll", Login), "ID").Contains(cash)) throw new Exception("GetAccountAll misses the cash account");
        // The where parameter is a condition on the account table's columns, here the title column
        // UNVANI.
        Eq("J1K", Get(Call("GetAccountsByWhereParameter", Login + "<WhereParameter>UNVANI='Ana Kasa'</WhereParameter>"), "Code"), "by where");
        // A call that ends early gives its database connection back: 30 of them leave one or two open.
        for (int i = 0; i < 30; i++) Call("GetAccountByCode", "<UserName>admin</UserName><UserPass>wrong</UserPass><Code>J1K</Code>");
        int open = 0;
        // /proc/net/tcp lists this machine's IPv4 sockets, one per line after a header line. Field
        // 2 is the remote address as hex ip:port and field 3 the state, where 01 means
        // established. 37FA is 14330: 3·4096 + 7·256 + 15·16 + 10. The header's third field is a
        // column name, so that line does not match.
        foreach (string line in File.ReadAllLines("/proc/net/tcp"))
        {
            string[] f = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (f[2].EndsWith(":37FA") && f[3] == "01") open++; // to port 14330, established
        }
        if (open > 3) throw new Exception(open + " connections to the database are open");
    }

    static void CreateAccount()
    {
        string id = NewAccount("J2", "Gezi Turizm", "CARI", "EUR");
        XmlDocument d = Call("GetAccountByID", Login + "<AccID>" + id + "</AccID>");
        Eq("Gezi Turizm", Get(d, "AccName"), "name");
        // The service turns the currency code EUR into EURO.
        Eq("EURO", Get(d, "AccCurr"), "EUR is kept as EURO");
        Eq("CARI", Get(d, "AccType"), "type");
        // Accounts made at the same time each get their own counter number.
        string[] ids = new string[8];
        Exception error = null;
        List<Thread> threads = new List<Thread>();
        // Raises the connection limit for this host to eight. The client default of two would
        // queue the other requests behind the first two, so they would not run at once.
        ServicePointManager.FindServicePoint(new Uri(Url)).ConnectionLimit = ids.Length;
        for (int i = 0; i < ids.Length; i++)
        {
            // n copies i for this thread, since the lambda would otherwise read the shared loop
            // variable after the loop has moved on.
            int n = i;
            // An exception on any thread is stored in error and rethrown once all threads have
            // ended. When several threads fail, only one of their exceptions is kept.
            threads.Add(new Thread(() => { try { ids[n] = NewAccount("J2P" + n, "Paralel " + n, "CARI", "TL"); } catch (Exception e) { error = e; } }));
            threads[n].Start();
        }
        foreach (Thread th in threads) th.Join();
        if (error != null) throw error;
        // Duplicate ids collapse in the set, so a count below 8 means two accounts got the same
        // number.
        Eq(ids.Length, new HashSet<string>(ids).Count, "ids of " + string.Join(",", ids));
    }

    static void FindItems()
    {
        // Expects HAM1 and HIZ1 from tests/data.sql to be the first stock item and the first
        // service item in the answers.
        Eq("HAM1", Get(Call("GetItemStock", Login), "Code"), "stock items");
        Eq("HIZ1", Get(Call("GetItemService", Login), "Code"), "service items");
        Eq("Un", Get(Call("GetItemByCode", Login + "<Code>ham1</Code>"), "Name"), "by code");
        // A name search for Trans should find item 101, whose name GetItemByID then gives as
        // Transfer.
        Eq("101", Get(Call("GetItemByNameLike", Login + "<SrcName>Trans</SrcName>"), "ID"), "by name");
        Eq("Transfer", Get(Call("GetItemByID", Login + "<ID>101</ID>"), "Name"), "by id");
        Eq("HIZ1", Get(Call("GetItemsByWhereParameter", Login + "<WhereParameter>TURU='HIZMET'</WhereParameter>"), "Code"), "by where");
        List<string> all = All(Call("GetItemAll", Login), "Code");
        if (!all.Contains("HAM1") || !all.Contains("HIZ1")) throw new Exception("GetItemAll: " + string.Join(",", all));
    }

    static void SaveItem()
    {
        // An item of type Mamul counts as a product, so it has to appear in GetItemProduct's list.
        string id = Get(Call("saveItem", Item(0, "J4", "Kola", "ICK", "YIY", "Mamul", "TL")), "ItemId");
        if (!All(Call("GetItemProduct", Login), "ID").Contains(id)) throw new Exception("new item is not a product");
        // make test runs the service under a Turkish culture: 12.5 is still written as a number.
        Eq("12.5", Sql("SELECT SFIYAT1 FROM STOK WHERE STOKID=" + id), "new price");
        // Sending back the returned id updates the same item instead of adding a new one.
        Eq(id, Get(Call("saveItem", Item(int.Parse(id), "J4", "Kola Zero", "ICK", "YIY", "Mamul", "TL")), "ItemId"), "update keeps the id");
        Eq("12.5", Sql("SELECT SFIYAT1 FROM STOK WHERE STOKID=" + id), "updated price");
        XmlDocument d = Call("GetItemByCode", Login + "<Code>J4</Code>");
        Eq("Kola Zero", Get(d, "Name"), "updated name");
        // Exactly one Item element is expected: the update replaced the item rather than adding a
        // second one with code J4.
        Eq(1, All(d, "Item").Count, "items with the code");
    }

    static void SaveItemGroup()
    {
        // ID 0 creates a group. Sending its id back with a new code and name updates it in place.
        string id = Get(Call("CreateItemGroup", Login + "<ItemGrp><ID>0</ID><Code>J5</Code><Name>Yemek</Name><Type>URUN</Type></ItemGrp>"), "ItemGroupId");
        Eq("J5", Sql("SELECT KODU FROM STOKGRUP WHERE STOKGRUPID=" + id), "new group");
        XmlDocument d = Call("CreateItemGroup", Login + "<ItemGrp><ID>" + id + "</ID><Code>J5B</Code><Name>Yemekler</Name><Type>URUN</Type></ItemGrp>");
        Eq(id, Get(d, "ItemGroupId"), "updated id");
        // KODU+' '+ADI joins code and name into one value, such as J5B Yemekler.
        Eq("J5B Yemekler", Sql("SELECT KODU+' '+ADI FROM STOKGRUP WHERE STOKGRUPID=" + id), "updated group");
    }

    static void DepartmentPrices()
    {
        string id = Get(Call("saveItem", Item(0, "J6", "Ayran", "ICK", "YIY", "Mamul", "TL")), "ItemId");
        // {0} is the price and {1} its currency code, filled in by string.Format.
        string price = "<ItemCode>J6</ItemCode><DepartCode>BAR</DepartCode><ItemPrice>{0}</ItemPrice><ItemPriceCurrencyCode>{1}</ItemPriceCurrencyCode>";
        // Success is "00" for this method. The second save, in another currency, replaces the
        // first instead of adding a row, so one row is left and it holds 16 in EURO.
        Eq("00", Err(Call("saveDepartItemPrice", Login + string.Format(price, "15.5", "TL"))), "first price");
        Eq("00", Err(Call("saveDepartItemPrice", Login + string.Format(price, "16", "EURO"))), "new price");
        Eq("1", Sql("SELECT COUNT(*) FROM UFIYAT WHERE DEPART='BAR' AND STOKID=" + id), "prices of the item");
        Eq("16", Sql("SELECT FIYAT FROM UFIYAT WHERE DEPART='BAR' AND DOVIZK='EURO' AND STOKID=" + id), "price replaced");
        Eq("00", Err(Call("deleteDepartItemPrice", Login + "<ItemCode>J6</ItemCode><DepartCode>BAR</DepartCode>")), "delete");
        // After the delete, no price row for the item is left in any department.
        Eq("0", Sql("SELECT COUNT(*) FROM UFIYAT WHERE STOKID=" + id), "prices left");
    }

    static void BranchesGroupsDepots()
    {
        // Expects both branch codes, in the order the service lists them.
        Eq("MRK SHR", string.Join(" ", All(Call("GetSubeList", Login), "SubeKodu")), "branches");
        Eq("KONAKLAMA", Get(Call("GetFatGroupList", Login), "GrupAdi"), "invoice groups");
        // Expects branch 1 to have exactly one depot, Ana Depo.
        Eq("Ana Depo", string.Join(",", All(Call("GetDepoList", Login + "<SubeId>1</SubeId>"), "DepoAdi")), "depots of branch 1");
    }

    static void RevenueGroupsAndDepartments()
    {
        XmlDocument d = Call("GetListRevenueGroup", Login);
        // Reads the first revenue group's code, name and KDV rate as one text.
        Eq("YIY Yiyecek 10", Get(d, "GGKodu") + " " + Get(d, "GGAdi") + " " + Get(d, "KDVOran"), "revenue group");
        // Only one KDVOran element is expected in the whole answer: a group without a rate leaves
        // the element out rather than sending it empty.
        Eq("10", string.Join(" ", All(d, "KDVOran")), "a group without KDV has none");
        Eq("BAR", string.Join(",", All(Call("GetListDepartCode", Login), "DepartKodu")), "revenue departments");
        Eq("NKT", string.Join(",", All(Call("GetListPaymentCode", Login), "DepartKodu")), "payment departments");
    }

    static void CheckDetailReport()
    {
        // The end date is midnight of that day; checks on or after the open day (PTARIH) are left out.
        XmlDocument d = Call("getAdisyonDetailList", Login + "<StartDate>2026-02-01</StartDate><EndDate>2026-02-10</EndDate>");
        Eq("KOLA 2 90", Get(d, "ItemCode") + " " + Get(d, "Adet") + " " + Get(d, "TLTutar"), "check line");
        // A range after the open day leaves no rows, and this method answers that with 02.
        Eq("02", Err(Call("getAdisyonDetailList", Login + "<StartDate>2026-03-01</StartDate><EndDate>2026-03-31</EndDate>")), "after the open day");
    }

    static void AgencyRiskReport()
    {
        string id = NewAccount("J10", "Risk Acenta", "CARI", "TL");
        // R1 and R2 fall due before the report date and R3 after it; R4 is saved and then
        // cancelled. Balance: 1000 − 300 + 500 = 1200. The due part leaves out R3: 1000 − 300 =
        // 700. If the cancelled R4 were counted, the result would be 1270 and 770.
        Transaction(0, id, "R1", 1000, 0, Date(20, 1, 2026));
        Transaction(0, id, "R2", 0, 300, Date(10, 1, 2026));
        Transaction(0, id, "R3", 500, 0, Date(10, 3, 2026));
        Transaction(0, id, "R4", 70, 0, Date(10, 1, 2026));
        Transaction(1, id, "R4", 70, 0, Date(10, 1, 2026));
        XmlDocument d = Call("getAcentaRiskRaporu", Login + "<Date>2026-01-31</Date>");
        // Finds J10's row by its KODU and reads the same position in the BAKIYE and VADESI_GELEN
        // lists. This works only while each row carries all three elements.
        int row = All(d, "KODU").IndexOf("J10");
        Eq("1200 700", All(d, "BAKIYE")[row] + " " + All(d, "VADESI_GELEN")[row], "balance and the part due");
    }

    static void AccountTransactions()
    {
        string id = NewAccount("J11", "Cari Onbir", "CARI", "TL");
        XmlDocument d = Transaction(0, id, "E1", 250, 0, Date(20, 1, 2026));
        Eq("0", Err(d), "saved");
        // CariislId is the id of the new row in CARIISL.
        string first = Get(d, "CariislId");
        // Reads the stored debit as a whole number and the document number, joined into one text:
        // 250 E1.
        Eq("250 E1", Sql("SELECT CAST(BORC AS INT) + ' ' + RTRIM(EVRAKNO) FROM CARIISL WHERE CARIISLID=" + first), "row");
        // Iptal 1 with the same Evrak No cancels that transaction. After that, the same Evrak No
        // can be saved again without the 04.2 duplicate code.
        Eq("0", Err(Transaction(1, id, "E1", 250, 0, Date(20, 1, 2026))), "cancel by Evrak No");
        d = Transaction(0, id, "E1", 250, 0, Date(20, 1, 2026));
        Eq("0", Err(d), "saved again once cancelled");
        Eq("0", Err(Call("CancelTransaction", Login + "<CariIslId>" + Get(d, "CariislId") + "</CariIslId>")), "CancelTransaction");
        // Both of this account's rows are now cancelled, so the smallest and the largest IPTAL are
        // both 1.
        Eq("1 1", Sql("SELECT CAST(MIN(IPTAL) AS NVARCHAR)+' '+CAST(MAX(IPTAL) AS NVARCHAR) FROM CARIISL WHERE CARIID=" + id), "both cancelled");
    }

    static void Invoices()
    {
        string cari = NewAccount("J12", "Fatura Cari", "CARI", "TL");
        // Saves two lines, for stock 100 and 101. The answer's Fatid is the new invoice's id.
        XmlDocument d = Invoice(0, cari, "J12-1", 100, 101);
        Eq("0", Err(d), "saved");
        string fatId = Get(d, "Fatid");
        d = Call("getMuhFatList", Login + "<WhereParameter>FATID=" + fatId + "</WhereParameter>");
        // FATNO is trimmed before the comparison, and FIPTAL is false while the invoice stands.
        Eq("J12-1 " + cari + " false", Get(d, "FATNO").Trim() + " " + Get(d, "CARIID") + " " + Get(d, "FIPTAL"), "header");
        Eq("100 101", string.Join(" ", All(Call("getMuhFatDetayList", Login + "<FatId>" + fatId + "</FatId>"), "STOKID")), "lines");
        // Cancelling uses the same FatNo and needs no lines.
        Eq("0", Err(Invoice(1, cari, "J12-1")), "cancel");
        Eq("true", Get(Call("getMuhFatList", Login + "<WhereParameter>FATID=" + fatId + "</WhereParameter>"), "FIPTAL"), "cancelled");
    }

    static void HotelInvoices()
    {
        // FATID>=500 selects the hotel invoices 500 and 501 that the test data holds.
        XmlDocument d = Call("GetListInvoiceWhereParameter", Login + "<WhereParameter>FATID>=500</WhereParameter>");
        Eq("EF500 GEZI 120.01 EURO 35.5 DE true", Get(d, "FatNo") + " " + Get(d, "CariKodu") + " " + Get(d, "MuhKodu") + " " + Get(d, "DovizKodu") + " " +
           Get(d, "DovizKuru") + " " + Get(d, "MarketKodu") + " " + Get(d, "EFaturaDurum"), "header");
        // Expects the e-invoice XML as Base64 of its UTF-16 bytes (Encoding.Unicode), not of its
        // UTF-8 bytes.
        Eq(Convert.ToBase64String(Encoding.Unicode.GetBytes("<Invoice/>")), Get(d, "EFatura_XML_Base64"), "e-invoice XML");
        Eq("V77/AyseKaya/101/DBL/28.01.26/01.02.26/(HB)*36", Get(d, "Aciklama2"), "line description");
        // Picks a wsD by its place from the end of the answer, so this check depends on the order
        // in which the service writes its date elements.
        Eq("2.8 28", Get(d, "DovizTutar") + " " + All(d, "wsD")[All(d, "wsD").Count - 5], "line amount and arrival");
        // The guest invoice 501 has no account, e-invoice log, rounding or KDV, nor has its line: none of 500's shows in it.
        Eq("1 0|1|0.25 0|0.5 0|18 0 18 0", string.Join(" ", All(d, "CariId")) + "|" + All(d, "EFatura_XML_Base64").Count + "|" +
           string.Join(" ", All(d, "Yuvarlama")) + "|" + string.Join(" ", All(d, "DYuvarlama")) + "|" + string.Join(" ", All(d, "KDV")), "invoice 501");
        Eq("R900", Get(Call("GetRezListByFatId", Login + "<FatId>500</FatId>"), "REZNO"), "reservations");
        // SetInvoice answers true or false instead of an ErrCode: true for a known field, false
        // for a wrong password or an unknown field name.
        Eq("true", Get(Call("SetInvoice", Login + "<FatId>500</FatId><FieldName>EFATURA_ENTREFNO</FieldName><FieldValue>REF-1</FieldValue>"),
                       "SetInvoiceResult"), "SetInvoice");
        Eq("false", Get(Call("SetInvoice", "<UserName>admin</UserName><UserPass>wrong</UserPass><FatId>500</FatId><FieldName>EFATURA_ENTREFNO</FieldName>" +
                             "<FieldValue>REF-2</FieldValue>"), "SetInvoiceResult"), "SetInvoice with a wrong password");
        Eq("false", Get(Call("SetInvoice", Login + "<FatId>500</FatId><FieldName>ENTREFNO</FieldName><FieldValue>REF-3</FieldValue>"),
                        "SetInvoiceResult"), "SetInvoice of an unknown field");
        // OID shows REF-1, the value set above; the two refused calls changed nothing.
        Eq("REF-1", Get(Call("GetListInvoiceWhereParameter", Login + "<WhereParameter>F.FATID=500</WhereParameter>"), "OID"), "marked");
        Eq("0", Err(Call("CancelInvoice", Login + "<Fatid>500</Fatid>")), "CancelInvoice");
        // A cancelled invoice is no longer listed, so the list comes back empty with 99.
        Eq("99", Err(Call("GetListInvoiceWhereParameter", Login + "<WhereParameter>F.FATID=500</WhereParameter>")), "cancelled");
    }

    static void FolioLists()
    {
        XmlDocument d = Call("GetListFolioPayment", Login + "<WhereParameter>KNO=900</WhereParameter>");
        Eq("1 NKT 50 Gezi Turizm", Get(d, "Counter") + " " + Get(d, "Dept") + " " + Get(d, "DovizTutar") + " " + Get(d, "CariUnvani"), "payment");
        // The paid line belongs to invoice 500 and account 1. The second row, not yet invoiced,
        // has 0 for both.
        Eq("500 0|1 0", string.Join(" ", All(d, "FatId")) + "|" + string.Join(" ", All(d, "CariId")), "a payment not yet invoiced");
        d = Call("GetListFolio", Login + "<WhereParameter>FOLYONO=900</WhereParameter>");
        // The element name GelirGrupAdı contains a dotless ı and must be written exactly that way
        // to match.
        Eq("2 BAR Yiyecek 355 35.5", Get(d, "Counter") + " " + Get(d, "Dept") + " " + Get(d, "GelirGrupAdı") + " " + Get(d, "TLTutar") + " " +
           Get(d, "DovizKuru"), "folio line");
        // The second folio line has no revenue group or invoice. Its group elements are missing
        // and its FatId and amounts are 0, so each joined list shows one value, or a trailing 0,
        // for it.
        Eq("YIY|Yiyecek|10 0|35.5 0|500 0", string.Join(" ", All(d, "GelirGrup")) + "|" + string.Join(" ", All(d, "GelirGrupAdı")) + "|" +
           string.Join(" ", All(d, "DovizTutar")) + "|" + string.Join(" ", All(d, "DovizKuru")) + "|" + string.Join(" ", All(d, "FatId")),
           "a folio line without revenue group or invoice");
    }

    static void ExchangeList()
    {
        XmlDocument d = Call("GetExchangeList", Login + "<WhereParameter>ADOVIZKODU='EURO'</WhereParameter>");
        // Checks the amounts given and received in the EURO exchange, together with its YETKILI
        // value.
        Eq("100 3550 Resepsiyon", Get(d, "ALINAN_DOVIZ_TUTAR") + " " + Get(d, "VERILEN_DOVIZ_TUTAR") + " " + Get(d, "YETKILI"), "exchange");
    }

    static void AccountingInvoices()
    {
        string cari = NewAccount("J16", "Muhasebe Cari", "CARI", "TL");
        string fatId = Get(Invoice(0, cari, "J16-1", 101), "Fatid");
        // Lists by account, so the new account J16's only invoice is expected.
        Eq("J16-1", Get(Call("getMuhFatList", Login + "<WhereParameter>CARIID=" + cari + "</WhereParameter>"), "FATNO").Trim(), "invoice");
        XmlDocument d = Call("getMuhFatDetayList", Login + "<FatId>" + fatId + "</FatId>");
        Eq("101 3 12.5 Satir 101", Get(d, "STOKID") + " " + Get(d, "ADET") + " " + Get(d, "BFIYAT") + " " + Get(d, "ACIKLAMA").Trim(), "line");
        // An unknown FatId gives 02 from this method, while list methods such as GetAccountByCode
        // give 99 when there are no rows.
        Eq("02", Err(Call("getMuhFatDetayList", Login + "<FatId>99999</FatId>")), "unknown invoice");
    }

    // ---- error paths ----

    static void LoginAndEmptyListErrors()
    {
        // A wrong password gives 01, both for plain arguments and for a login inside a request
        // object.
        Eq("01", Err(Call("GetSubeList", "<UserName>admin</UserName><UserPass>wrong</UserPass>")), "wrong password");
        Eq("01", Err(Call("SaveTransaction", "<SaveTransactionRQ><UserName>admin</UserName><UserPass>wrong</UserPass></SaveTransactionRQ>")), "request login");
        Eq("99", Err(Call("GetAccountByCode", Login + "<Code>NONE</Code>")), "empty list");
    }

    static void CardErrors()
    {
        // MUSTERI is not an accepted account type, and no ID is sent.
        Eq("02", Err(Call("CreateAccount", Login + "<Acc><Code>X</Code><AccName>X</AccName><AccType>MUSTERI</AccType><AccCurr>TL</AccCurr></Acc>")), "account type");
        // Each call differs from a valid item in one field only, so each code points to one check:
        // 03 currency, 04 revenue group, 05 item group, 06 type.
        Eq("03", Err(Call("saveItem", Item(0, "X", "X", "ICK", "YIY", "Mamul", "YEN"))), "currency");
        Eq("04", Err(Call("saveItem", Item(0, "X", "X", "ICK", "NONE", "Mamul", "TL"))), "revenue group");
        Eq("05", Err(Call("saveItem", Item(0, "X", "X", "NONE", "YIY", "Mamul", "TL"))), "item group");
        Eq("06", Err(Call("saveItem", Item(0, "X", "X", "ICK", "YIY", "Hizmet", "TL"))), "item type");
        // None of the refused saves left an item with code X.
        Eq("99", Err(Call("GetItemByCode", Login + "<Code>X</Code>")), "no item saved");
        string id = Get(Call("CreateItemGroup", Login + "<ItemGrp><ID>0</ID><Code>EG</Code><Name>G</Name><Type>URUN</Type></ItemGrp>"), "ItemGroupId");
        // Changing the new group's code to ICK, a code another group already has, is refused with
        // 03.
        Eq("03", Err(Call("CreateItemGroup", Login + "<ItemGrp><ID>" + id + "</ID><Code>ICK</Code><Name>G</Name><Type>URUN</Type></ItemGrp>")), "code clash");
    }

    static void TransactionErrors()
    {
        string id = NewAccount("ET", "Hata Cari", "CARI", "TL");
        // Each invalid request is refused before the valid T1 is saved. Sending T1 again then
        // gives 04.2, and cancelling T2, which was never saved, gives 04.05.
        Eq("03", Err(Transaction(0, id, "", 10, 0, Date(1, 1, 2026))), "empty Evrak No");
        Eq("04", Err(Transaction(0, id, "T1", 0, 0, Date(1, 1, 2026))), "neither debit nor credit");
        Eq("05", Err(Transaction(0, id, "T1", 10, 10, Date(1, 1, 2026))), "both debit and credit");
        Eq("0", Err(Transaction(0, id, "T1", 10, 0, Date(1, 1, 2026))), "saved");
        Eq("04.2", Err(Transaction(0, id, "T1", 10, 0, Date(1, 1, 2026))), "sent twice");
        Eq("04.05", Err(Transaction(1, id, "T2", 10, 0, Date(1, 1, 2026))), "nothing to cancel");
        Eq("06.01", Err(Call("CancelTransaction", Login + "<CariIslId>99999</CariIslId>")), "CancelTransaction of nothing");
    }

    static void InvoiceErrors()
    {
        string cari = NewAccount("EI", "Hata Fatura", "CARI", "TL");
        Eq("0", Err(Invoice(0, cari, "EI-1", 100)), "saved");
        Eq("04.2", Err(Invoice(0, cari, "EI-1", 100)), "sent twice");
        Eq("04.05", Err(Invoice(1, cari, "EI-2")), "nothing to cancel");
        // Stock 98765 does not exist, so the whole invoice is refused with 04.7, and the next
        // check shows that no FATURA row with that number remains.
        Eq("04.7", Err(Invoice(0, cari, "EI-3", 100, 98765)), "undefined stock card");
        Eq("0", Sql("SELECT COUNT(*) FROM FATURA WHERE FATNO LIKE 'EI-3%'"), "the invoice is gone");
        Eq("05.01", Err(Call("CancelInvoice", Login + "<Fatid>99999</Fatid>")), "CancelInvoice of nothing");
    }
}
