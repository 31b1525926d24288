/*
 * Tests the portal's data layer against the BackEnd fixture: loading each mode's files into
 * GlobalData, the checks on the stored file list, unit and price arithmetic on products, keeping
 * the basket across a restart, and sending queued orders and inquiries through QueueHub. Each test
 * calls BackEnd.LoadAsync for a fully loaded GlobalData and then works on its products and page
 * state. Tests that restart the portal pass the same root folder twice, so the second provider
 * reads what the first one stored.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using PRITENIX;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;
using Xunit;

namespace Portal.Tests;

/// <summary>
/// One BackEnd serves every test in the class, so its static Received queue holds messages from
/// earlier tests too.
/// </summary>
public class DataLayerTests(BackEnd backEnd) : IClassFixture<BackEnd>
{
    /// <summary>
    /// Single also fails when a catalogue number appears twice, so every lookup also checks that
    /// duplicates were dropped.
    /// </summary>
    private static ProductItem P(GlobalData gd, string katalog) => gd.Products.Single(p => p.Katalog == katalog);

    [Theory]
    [InlineData(AppUserMode.basic_user)]
    [InlineData(AppUserMode.power_user)]
    [InlineData(AppUserMode.admin_user)]
    public async Task DataFilesOfEachModeLoadIntoGlobalData(AppUserMode mode)
    {
        // Each mode loads into its own fresh folder.
        var (_, gd) = await backEnd.LoadAsync(mode);

        // Products: the duplicate catalogue number is dropped, filter bits from the menu flags,
        // and each reference item has a bit of its own.
        Assert.Equal(["10001", "80002", "40003"], gd.Products.Select(p => p.Katalog));
        var fungicid = P(gd, "10001");
        Assert.Equal("101", fungicid.POHODA_ProductID);
        Assert.All(new[] { FILTER.Clear, FILTER.TITLE_SET_PROTECTION, FILTER.KNIHOVNA_1_MOJE_KATALOGY, FILTER.WIPO_neni_wipo },
            f => Assert.True(fungicid.BitFilterUnlimited[(int)f]));
        // 80002 lacks the bit that 10001 has, so the flag is set per product.
        Assert.False(P(gd, "80002").BitFilterUnlimited[(int)FILTER.WIPO_neni_wipo]);
        var refs = gd.UcinnaLatkaItems.Concat<BitItemBase>(gd.DrzitelPovoleniItems).Concat(gd.VyrobceItems)
            .Concat(gd.RozhodnutiItems).Concat(gd.FormaItems).Concat(gd.BiologickaFunkceItems).ToList();
        // No two reference items, across all six lists, share a bit position.
        Assert.Equal(refs.Count, refs.Select(r => r.BitPosition).Distinct().Count());
        Assert.Equal("Chemie a.s.", fungicid.VyrobceItem.Name);
        Assert.Equal("F", fungicid.BioFunkceText);
        Assert.True(fungicid.BitFilterUnlimited[gd.UcinnaLatkaItems[1].BitPosition]);
        // The producer bit at index 1 is set on 80002 and not on 10001, so each product carries
        // only its own producer's bit.
        Assert.False(fungicid.BitFilterUnlimited[gd.VyrobceItems[1].BitPosition]);
        Assert.True(P(gd, "80002").BitFilterUnlimited[gd.VyrobceItems[1].BitPosition]);
        // The single marking holds one use, while the product as a whole has two.
        Assert.Single(fungicid.OznaceniItems.Single().PouzitiItems);
        Assert.Equal(2, fungicid.PouzitiItems.Count);
        Assert.Equal("aa11", fungicid.pdf.Single().SHA256);
        // Same, not Equal: the component is the loaded product object itself, not a copy.
        Assert.Same(fungicid, P(gd, "40003").KomponentaItems.Single());
        Assert.Equal("Ochrana rostlin", gd._Page_OchranaRostlin_State.InfoRow1);

        // Admin has no active company and returns early; the other two modes go on to the company
        // checks below.
        switch (mode)
        {
            case AppUserMode.admin_user:
                Assert.Equal("OZ1", gd.PowerUsers.Single().POHODA_PowerUserID);
                Assert.Equal("C1", gd.COMPANIES_LIST.Single().COMPANY_KEY);
                // The admin price comes from the power-user product file; in company modes the
                // same product costs 180.50.
                Assert.Equal(200m, fungicid.MojeCena);
                return;
            case AppUserMode.power_user:
                Assert.True(gd.ACTIVE_PowerUserItem.IsOZ);
                Assert.Equal(["C1", "C2"], gd.COMPANIES_LIST.Select(c => c.COMPANY_KEY));
                break;
            default:
                Assert.Equal("U1", gd.ACTIVE_UserItem.USER_KEY);
                break;
        }
        // The company: its prices, orders, inquiries and invoices.
        var company = gd.ACTIVE_CompanyItem;
        Assert.Equal((501, "Farma Dvůr"), (company.POHODA_CUSTOMER_ID, company.Firma));
        Assert.Equal(180.50m, fungicid.MojeCena);
        // A raw bit index that is set on 10001 and clear on 80002 once company data is loaded.
        Assert.True(fungicid.BitFilterUnlimited[27]);
        Assert.False(P(gd, "80002").BitFilterUnlimited[27]);
        var order = company.Objednavky.Single();
        Assert.Equal(("OBJ-7", StavObjednavky_GLOBAL.OZ_Ceka_na_vyjadreni_Od_OZ, 4), (order.Cislo, order.StavObjednavky_GLOBAL, order.Radky.Single().Mnozstvi));
        var inquiry = company.Poptavky.Single();
        // A line price can be negative, here −20.
        Assert.Equal(("POP-8", StavPoptavky_GLOBAL.OZ_nova_ceka_na_vyjadreni, -20m), (inquiry.Cislo, inquiry.StavPoptavky_GLOBAL, inquiry.Radky.Single().OUTPUT_POHODA_PriceNoTax));
        Assert.Equal(("FV-9", 873.62m), (company.Faktury.Single().Cislo, company.Faktury.Single().CelkemsDPH));
    }

    [Fact]
    public async Task FileListCheckRejectsMissingFileWrongMd5AndInvalidList()
    {
        var (sp, gd) = await backEnd.LoadAsync(AppUserMode.basic_user);
        var sds = sp.GetRequiredService<PRITENIX.Service.SecureDataService>();
        var file = Path.Combine(sp.GetRequiredService<PRITENIX.Paths.IPathsService>().getAppDataDirectory(), "welrovel_forma_all.json");
        var list = await sds.LoadFileListAsync();
        // Maps an ERROR result to its message and any other result to "OK", so each check compares
        // one string.
        async Task<string> Check() => (await gd.CheckAndSetAppDataReadyAsync()) is { Result: ResultEnum__OK_Error.ERROR } r ? r.Message : "OK";

        Assert.Equal("OK", await Check());
        // Moved rather than deleted, so the same file can be put back.
        File.Move(file, file + ".x");
        Assert.Contains("Nemám soubor", await Check());
        File.Move(file + ".x", file);
        var bytes = File.ReadAllBytes(file);
        // One extra space keeps the JSON valid but changes the MD5, so only the hash check can
        // catch it.
        File.WriteAllBytes(file, [.. bytes, (byte)' ']);
        Assert.Contains("Neshoduje se MD5", await Check());
        File.WriteAllBytes(file, bytes);

        // new(list) copies the dictionary, so the original stays intact for the restore at the
        // end.
        await sds.SaveFileListAsync(new(list) { ["welrovel_forma_all.json"] = "ABC" });
        Assert.Contains("není platný", await Check());
        // A name with "../" is refused like the bad hash above.
        await sds.SaveFileListAsync(new(list) { ["../welrovel_forma_all.json"] = list["welrovel_forma_all.json"] });
        Assert.Contains("není platný", await Check());
        // Restores the list, so the old timestamp is the only fault left.
        await sds.SaveFileListAsync(list);
        await sds.UpdateTimestampAsync(DateTime.UtcNow.AddDays(-31));
        Assert.Contains("není platný", await Check());
        // An empty list gives a message of its own, distinct from the invalid-list one.
        await sds.SaveFileListAsync([]);
        Assert.Contains("Nemám seznam dat", await Check());
        // A data load that cannot get its files gives up with an error, so the caller can try again later.
        var load = await gd.InitializeAsync_GlobalData(false, 1, "company-info/").WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Equal((ResultEnum__OK_Error.ERROR, "Data aplikace nejsou připravena"), (load.Result, load.Message));
    }

    [Fact]
    public async Task ProductUnitAndQuantityRules()
    {
        var (sp, gd) = await backEnd.LoadAsync(AppUserMode.basic_user);
        var state = sp.GetRequiredService<IPage_ObjednavkaPoptavkaNabidka_State>();
        var (fungicid, osivo, hnojivo) = (P(gd, "10001"), P(gd, "80002"), P(gd, "40003"));

        // Units: base, default, the MDB alternative and the pack; "ks" products get no alternatives.
        Assert.Equal(["l", "kg", "bal"], fungicid.AlternativniJednotky);
        // The pack text uses a non-breaking space between 5 and "l".
        Assert.Equal(("l", 5m, ShowPackEnum.CountPerUnit, "Balení 5\u00A0l"), (fungicid.SELECTED_Jednotka, fungicid.PackToBase, fungicid.ShowPack, fungicid.GetText2()));
        Assert.Equal(["ks"], osivo.AlternativniJednotky);
        Assert.Equal(("ks", 1m, ShowPackEnum.None, WELROVEL_ProductGroup.LOG_B), (osivo.ZAKLADNI_Jednotka, osivo.ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI, osivo.ShowPack, osivo.LOGISTIK_Type));
        Assert.Equal(["kg", "t"], hnojivo.AlternativniJednotky);
        Assert.Equal(("t", ShowPackEnum.Text, "pytel 25 kg", WELROVEL_ProductGroup.LOG_C), (hnojivo.SELECTED_Jednotka, hnojivo.ShowPack, hnojivo.GetText2(), hnojivo.LOGISTIK_Type));

        // Quantities: basket bits, counts and totals; discount and requested price replace each other.
        fungicid.OBJEDNAVKAPOPTAVKA_Objednat = 3;
        Assert.True(fungicid.BitFilterUnlimited[29]);
        Assert.Equal((1, 541.5m, 58.5m), (state.OBJEDNAVKAPOPTAVKA_Count, state.OBJEDNAVKAPOPTAVKA_TotalPrice, state.OBJEDNAVKAPOPTAVKA_Total_Discount));
        fungicid.OBJEDNAVKAPOPTAVKA_pozadovana_sleva = 10;
        // 180 matches 10 % off 200, and 540 is 3 × 180.
        Assert.Equal((180m, 540m), (fungicid.OBJEDNAVKAPOPTAVKA_pozadovana_cena, state.OBJEDNAVKAPOPTAVKA_TotalPrice_demand));
        // Setting the requested price to 0 restores the product's own 180.50 and clears the
        // discount.
        fungicid.OBJEDNAVKAPOPTAVKA_pozadovana_cena = 0;
        Assert.Equal((180.5m, 0m), (fungicid.OBJEDNAVKAPOPTAVKA_pozadovana_cena, fungicid.OBJEDNAVKAPOPTAVKA_pozadovana_sleva));
        hnojivo.OBJEDNAVKAPOPTAVKA_Nabidnout = 2;
        // An offer price of 0 is replaced by 10, so the offer total is 2 × 10 = 20.
        hnojivo.OBJEDNAVKAPOPTAVKA_nabizena_cena = 0;
        Assert.Equal((true, 1, 20m, 10m), (hnojivo.BitFilterUnlimited[28], state.NABIDKA_CountNakup, state.NABIDKA_TotalPriceNakup, hnojivo.OBJEDNAVKAPOPTAVKA_nabizena_cena));
        // Setting the quantity back to 0 clears the basket bit and the count.
        fungicid.OBJEDNAVKAPOPTAVKA_Objednat = 0;
        Assert.Equal((false, 0), (fungicid.BitFilterUnlimited[29], state.OBJEDNAVKAPOPTAVKA_Count));
    }

    [Fact]
    public async Task BasketIsKeptInPreferencesAndRestored()
    {
        var root = Directory.CreateTempSubdirectory("portal-app").FullName;
        // Passing root keeps the folder, so the second LoadAsync reads what this portal stored.
        var (sp, gd) = await backEnd.LoadAsync(AppUserMode.basic_user, root);
        sp.GetRequiredService<IPage_ObjednavkaPoptavkaNabidka_State>().OBJEDNAVKAPOPTAVKA_USER_poznamka = "Dodat ráno";
        P(gd, "10001").OBJEDNAVKAPOPTAVKA_Objednat = 3;
        P(gd, "10001").OBJEDNAVKAPOPTAVKA_pozadovana_sleva = 10;
        P(gd, "40003").OBJEDNAVKAPOPTAVKA_Nabidnout = 2;
        P(gd, "40003").OBJEDNAVKAPOPTAVKA_nabizena_cena = 9;

        var (sp2, gd2) = await backEnd.LoadAsync(AppUserMode.basic_user, root);
        var state2 = sp2.GetRequiredService<IPage_ObjednavkaPoptavkaNabidka_State>();
        var (fungicid, hnojivo) = (P(gd2, "10001"), P(gd2, "40003"));
        // Only the quantity and discount need to come back; the requested price 180 is derived
        // from them again.
        Assert.Equal((3, 10m, 180m), (fungicid.OBJEDNAVKAPOPTAVKA_Objednat, fungicid.OBJEDNAVKAPOPTAVKA_pozadovana_sleva, fungicid.OBJEDNAVKAPOPTAVKA_pozadovana_cena));
        // The fertiliser allows an offer but not an inquiry.
        Assert.Equal((2, 9m, true, false), (hnojivo.OBJEDNAVKAPOPTAVKA_Nabidnout, hnojivo.OBJEDNAVKAPOPTAVKA_nabizena_cena,
            hnojivo.OBJEDNAVKAPOPTAVKA_povolit_nabidku, hnojivo.OBJEDNAVKAPOPTAVKA_povolit_poptavku));
        Assert.Equal(("Dodat ráno", 1, 1), (state2.OBJEDNAVKAPOPTAVKA_USER_poznamka, state2.OBJEDNAVKAPOPTAVKA_Count, state2.NABIDKA_CountNakup));

        sp2.GetRequiredService<StoreDataService>().ACTIVE_ORDER_Clear();
        // After clearing, the Preferences key "demand_state" no longer mentions the product.
        Assert.DoesNotContain("10001", Preferences.Get("demand_state", ""));
    }

    [Fact]
    public async Task QueuedOrderAndInquiryLeaveTheQueueWhenTheHubSaysSo()
    {
        var root = Directory.CreateTempSubdirectory("portal-app").FullName;
        var (sp, gd) = await backEnd.LoadAsync(AppUserMode.basic_user, root);
        var state = sp.GetRequiredService<IPage_ObjednavkaPoptavkaNabidka_State>();
        var store = sp.GetRequiredService<StoreDataService>();
        P(gd, "10001").OBJEDNAVKAPOPTAVKA_Objednat = 2;
        state.OBJEDNAVKAPOPTAVKA_USER_poznamka = nameof(OrderStatus.pohodaready);   // the test hub answers with this status
        await store.SaveOrderAsync(gd.GetActualOrderJSON_TOSEND().OkObject);
        state.OBJEDNAVKAPOPTAVKA_USER_poznamka = "";                                // … and HOTOVO here
        await store.SaveInquiryAsync(gd.GetActualOrderJSON_TOSEND().OkObject);

        // Disposing the provider ends this portal's hub client once both queues are empty.
        await using (sp)
        {
            var hubClient = sp.GetRequiredService<SignalRService>();
            await hubClient.CheckForPendingOrdersAsync();
            await hubClient.CheckForPendingInquiriesAsync();
            // The checks only set the flags; sending runs on its own, so the test polls until both
            // flags are false.
            Assert.True(gd.OrdersToSEND && gd.InquiriesToSEND);
            await BackEnd.Until(() => !(gd.OrdersToSEND || gd.InquiriesToSEND));
        }

        // The order answered with pohodaready stays queued with that status and the hub's document
        // number; the inquiry answered with HOTOVO is removed.
        var order = Assert.Single(await store.LoadAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(STOREDATA_DATATYPE.Orders));
        Assert.Equal(OrderStatus.pohodaready, order.OBJEDNAVKAPOPTAVKA_stav);
        Assert.StartsWith("D-", order.OBJEDNAVKAPOPTAVKA_pohodacislo);
        Assert.Empty(await store.LoadAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(STOREDATA_DATATYPE.Inquiries));

        // Filtering by installation id skips messages that earlier tests left in the static queue.
        var sent = BackEnd.Received.Where(m => m._GUID_Activation == gd.InstallationId).ToList();
        Assert.NotEqual(Guid.Empty, gd.InstallationId);
        Assert.Equal(2, sent.Count);
        // Both messages carry the company id as the string "501" and the quantity 2 of product
        // 10001.
        Assert.All(sent, m => Assert.Equal(("501", 2), (m.DATA.OBJEDNAVKAPOPTAVKA_ID_Firmy_POHODA, m.DATA.ProductDetails["10001"].OBJEDNAVKAPOPTAVKA_Objednat)));
        // The installation keeps its id across starts.
        Assert.Equal(gd.InstallationId, backEnd.Services(root).GetRequiredService<GlobalData>().InstallationId);
    }
}
