/*
 * Exercises the product pages against the test back-end: the recommended list, seeds, bundles,
 * commodities, the company card and the power user's customer list, plus the unit rules the pages
 * rely on. Each page test starts a PortalContext, opens or renders a page and drives its inputs.
 * It asserts on both the markup and the product items in GlobalData, to which the pages write
 * quantities, units and offers. The label test serves an encrypted, zipped PDF from the back-end
 * folder and puts a do-nothing script ahead of the system viewer, so the open can be checked by
 * the file it leaves in the temp folder.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using PRITENIX.DATA;
using PRITENIX.HUB;
using tech.pritenix.portal.Components.Pages;
using Xunit;

namespace Portal.Tests.Products;

public class ProductPagesTests(BackEnd backEnd) : IClassFixture<BackEnd>
{
    /// <summary>
    /// Five seconds for each wait; pages update asynchronously, so every check here goes through
    /// WaitForAssertion.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    [Fact]
    public async Task ProductPageListsPricesTakesQuantityChangesUnitOpensDetailAndSearches()
    {
        await using var ctx = await PortalContext.StartAsync(backEnd);
        var basket = ctx.Services.GetRequiredService<IPage_ObjednavkaPoptavkaNabidka_State>();
        var fungicid = ctx.P("10001");
        // Opened by URL so the page gets its query; two rows are expected for it.
        var page = ctx.Open<Page_T04_Doporucujeme>("doporucujeme/?bit=30");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tr.e-row").Count), Wait);
        Assert.Contains(180.50m.ToString("N2"), page.Find("tr.e-row").TextContent);   // the customer's price

        // Typing 3 sets the item's quantity and makes it the basket's single line.
        page.Find("#numericInput_10001 input").Change("3");
        page.WaitForAssertion(() => Assert.Equal((3, 1), (fungicid.OBJEDNAVKAPOPTAVKA_Objednat, basket.OBJEDNAVKAPOPTAVKA_Count)), Wait);
        // For example, with Cena 180.50 the row would show 541.50 formatted as N0.
        page.WaitForAssertion(() => Assert.Equal((3 * fungicid.Cena).ToString("N0"),   // the row's total follows its item
            page.Find("tr.e-row").QuerySelectorAll(".price-int").Last().TextContent.Trim()), Wait);

        // l → bal (pack of 5 l): 3 l become one pack, stored as 5 l.
        page.Find("tr.e-row .unit-cell").Click();
        page.FindAll(".unit-btn").Single(b => b.TextContent.Contains("bal")).Click();
        // The quantity is kept in the base unit, so 5 and not 1 pack is expected.
        page.WaitForAssertion(() => Assert.Equal(("bal", 5), (fungicid.SELECTED_Jednotka, fungicid.OBJEDNAVKAPOPTAVKA_Objednat)), Wait);
        page.WaitForAssertion(() => Assert.Contains(">bal<", page.Find("tr.e-row .unit-cell").InnerHtml), Wait);

        // Expanding the detail row brings up the label icons.
        page.Find("td.e-detailrowcollapse").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("img[alt=PDF]")), Wait);

        // The label: served encrypted (AES-256, key = SHA256 field) and zipped, opened from the temp folder.
        var label = fungicid.pdf.Single();
        (label.SHA256, label.MD5Content) = ServeEncrypted(Path.Combine(backEnd.Dir, "ETIKE_Stitek_01"), "%PDF-1.4 štítek"u8.ToArray());
        var viewer = Path.Combine(Directory.CreateTempSubdirectory("viewer").FullName, "xdg-open");   // the system's viewer: opens nothing here
        // The script holds only a shebang line and exits at once.
        File.WriteAllText(viewer, "#!/bin/sh\n");
        // Without the execute bit the shell could not run it; Windows has no Unix file modes.
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(viewer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Prepended so this directory is searched first; ':' is the Unix path separator.
        Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(viewer) + ":" + Environment.GetEnvironmentVariable("PATH"));
        page.Find("img[alt=PDF]").Click();
        var opened = Path.Combine(ctx.Services.GetRequiredService<PRITENIX.Paths.IPathsService>().getTempDirectory(), "dokument.pdf");
        // Reading back the plain text shows the blob was decrypted and unzipped before it was
        // written.
        page.WaitForAssertion(() => Assert.Equal("%PDF-1.4 štítek", File.ReadAllText(opened)), Wait);
        // While the viewer still holds that file, the next open writes a copy beside it.
        using (File.Open(opened, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            // The click sits inside the wait so it is retried until it succeeds.
            page.WaitForAssertion(() => page.Find("img[alt=PDF]").Click(), Wait);
            // Single: exactly one copy is expected beside the locked file.
            page.WaitForAssertion(() => Assert.Equal("%PDF-1.4 štítek", File.ReadAllText(Directory.GetFiles(Path.GetDirectoryName(opened), "dokument_*.pdf").Single())), Wait);
        }

        page.Find("input.e-textbox").Input("HNOJ 40003");   // every word, any case
        // Only Hnojivo C matches both words.
        page.WaitForAssertion(() => Assert.Equal("Hnojivo C", page.Find("tr.e-row .cell-two-rows__primary").TextContent.Trim()), Wait);
        Assert.Single(page.FindAll("tr.e-row"));
    }

    /// <summary>
    /// Zips the content as entry f, encrypts it with a fresh random key and IV, and writes the IV
    /// followed by the ciphertext. It returns the key as upper-case hex and the lower-case MD5 of
    /// the whole written blob.
    /// </summary>
    private static (string KeyHex, string Md5) ServeEncrypted(string path, byte[] content)
    {
        var zip = new MemoryStream();
        // leaveOpen keeps zip readable after the archive is disposed and has written its
        // directory.
        using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
        using (var entry = archive.CreateEntry("f").Open()) entry.Write(content);
        using var aes = System.Security.Cryptography.Aes.Create();
        byte[] data = [.. aes.IV, .. aes.EncryptCbc(zip.ToArray(), aes.IV)];
        File.WriteAllBytes(path, data);
        return (Convert.ToHexString(aes.Key), Convert.ToHexString(System.Security.Cryptography.MD5.HashData(data)).ToLowerInvariant());
    }

    [Fact]
    public async Task SeedsBundlesCommoditiesAndCompanyCard()
    {
        await using var ctx = await PortalContext.StartAsync(backEnd);
        var hnojivo = ctx.P("40003");
        hnojivo.BitFilterUnlimited[13] = hnojivo.BitFilterUnlimited[26] = true;   // a bundle (with Fungicid A) and a commodity

        var seeds = ctx.Open<Page_L6_Osiva>("osiva/");
        seeds.WaitForAssertion(() => Assert.Contains("Osivo B", seeds.Find("tr.e-row").TextContent), Wait);
        // Typing 4 for 80002 on the seeds page must reach that item's quantity.
        seeds.Find("#numericInput_80002 input").Change("4");
        seeds.WaitForAssertion(() => Assert.Equal(4, ctx.P("80002").OBJEDNAVKAPOPTAVKA_Objednat), Wait);

        var bundles = ctx.Render<Page_L3_Balicky>();
        bundles.WaitForAssertion(() => Assert.Contains("Fungicid A", bundles.Find("tr.e-row").TextContent), Wait);   // named by its components
        bundles.Find("td.e-detailrowcollapse").Click();
        bundles.WaitForAssertion(() => Assert.Contains("Fungicid A", bundles.Find(".detail-simple tr.e-row").TextContent), Wait);

        var commodities = ctx.Render<Page_L7_Komodity>();
        commodities.WaitForAssertion(() => Assert.Equal(10000m.ToString("N0"), commodities.Find("tr.e-row .price-int").TextContent.Trim()), Wait);   // purchase price 10 Kč/kg per t
        commodities.Find("tr.e-row button.fix-icon").Click();                     // "offer a price" opens the price box
        // The price box appears only after the click, so the change is retried; :not() skips the
        // quantity box 40003.
        commodities.WaitForAssertion(() => commodities.Find("tr.e-row .e-numeric:not(#numericInput_40003) input").Change("9"), Wait);
        commodities.Find("#numericInput_40003 input").Change("2");
        // The offered price and the offer quantity both land on the item.
        commodities.WaitForAssertion(() => Assert.Equal((9m, 2), (hnojivo.OBJEDNAVKAPOPTAVKA_nabizena_cena, hnojivo.OBJEDNAVKAPOPTAVKA_Nabidnout)), Wait);

        // Set in the settings before the render, which shows it.
        ctx.Gd.appSettingsJSON.OUTPUT_MDB_WelrovelCZech_Firma = "Welrovel Czech s.r.o.";
        Assert.Contains("Welrovel Czech s.r.o.", ctx.Render<Page_T12_WelrovelCZech>().Markup);
    }

    [Fact]
    public async Task PowerUserListsAndSearchesCustomers()
    {
        await using var ctx = await PortalContext.StartAsync(backEnd, AppUserMode.power_user);
        var page = ctx.Render<Page_T02_PowerUser>();
        // Reads every row's title in order.
        string[] Names() => page.FindAll("tr.e-row .entity-title").Select(e => e.TextContent).ToArray();
        page.WaitForAssertion(() => Assert.Equal(["Farma Dvůr", "Sad Jih"], Names()), Wait);
        // dvur, with no accent or capital, must still find Farma Dvůr.
        page.Find("#powerusersearchid").Input("dvur");
        page.WaitForAssertion(() => Assert.Equal(["Farma Dvůr"], Names()), Wait);
    }

    [Fact]
    public void UnitConversionAndRoundingRules()
    {
        // Expected values, traced: 50 / 20 = 2.5 packs; 2500 g / 1000 = 2.5 kg with no pack size;
        // 2 t = 2000 kg; 3 l rounds up to 1 pack of 5; 7 l rounds up to 2 packs = 10 l; 1500 g
        // rounds up to 2 kg; price 10 × 1000 per t and 200 × 5 per pack; l to kg leaves quantity
        // and price unchanged.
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
