using Bunit;
using Microsoft.Extensions.DependencyInjection;
using PRITENIX.DATA;
using PRITENIX.HUB;
using tech.pritenix.portal.Components.Pages;
using Xunit;

namespace Portal.Tests.Products;

public class ProductPagesTests(BackEnd backEnd) : IClassFixture<BackEnd>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    [Fact]
    public async Task ProductPageListsPricesTakesQuantityChangesUnitOpensDetailAndSearches()
    {
        await using var ctx = await PortalContext.LoadAsync(backEnd);
        var basket = ctx.Services.GetRequiredService<IPage_ObjednavkaPoptavkaNabidka_State>();
        var fungicid = ctx.P("10001");
        var page = ctx.Open<Page_T04_Doporucujeme>("doporucujeme/?bit=30");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.e-row").Count), Wait);
        Assert.Contains(180.50m.ToString("N2"), page.Find("tr.e-row").TextContent);   // the customer's price

        page.Find("#numericInput_10001 input").Change("3");
        Assert.Equal((3, 1), (fungicid.OBJEDNAVKAPOPTAVKA_Objednat, basket.OBJEDNAVKAPOPTAVKA_Count));

        // l → bal (pack of 5 l): 3 l become one pack, stored as 5 l.
        page.Find("tr.e-row .unit-cell").Click();
        page.FindAll(".unit-btn").Single(b => b.TextContent.Contains("bal")).Click();
        Assert.Equal(("bal", 5), (fungicid.SELECTED_Jednotka, fungicid.OBJEDNAVKAPOPTAVKA_Objednat));
        page.WaitForAssertion(() => Assert.Contains(">bal<", page.Find("tr.e-row .unit-cell").InnerHtml), Wait);

        page.Find("td.e-detailrowcollapse").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("img[alt=PDF]")), Wait);

        page.Find("input.e-textbox").Input("HNOJ 40003");   // every word, any case
        page.WaitForAssertion(() => Assert.Equal("Hnojivo C", page.Find("tr.e-row .cell-two-rows__primary").TextContent.Trim()), Wait);
        Assert.Single(page.FindAll("tr.e-row"));
    }

    [Fact]
    public async Task SeedsBundlesAndCommodities()
    {
        await using var ctx = await PortalContext.LoadAsync(backEnd);
        var hnojivo = ctx.P("40003");
        hnojivo.BitFilterUnlimited[13] = hnojivo.BitFilterUnlimited[26] = true;   // a bundle (with Fungicid A) and a commodity

        var seeds = ctx.Open<Page_L6_Osiva>("osiva/");
        seeds.WaitForAssertion(() => Assert.Contains("Osivo B", seeds.Find("tr.e-row").TextContent), Wait);
        seeds.Find("#numericInput_80002 input").Change("4");
        Assert.Equal(4, ctx.P("80002").OBJEDNAVKAPOPTAVKA_Objednat);

        var bundles = ctx.Render<Page_L3_Balicky>();
        bundles.WaitForAssertion(() => Assert.Contains("Fungicid A", bundles.Find("tr.e-row").TextContent), Wait);   // named by its components
        bundles.Find("td.e-detailrowcollapse").Click();
        bundles.WaitForAssertion(() => Assert.Contains("Fungicid A", bundles.Find(".detail-simple tr.e-row").TextContent), Wait);

        var commodities = ctx.Render<Page_L7_Komodity>();
        commodities.WaitForAssertion(() => Assert.Equal(10000m.ToString("N0"), commodities.Find("tr.e-row .price-int").TextContent.Trim()), Wait);   // purchase price 10 Kč/kg per t
        commodities.Find("tr.e-row button.fix-icon").Click();                     // "offer a price" opens the price box
        commodities.WaitForAssertion(() => commodities.Find("tr.e-row .e-numeric:not(#numericInput_40003) input").Change("9"), Wait);
        commodities.Find("#numericInput_40003 input").Change("2");
        Assert.Equal((9m, 2), (hnojivo.OBJEDNAVKAPOPTAVKA_nabizena_cena, hnojivo.OBJEDNAVKAPOPTAVKA_Nabidnout));
    }

    [Fact]
    public async Task PowerUserListsAndSearchesCustomers()
    {
        await using var ctx = await PortalContext.LoadAsync(backEnd, AppUserMode.power_user);
        var page = ctx.Render<Page_T02_PowerUser>();
        string[] Names() => page.FindAll("tr.e-row .entity-title").Select(e => e.TextContent).ToArray();
        page.WaitForAssertion(() => Assert.Equal(["Farma Dvůr", "Sad Jih"], Names()), Wait);
        page.Find("#powerusersearchid").Input("dvur");
        page.WaitForAssertion(() => Assert.Equal(["Farma Dvůr"], Names()), Wait);
    }

    [Fact]
    public void UnitConversionAndRoundingRules()
    {
        Assert.Equal(2.5m, C.QtyInSelectedEx(50, "l", "bal", 20));          // 50 l in packs of 20 l
        Assert.Equal(2.5m, C.QtyInSelectedEx(2500, "g", "Kg.", null));
        Assert.Equal(7m, C.QtyInSelectedEx(7, "l", "kg", 5));               // no conversion: unchanged
        Assert.Equal(2000m, C.UnitsToBaseEx(2, "kg", "t", 0));
        Assert.Equal(1m, C.NextValidIntegerSelectedQty(3, "l", "bal", 5));  // 3 l → one whole pack
        Assert.Equal(10m, C.NextValidIntegerSelectedQty(7, "l", "l", 5));   // up to a whole number of packs
        Assert.Equal(2m, C.NextValidIntegerSelectedQty(1500, "g", "kg", 1000));
        Assert.Equal(10000m, C.PricePerSelectedEx(10, "kg", "t", null));    // price per kg → per t
        Assert.Equal(1000m, C.PricePerSelectedEx(200, "l", "bal", 5));
        Assert.Equal(200m, C.PricePerSelectedEx(200, "l", "kg", 5));
    }
}
