// Part of the stand-in back-end (see Program.cs): orders, inquiries, decisions and notes, stored in the
// company files in the JSON form the portal's loaders read (names in class F).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PRITENIX.HUB;

namespace HubServer;

/// <summary>JSON names of the portal's company/document classes (CompanyItemJSON, ObjednavkaItemJSON …).</summary>
static class F
{
    public const string CompanyKey = "OUTPUT_POHODA_COMPANY_KEY", CustomerId = "OUTPUT_POHODA_CUSTOMER_ID",
        Note = "OUTPUT_POHODA_IndiPodm", Orders = "OUTPUT_POHODA_Objednavky", Inquiries = "OUTPUT_POHODA_Poptavky",
        OrderId = "OUTPUT_POHODA_OBJEDNAVKA_ID", InquiryId = "OUTPUT_POHODA_POPTAVKA_ID", Number = "OUTPUT_POHODA_Cislo",
        OrderState = "StavObjednavky_GLOBAL", InquiryState = "StavPoptavky_GLOBAL", Created = "DatumVytvoreni",
        UserNote = "USER_Poznamka", UserDate = "USER_PozadovaneDatumSplatnosti", UserDecisionDate = "USER_DatumRozhodnutí",
        UserDecision = "USER_StavVyjadreni", OzText = "OZ_VyjadreniText", OzInternal = "OZ_VyjadreniInterniText",
        OzName = "OZ_Jmeno", OzDate = "OZ_DatumVyjadreni", OzDecision = "OZ_StavVyjadreni",
        LogText = "LOGISTIK_VyjadreniText", LogInternal = "LOGISTIK_VyjadreniInterniText", LogDate = "LOGISTIK_DatumVyjadreni",
        LogDecision = "LOGISTIK_StavVyjadreni", FromInquiry = "ORDER_PuvodniPoptavkaCislo", Total = "HodnotaSDPH", Rows = "Radky",
        PowerUserCompanies = "OUTPUT_POHODA_Companies", LastActivity = "OUTPUT_POHODA_DatumPosledniAktivity";
}

public partial class HubStore
{
    static string CompanyFile(string key) => $"welrovel_company_{key}.json";

    IEnumerable<(string Key, JObject Company)> Companies() =>
        Directory.GetFiles(_files, "welrovel_company_*.json").Order()
            .Select(f => JObject.Parse(File.ReadAllText(f)))
            .Select(c => ((string)c[F.CompanyKey]!, c));

    void WriteCompany(JObject company)
    {
        company[F.LastActivity] = DateTime.Now;
        File.WriteAllText(Path.Combine(_files, CompanyFile((string)company[F.CompanyKey]!)), company.ToString(Formatting.Indented));
        RebuildDerivedFiles();
    }

    /// <summary>The company to-do counters, and the user, power-user and admin files built from the accounts and companies.</summary>
    void RebuildDerivedFiles()
    {
        var companies = new Dictionary<string, JObject>();
        foreach (var (key, company) in Companies())
        {
            var before = company.ToString(Formatting.Indented);
            CountToDo(company);
            var after = company.ToString(Formatting.Indented);
            if (after != before) File.WriteAllText(Path.Combine(_files, CompanyFile(key)), after);
            companies[key] = company;
        }
        void Write(string name, JToken content) => File.WriteAllText(Path.Combine(_files, name), content.ToString(Formatting.Indented));
        JObject PowerUser(Account a, bool withCompanies)
        {
            var o = new JObject
            {
                ["OUTPUT_POHODA_PowerUserKey"] = a.Key, ["OUTPUT_POHODA_PowerUserID"] = a.PohodaId, ["OUTPUT_POHODA_Name"] = a.Name,
                ["OUTPUT_POHODA_Email"] = a.Email, ["OUTPUT_POHODA_IsOZ"] = a.IsOZ, ["OUTPUT_POHODA_IsLogistik_A"] = a.IsLogistik_A,
                ["OUTPUT_POHODA_IsLogistik_B"] = a.IsLogistik_B, ["OUTPUT_POHODA_IsLogistik_C"] = a.IsLogistik_C,
            };
            if (withCompanies) o[F.PowerUserCompanies] = new JArray(a.Companies.Where(companies.ContainsKey).Select(k => companies[k]));
            return o;
        }
        foreach (var a in _state.Accounts)
        {
            if (a.Level == ASINAccessLevel.basic_user)
                Write($"welrovel_user_{a.Key}.json", new JArray(a.Companies.Where(companies.ContainsKey).Select(k => companies[k])));
            if (a.Level == ASINAccessLevel.power_user)
                Write($"welrovel_poweruser_{a.Key}.json", PowerUser(a, true));
        }
        Write("welrovel_powerusers_admin.json", new JArray(_state.Accounts.Where(a => a.Level == ASINAccessLevel.power_user).Select(a => PowerUser(a, false))));
        Write("welrovel_users_admin.json", new JArray(companies.Values));
        File.Copy(Path.Combine(_files, "welrovel_produkty_all.json"), Path.Combine(_files, "welrovel_produkty_poweruser.json"), true);
    }

    /// <summary>The to-do counters and oldest dates the power users' company list sorts and marks by.</summary>
    static void CountToDo(JObject company)
    {
        var orders = company[F.Orders]?.OfType<JObject>().ToList() ?? new();
        var inquiries = company[F.Inquiries]?.OfType<JObject>().ToList() ?? new();
        void Mark(string count, string first, IEnumerable<JObject> waiting)
        {
            var list = waiting.ToList();
            company["OUTPUT_POHODA_" + count] = list.Count;
            company["OUTPUT_POHODA_" + first] = list.Count == 0 ? null : list.Min(d => (DateTime?)d[F.Created]);
        }
        bool State(JObject d, string key, string value) => (string?)d[key] == value;
        // Logistics group of a row by catalogue number, as ProductItem.GetProductGroupFromKatalog.
        bool Group(JObject d, string g) => d[F.Rows]!.Any(r => ((string?)r["Product_POHODA_Katalog"] ?? "") switch
            { var k when k.StartsWith("80") => "B", var k when k.StartsWith("40") => "C", _ => "A" } == g);
        var forLogistics = orders.Where(o => State(o, F.OrderState, "OZ_Potvrzena_CekaNaVyjadreniLOGISTIKA")).ToList();
        Mark("OBJ_OZ_TODO", "OBJ_OZ_FIRST", orders.Where(o => State(o, F.OrderState, "OZ_Ceka_na_vyjadreni_Od_OZ")));
        Mark("OBJ_LOGA_TODO", "OBJ_LA_FIRST", forLogistics.Where(o => Group(o, "A")));
        Mark("OBJ_LOGB_TODO", "OBJ_LB_FIRST", forLogistics.Where(o => Group(o, "B")));
        Mark("OBJ_LOGC_TODO", "OBJ_LC_FIRST", forLogistics.Where(o => Group(o, "C")));
        Mark("POP_OZ_TODO", "POP_OZ_FIRST", inquiries.Where(p => State(p, F.InquiryState, "OZ_nova_ceka_na_vyjadreni")));
        Mark("POP_ZAKAZNIK_TODO", "POP_ZAK_FIRST", inquiries.Where(p => State(p, F.InquiryState, "ZAK_ceka_na_rozhodnuti")));
    }

    (JObject Company, JObject Document)? FindDocument(string? id, bool order)
    {
        foreach (var (_, company) in Companies())
            if (company[order ? F.Orders : F.Inquiries] is JArray list
                && list.OfType<JObject>().FirstOrDefault(d => (string?)d[order ? F.OrderId : F.InquiryId] == id) is { } doc)
                return (company, doc);
        return null;
    }

    /// <summary>A queued order or inquiry becomes a document of its company; answered HOTOVO, so the client drops it from its queue.</summary>
    object Document(Account? account, DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference request, bool order)
    {
        var data = request.DATA;
        if (data == null) return Error("Chybí data dokladu.");
        var reference = request._GUID_ReferenceNumber != Guid.Empty ? request._GUID_ReferenceNumber : data.OBJEDNAVKAPOPTAVKA_reference;
        if (_state.Processed.TryGetValue(reference, out var done)) return Ok(done);
        var company = Companies().Select(c => c.Company).FirstOrDefault(c => (string?)c[F.CustomerId] == data.OBJEDNAVKAPOPTAVKA_ID_Firmy_POHODA);
        if (account == null ? order : company == null || !MayUse(account, (string)company[F.CompanyKey]!))
            return Error(account == null ? "Aplikace není aktivována" : "Neznámá firma.");
        string number = $"{(order ? "OBJ" : "POP")}{DateTime.Now:yy}{++_state.LastDocument:00000}";
        if (account == null)
            _state.PublicInquiries.Add(data); // a public user's inquiry (with his contact) has no company
        else
        {
            bool byStaff = account.Level >= ASINAccessLevel.power_user;
            var rows = new JArray((data.ProductDetails ?? new()).Select(p => Row(p.Key, p.Value)));
            var doc = new JObject
            {
                [order ? F.OrderId : F.InquiryId] = (100000 + _state.LastDocument).ToString(),
                [F.Number] = number,
                [F.Created] = data.OBJEDNAVKAPOPTAVKA_vytvoreno == default ? DateTime.Now : data.OBJEDNAVKAPOPTAVKA_vytvoreno,
                [F.UserNote] = data.OBJEDNAVKAPOPTAVKA_poznamka,
                [F.UserDate] = data.OBJEDNAVKAPOPTAVKA_pozadovaneDatum,
                [F.OzText] = data.OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ,
                [F.OzInternal] = data.OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ_Interni,
                [F.OzName] = data.OBJEDNAVKAPOPTAVKA_Jmeno_OZ ?? (byStaff ? account.Name : null),
                [F.OzDate] = data.OBJEDNAVKAPOPTAVKA_Datum_OZ,
                [F.Rows] = rows,
            };
            if (order)
            {
                doc[F.LogText] = data.OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK;
                doc[F.LogInternal] = data.OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK_Interni;
                doc[F.FromInquiry] = data.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo;
                // Customer's order waits for the sales rep; one placed by staff goes on to logistics;
                // one handed over by logistics is confirmed.
                doc[F.OrderState] = data.OBJEDNAVKAPOPTAVKA_stav == OrderStatus.newOrderLogistik ? "objednavka_potvrzena_logistikem"
                    : byStaff ? "OZ_Potvrzena_CekaNaVyjadreniLOGISTIKA" : "OZ_Ceka_na_vyjadreni_Od_OZ";
                var existing = company[F.Orders]?.OfType<JObject>().FirstOrDefault(o => (string?)o[F.Number] == data.OBJEDNAVKAPOPTAVKA_pohodacislo);
                if (data.OBJEDNAVKAPOPTAVKA_stav == OrderStatus.newOrderLogistik && existing != null)
                {   // logistics confirmed an existing order: it goes on, no new document
                    existing[F.OrderState] = "objednavka_potvrzena_logistikem";
                    number = (string)existing[F.Number]!;
                    doc = null;
                }
                var inquiry = company[F.Inquiries]?.OfType<JObject>().FirstOrDefault(p => (string?)p[F.Number] == data.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo);
                if (inquiry != null && doc != null) inquiry[F.InquiryState] = "ZAK_Objednano";
            }
            else
            {
                doc[F.Total] = Math.Round(rows.Sum(r => (decimal)r["OUTPUT_POHODA_PriceNoTax"]!) * 1.21m, 2);
                doc[F.InquiryState] = byStaff ? "ZAK_ceka_na_rozhodnuti" : "OZ_nova_ceka_na_vyjadreni";
            }
            if (doc != null)
            {
                if (company[order ? F.Orders : F.Inquiries] is not JArray list) company[order ? F.Orders : F.Inquiries] = list = new JArray();
                list.Insert(0, doc);
            }
            WriteCompany(company);
        }
        var result = new RESULT_UNIVERSAL_GUID_JSON { _GUID_ReferenceNumber = reference, Status = OrderStatus.HOTOVO, DocumentNumber = number };
        _state.Processed[reference] = result;
        SaveState();
        return Ok(result);
    }

    /// <summary>Offer rows (to offer, not to buy) carry a negative price, as the portal reads them.</summary>
    static JObject Row(string catalogue, OBJEDNAVKAPOPTAVKA_SEND_ProductDetails p)
    {
        bool buy = p.OBJEDNAVKAPOPTAVKA_Objednat > 0;
        int quantity = buy ? p.OBJEDNAVKAPOPTAVKA_Objednat : p.OBJEDNAVKAPOPTAVKA_Nabidnout;
        decimal price = buy ? p.OBJEDNAVKAPOPTAVKA_moje_cena ?? 0 : -(p.OBJEDNAVKAPOPTAVKA_nabizena_cena ?? p.OBJEDNAVKAPOPTAVKA_prodejni_moje_cena ?? 0);
        return new JObject
        {
            ["Product_POHODA_ID"] = p.OBJEDNAVKAPOPTAVKA_ID_Produktu_POHODA,
            ["Product_POHODA_Katalog"] = p.OBJEDNAVKAPOPTAVKA_KOD_Produktu_POHODA ?? catalogue,
            ["Text"] = p.OBJEDNAVKAPOPTAVKA_popis,
            ["Mnozstvi"] = quantity,
            ["Jednotka"] = p.OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZAKLADNI ?? p.OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZVOLENA,
            ["OUTPUT_POHODA_KcJedn"] = price,
            ["OUTPUT_POHODA_PriceNoTax"] = price * quantity,
            ["Polozka_Pozadovana_Cena"] = p.OBJEDNAVKAPOPTAVKA_pozadovana_cena,
            ["Polozka_Pozadovana_Sleva_Procenta"] = p.OBJEDNAVKAPOPTAVKA_pozadovana_sleva,
            ["Polozka_Poznamka_Zakaznik"] = p.OBJEDNAVKAPOPTAVKA_poznamka,
        };
    }

    /// <summary>A decision of the sales rep, logistics or customer moves the document to its next state.</summary>
    object Decide(Account account, bool order, object? decision)
    {
        if (decision == null) return Error("Chybí data rozhodnutí.");
        var d = JObject.FromObject(decision);
        string? id = (string?)d["a"];
        bool yes = (bool)d["b"]!;
        var found = FindDocument(id, order);
        if (found == null) return Error($"Doklad {id} nenalezen.");
        var (company, doc) = found.Value;
        if (!MayUse(account, (string)company[F.CompanyKey]!)) return Error("Doklad není dostupný.");
        if (decision is not POPTAVKA_SEND_Inquiry_Customer_State && account.Level < ASINAccessLevel.power_user)
            return Error("Rozhoduje jen obchodní zástupce nebo logistika.");
        switch (decision)
        {
            case POPTAVKA_SEND_Inquiry_OZ_State:
                Statement(doc, d, F.OzText, F.OzInternal, F.OzDate, F.OzName, "e");
                doc[F.OzDecision] = yes ? "schvaleno" : "odmitnuto";
                doc[F.InquiryState] = yes ? "ZAK_ceka_na_rozhodnuti" : "OZ_odmitnuta";
                break;
            case POPTAVKA_SEND_Inquiry_Customer_State:
                doc[F.UserDecisionDate] = d["c"];
                doc[F.UserDecision] = yes ? "posledni_stav_byla_schvalena" : "posledni_stav_byla_odmitnuta";
                doc[F.InquiryState] = yes ? "ZAK_prijata" : "ZAK_zrusena";
                break;
            case POPTAVKA_SEND_Order_OZ_State:
                Statement(doc, d, F.OzText, F.OzInternal, F.OzDate, F.OzName, "4");
                doc[F.OzDecision] = yes ? "schvaleno" : "zamitnuto";
                doc[F.OrderState] = yes ? "OZ_Potvrzena_CekaNaVyjadreniLOGISTIKA" : "OZ_Odmitnuta";
                break;
            case POPTAVKA_SEND_Order_LOGISTIK_State:
                if (!(account.IsLogistik_A || account.IsLogistik_B || account.IsLogistik_C || account.Level == ASINAccessLevel.admin_user))
                    return Error("Rozhoduje jen logistika.");
                Statement(doc, d, F.LogText, F.LogInternal, F.LogDate, null, null);
                doc[F.LogDecision] = yes ? "schvaleno" : "zamitnuto";
                doc[F.OrderState] = yes ? "objednavka_potvrzena_logistikem" : "objednavka_odmitnuta_logistikem";
                break;
        }
        WriteCompany(company);
        return Ok(new RESULT_UNIVERSAL_STATE_JSON { POHODA_ID = id, New_Status = yes });
    }

    static void Statement(JObject doc, JObject d, string text, string internalText, string date, string? name, string? nameKey)
    {
        doc[text] = d["d"];
        doc[internalText] = d["f"];
        doc[date] = d["c"];
        if (name != null) doc[name] = d[nameKey!];
    }

    object InternalNote(Account account, DATA_COMPANY_INTERNAL_NOTE_EDIT_DATA? note)
    {
        var company = Companies().Select(c => c.Company).FirstOrDefault(c => (string?)c[F.CustomerId] == note?.POHODA_ID_Firmy);
        if (company == null || account.Level < ASINAccessLevel.power_user || !MayUse(account, (string)company[F.CompanyKey]!))
            return Error("Firma není dostupná.");
        company[F.Note] = note!.CompanyInternalNote;
        WriteCompany(company);
        return Ok(new RESULT_UNIVERSAL_STATE_JSON { POHODA_ID = note.POHODA_ID_Firmy, New_Status = true });
    }
}
