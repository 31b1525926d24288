using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using PRITENIX.DATA;
using PRITENIX.HUB;
using tech.pritenix.portal.Components.Pages;
using Xunit;

namespace Portal.Tests.Orders;

/// <summary>
/// xUnit creates both fixtures once for the class and shares them among all its tests, so the
/// back-end's received messages can already hold sends from earlier tests; the filters on
/// installation and note below select the right one.
/// </summary>
public class OrdersPagesTests(BackEnd backEnd, HubStandIn hub) : IClassFixture<BackEnd>, IClassFixture<HubStandIn>
{
    [Fact]
    public async Task CustomerSendsBasketAsOrderThenAsInquiry()
    {
        // The basic user is the customer role; StartAsync loads the back-end's data for it before
        // any page renders.
        await using var p = await PortalContext.StartAsync(backEnd, AppUserMode.basic_user);
        var state = p.Services.GetRequiredService<IPage_ObjednavkaPoptavkaNabidka_State>();
        var product = p.Gd.Products.Single(x => x.Katalog == "10001");
        var nav = p.Services.GetRequiredService<NavigationManager>();

        // An offered price with decimals, typed in the program's culture: the number box hands over "." and shows the value back with it.
        CultureInfo.CurrentCulture = new("cs-CZ");
        // Putting 2 units of 40003 on offer makes the offer section appear; with an offered unit
        // price of 9.5 the expected total is 2 × 9.5 = 19.
        var hnojivo = p.P("40003");
        hnojivo.OBJEDNAVKAPOPTAVKA_Nabidnout = 2;
        var offer = p.Render<Page_T07_SouhrnObjednavkyPoptavkyNabidky>();
        PortalContext.Click(offer, "Nabídnout cenu");
        // The step of 0.01 singles out the price box among the number inputs.
        offer.WaitForElement("input[step='0.01']").Change("9.5");
        offer.WaitForAssertion(() => Assert.Equal(("9.5", 19m), (offer.Find("input[step='0.01']").GetAttribute("value"), state.NABIDKA_TotalPriceNakup_offer)));
        // Taken off offer again, so the order and inquiry sends below carry only product 10001.
        hnojivo.OBJEDNAVKAPOPTAVKA_Nabidnout = 0;

        // Runs the same flow twice, once for each document kind, pairing the button's label with
        // the route the page should end on.
        foreach (var (button, page) in new[] { ("OBJEDNAT", "/objednavky/"), ("POPTAT", "/poptavky/") })
        {
            // Quantity and requested discount are set again on each pass because a completed send
            // clears the basket, as asserted below.
            product.OBJEDNAVKAPOPTAVKA_Objednat = 2;
            product.OBJEDNAVKAPOPTAVKA_pozadovana_sleva = 10;
            // The note is the button label, so the matching back-end message can be told apart
            // from the other pass and from other tests.
            state.OBJEDNAVKAPOPTAVKA_USER_poznamka = button;
            var cut = p.Render<Page_T07_SouhrnObjednavkyPoptavkyNabidky>();
            cut.WaitForAssertion(() => Assert.Contains("10001", cut.Markup));
            // Ano confirms the send dialog; Click waits until that button is rendered.
            PortalContext.Click(cut, button);
            PortalContext.Click(cut, "Ano");

            // A successful send moves to the list of that document kind.
            cut.WaitForAssertion(() => Assert.EndsWith(page, nav.Uri));
            Assert.Equal((0, 0), (product.OBJEDNAVKAPOPTAVKA_Objednat, state.OBJEDNAVKAPOPTAVKA_List.Count));
            // The queued document reaches the back-end with the basket's lines and note.
            DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference sent = null;
            // The lambda assigns sent while it polls, so once Until returns it holds the first
            // received message with this installation and note.
            await BackEnd.Until(() => (sent = BackEnd.Received.FirstOrDefault(m => m._GUID_Activation == p.Gd.InstallationId && m.DATA.OBJEDNAVKAPOPTAVKA_poznamka == button)) != null);
            var line = sent.DATA.ProductDetails["10001"];
            // The company's Pohoda ID, quantity 2 and discount 10 must arrive exactly as they were
            // set on the basket line.
            Assert.Equal(("501", 2, 10m), (sent.DATA.OBJEDNAVKAPOPTAVKA_ID_Firmy_POHODA, line.OBJEDNAVKAPOPTAVKA_Objednat, line.OBJEDNAVKAPOPTAVKA_pozadovana_sleva));
        }
        // Both sends completed: the lists opened anew show no placeholder row ("Nová").
        await BackEnd.Until(() => !p.Gd.ObjednavkaVirtualExists && !p.Gd.PoptavkaVirtualExists);
        // OBJ-7 and POP-8 are the documents the back-end serves for this company; fresh renders
        // are made after both sends.
        var orders = p.Render<Page_T09_ObjednavkyPrehled>();
        var inquiries = p.Render<Page_T10_PoptavkyPrehled>();
        orders.WaitForAssertion(() => Assert.Contains("OBJ-7", orders.Markup));
        inquiries.WaitForAssertion(() => Assert.Contains("POP-8", inquiries.Markup));
        // Neither list may still show a placeholder row once the virtual documents are gone.
        Assert.DoesNotContain("Nová", orders.Markup + inquiries.Markup);
    }

    [Fact]
    public async Task CustomersRefreshListsTheOrderJustSent()
    {
        await using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        hub.Portal(ctx.Services, Directory.CreateTempSubdirectory("portal-app").FullName);
        var gd = ctx.Services.GetRequiredService<GlobalData>();
        var hubClient = ctx.Services.GetRequiredService<SignalRService>();
        // Activation needs the hub connection, which shows up as a connection ID.
        await BackEnd.Until(() => gd.MY_ConnectionID != null);
        await hubClient.ActivateClientAsync_ByCode("AGRO");
        // Both the key data and an active company must be in place before the basket can be
        // filled.
        await BackEnd.Until(() => gd.FULL_APP_READY_Keys_data && gd.ACTIVE_CompanyItem != null);
        // Ten units of 10001 plus a note make up the basket; the refreshed list is checked for
        // that note.
        gd.Products.Single(x => x.Katalog == "10001").OBJEDNAVKAPOPTAVKA_Objednat = 10;
        ctx.Services.GetRequiredService<IPage_ObjednavkaPoptavkaNabidka_State>().OBJEDNAVKAPOPTAVKA_USER_poznamka = "Herbex na jaro";
        var basket = ctx.Render<Page_T07_SouhrnObjednavkyPoptavkyNabidky>();
        PortalContext.Click(basket, "OBJEDNAT");
        PortalContext.Click(basket, "Ano");

        basket.WaitForAssertion(() => Assert.EndsWith("/objednavky/", ctx.Services.GetRequiredService<NavigationManager>().Uri));
        var orders = ctx.Render<Page_T09_ObjednavkyPrehled>();
        // OrdersToSEND drops once the queued order has gone out; only then is the hub's copy of
        // the order, with its copy button for 100001, expected.
        await BackEnd.Until(() => !gd.OrdersToSEND);
        orders.WaitForElement("#btn_copy_100001");
        // The refresh loads the list through the hub and brings in the note; the longer timeout
        // covers that round trip.
        orders.Find("#Button_Refresh").Click();
        orders.WaitForAssertion(() => Assert.Contains("Herbex na jaro", orders.Markup), TimeSpan.FromSeconds(30));

        // A send after the refresh (which loaded new product items): the list opened anew shows one placeholder row.
        var herbex = gd.Products.Single(x => x.Katalog == "10001");
        // herbex is looked up after the refresh, so the quantity lands on the item the page now
        // uses.
        herbex.OBJEDNAVKAPOPTAVKA_Objednat = 5;
        basket = ctx.Render<Page_T07_SouhrnObjednavkyPoptavkyNabidky>();
        PortalContext.Click(basket, "OBJEDNAT");
        PortalContext.Click(basket, "Ano");
        // A zero quantity shows the basket was cleared, which signals that the send was taken.
        basket.WaitForState(() => herbex.OBJEDNAVKAPOPTAVKA_Objednat == 0);
        var reopened = ctx.Render<Page_T09_ObjednavkyPrehled>();
        // Exactly one row may carry Nová: the order just queued, which the hub has not yet
        // answered.
        reopened.WaitForAssertion(() => Assert.Single(reopened.FindAll("tr.e-row"), r => r.TextContent.Contains("Nová")));
    }

    [Fact]
    public async Task SendingAnEmptyBasketGivesTheCodesAnswer()
    {
        // The power user starts with an empty basket; nothing is set on any product.
        await using var p = await PortalContext.StartAsync(backEnd, AppUserMode.power_user);
        var cut = p.Render<Page_T07_SouhrnObjednavkyPoptavkyNabidky>();
        // REALIZOVAT leads through a confirmation and then a send dialog before anything is sent.
        PortalContext.Click(cut, "REALIZOVAT");
        PortalContext.Click(cut, "Ano");
        PortalContext.Click(cut, "Odeslat");
        cut.WaitForAssertion(() => Assert.Contains("CHYBA: Nepovedlo se odeslat objednávku", p.Toasts));
        // The failed send must leave no order stored locally; through ?? [] a null load counts as
        // empty.
        Assert.Empty(await p.Services.GetRequiredService<StoreDataService>().LoadAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(STOREDATA_DATATYPE.Orders) ?? []);
    }

    [Fact]
    public async Task SalesRepApprovesOrderAndRejectsInquiryWithComment()
    {
        // decisionsHub points the connection at the /decisions path, whose calls DecisionHub
        // records; StartAsync waits up to 100 × 100 ms for the connection.
        await using var p = await PortalContext.StartAsync(backEnd, AppUserMode.power_user, decisionsHub: true);
        var orders = p.Render<Page_T09_ObjednavkyPrehled>();
        // 7 and 8 in the button ids are the order and inquiry IDs the back-end serves.
        orders.WaitForElement("#btn_oz_ok_7").Click();
        PortalContext.Click(orders, "Ano");
        // Approval asks for a comment only after Ano, so the textarea is waited for.
        orders.WaitForElement("textarea").Input("Dodáme do týdne.");
        PortalContext.Click(orders, "Odeslat");
        var order = p.Gd.ACTIVE_CompanyItem.Objednavky.Single();
        orders.WaitForAssertion(() => Assert.Equal(StavObjednavky_GLOBAL.objednavka_potvrzena_poptavkujicim, order.StavObjednavky_GLOBAL));
        Assert.Equal("Dodáme do týdne.", order.OZ_VyjadreniText);

        var inquiries = p.Render<Page_T10_PoptavkyPrehled>();
        // Rejection opens the comment box directly, with no Ano step.
        inquiries.WaitForElement("#btn_oz_odmitnout_8").Click();
        inquiries.WaitForElement("textarea").Input("Cena neodpovídá.");
        PortalContext.Click(inquiries, "Odeslat");
        var inquiry = p.Gd.ACTIVE_CompanyItem.Poptavky.Single();
        inquiries.WaitForAssertion(() =>
        {
            Assert.Equal(StavPoptavky_GLOBAL.OZ_odmitnuta, inquiry.StavPoptavky_GLOBAL);
            Assert.Contains("Odmítnuto", inquiries.Find(".welrovel-badge").TextContent);
        });

        // Only this installation's records count, because the hub records calls from every context
        // connected to it.
        var mine = DecisionHub.Received.Where(r => (string)r.Data["_GUID_Activation"] == p.Gd.InstallationId.ToString()).ToList();
        var approval = mine.Single(r => r.Type == HubMethodType.FROM_CLIENT__FOR_HUB__Order_OZ_State).Data.ToObject<DATA_OBJEDNAVKAPOPTAVKA_SEND_Order_OZ_State>().DATA;
        // Approval goes out with Confirmed true; the rejection below goes out with false; each
        // carries its ID and the typed comment.
        Assert.Equal(("7", true, "Dodáme do týdne."), (approval.OBJEDNAVKAPOPTAVKA_POHODA_ID, approval.OBJEDNAVKAPOPTAVKA_Confirmed, approval.OBJEDNAVKAPOPTAVKA_Vyjadreni));
        var rejection = mine.Single(r => r.Type == HubMethodType.FROM_CLIENT__FOR_HUB__Inquiry_OZ_State).Data.ToObject<DATA_OBJEDNAVKAPOPTAVKA_SEND_Inquiry_OZ_State>().DATA;
        Assert.Equal(("8", false, "Cena neodpovídá."), (rejection.OBJEDNAVKAPOPTAVKA_POHODA_ID, rejection.OBJEDNAVKAPOPTAVKA_Confirmed, rejection.OBJEDNAVKAPOPTAVKA_Vyjadreni));
    }

    [Fact]
    public async Task ButtonsFollowRoleAndState()
    {
        // Each state change below is followed by a new render, so the buttons are worked out from
        // the changed state.
        await using var rep = await PortalContext.StartAsync(backEnd, AppUserMode.power_user, decisionsHub: true);
        var order = rep.Gd.ACTIVE_CompanyItem.Objednavky.Single();
        var cut = rep.Render<Page_T09_ObjednavkyPrehled>();
        // While the order waits for the sales rep, only the rep's approve button shows and not the
        // logistics one.
        cut.WaitForElement("#btn_oz_ok_7");
        Assert.Empty(cut.FindAll("#btn_log_ok_7"));
        // Moving the order on to logistics and giving the user the logistics flag swaps which
        // button appears.
        order.StavObjednavky_GLOBAL = StavObjednavky_GLOBAL.OZ_Potvrzena_CekaNaVyjadreniLOGISTIKA;
        rep.Gd.ACTIVE_PowerUserItem.IsLogistik_A = true;
        cut = rep.Render<Page_T09_ObjednavkyPrehled>();
        cut.WaitForElement("#btn_log_ok_7");
        Assert.Empty(cut.FindAll("#btn_oz_ok_7"));
        // Offline, the inquiry list shows the connect prompt and hides the approve button.
        rep.Gd.IsConnectedToHub = false;
        var inquiries = rep.Render<Page_T10_PoptavkyPrehled>();
        inquiries.WaitForAssertion(() => Assert.Contains("PŘIPOJTE SE K INTERNETU!", inquiries.Markup));
        Assert.Empty(inquiries.FindAll("#btn_oz_schvalit_8"));

        // A second context, for a customer; both contexts are disposed when the method ends.
        await using var customer = await PortalContext.StartAsync(backEnd, AppUserMode.basic_user, decisionsHub: true);
        var inquiry = customer.Gd.ACTIVE_CompanyItem.Poptavky.Single();
        cut = customer.Render<Page_T09_ObjednavkyPrehled>();
        cut.WaitForElement("#btn_copy_7");
        Assert.Empty(cut.FindAll("#btn_oz_ok_7"));
        inquiries = customer.Render<Page_T10_PoptavkyPrehled>();
        inquiries.WaitForElement("#Button_COPY");
        // While the inquiry waits for the sales rep, a customer gets copy buttons but neither
        // approve button.
        Assert.Empty(inquiries.FindAll("#Button_ZAKAZNIK_SCHVALENA, #btn_oz_schvalit_8"));
        // Once the inquiry waits for the customer's decision, the customer's approve button
        // appears.
        inquiry.StavPoptavky_GLOBAL = StavPoptavky_GLOBAL.ZAK_ceka_na_rozhodnuti;
        inquiries = customer.Render<Page_T10_PoptavkyPrehled>();
        inquiries.WaitForElement("#Button_ZAKAZNIK_SCHVALENA");
    }

    /// <summary>
    /// Each row pairs a state, whether the viewer is a sales rep, and the user mode with the
    /// expected badge text; the first two rows show the same state reading differently by role.
    /// </summary>
    [Theory]
    [InlineData(StavPoptavky_GLOBAL.OZ_nova_ceka_na_vyjadreni, true, AppUserMode.power_user, "K vyjádření")]
    [InlineData(StavPoptavky_GLOBAL.OZ_nova_ceka_na_vyjadreni, false, AppUserMode.basic_user, "Bez vyjádření")]
    [InlineData(StavPoptavky_GLOBAL.ZAK_ceka_na_rozhodnuti, false, AppUserMode.basic_user, "K vyjádření")]
    [InlineData(StavPoptavky_GLOBAL.OZ_odmitnuta, true, AppUserMode.power_user, "Odmítnuto")]
    [InlineData(StavPoptavky_GLOBAL.ZAK_prijata, false, AppUserMode.basic_user, "Objednáno")]
    [InlineData(StavPoptavky_GLOBAL.ZAK_zrusena, false, AppUserMode.basic_user, "Odmítnuto")]
    public void InquiryBadgeReadsEveryStateSpelling(StavPoptavky_GLOBAL stav, bool isOz, AppUserMode mode, string text)
    {
        // The badge is rendered on its own, without portal services, so its three parameters are
        // all it needs.
        using var ctx = new BunitContext();
        var badge = ctx.Render<COMPONENT_Poptavky_StatusBadge>(ps => ps.Add(b => b.Stav, stav).Add(b => b.IsOZ, isOz).Add(b => b.Mode, mode));
        Assert.Equal(text, badge.Find(".badge-text").TextContent);
    }

    /// <summary>
    /// The one PDF used in every blob kind; its content starts with a %PDF header.
    /// </summary>
    private static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4 test invoice");
    /// <summary>
    /// 64 hex digits, which Convert.FromHexString turns into a 32-byte AES key.
    /// </summary>
    private static readonly string Key = new('a', 64);

    private static byte[] Zip(byte[] content)
    {
        using var ms = new MemoryStream();
        // The archive is disposed before ToArray so its directory is written; MemoryStream.ToArray
        // still works after the archive has closed the stream.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
        using (var entry = zip.CreateEntry("f.pdf").Open()) entry.Write(content);
        return ms.ToArray();
    }

    private static byte[] Encrypt(byte[] plain)
    {
        using var aes = Aes.Create();
        aes.Key = Convert.FromHexString(Key);
        // The same 16 bytes used as the IV are put in front of the CBC ciphertext, giving an
        // IV-then-ciphertext layout; EncryptCbc pads with PKCS7 by default.
        return [.. new byte[16], .. aes.EncryptCbc(plain, new byte[16])];
    }

    /// <summary>
    /// The first four kinds must reach the preview; the other three must fail with the error text
    /// given.
    /// </summary>
    [Theory]
    [InlineData("pdf", null)]
    [InlineData("zip", null)]
    [InlineData("base64", null)]
    [InlineData("encrypted", null)]
    [InlineData("json", "Server vrátil HTML/JSON místo souboru.")]
    [InlineData("short", "Neznámý formát stažených dat.")]
    [InlineData("badkey", "Klíč není platný hex.")]
    public async Task InvoicesListTotalsAndPreviewThePdfByItsBlobKind(string kind, string error)
    {
        await using var p = await PortalContext.StartAsync(backEnd, AppUserMode.basic_user);
        // badkey falls to the default arm, so it is an encrypted zip as well and only its key
        // differs.
        var blob = kind switch
        {
            "pdf" => Pdf,
            "zip" => Zip(Pdf),
            "base64" => Encoding.ASCII.GetBytes(Convert.ToBase64String(Zip(Pdf))),
            "json" => Encoding.ASCII.GetBytes("{\"error\":1}"),
            "short" => new byte[20],
            _ => Encrypt(Zip(Pdf)),
        };
        // The blob is stored in the back-end folder as INV plus the kind, while the invoice names
        // INV{kind}_0.pdf.
        File.WriteAllBytes(Path.Combine(backEnd.Dir, "INV" + kind), blob);
        var invoice = p.Gd.ACTIVE_CompanyItem.Faktury.Single();
        (invoice.PDF_File, invoice.PDF_Key) = ($"INV{kind}_0.pdf", kind == "badkey" ? "zz" : Key);
        // The decrypt module is mocked to return the zipped PDF for any arguments, so the
        // encrypted case does not rest on a real decryption in the browser.
        p.JSInterop.SetupModule("./scripts/crypto.js?v=2").Setup<IJSStreamReference>("decryptAesCbcPkcs7ToBlob", _ => true).SetResult(new Decrypted(Zip(Pdf)));
        var viewer = p.JSInterop.SetupModule("./scripts/pdf-renderer.js");
        // A call to renderPdfFromStream is the sign that the preview was reached.
        viewer.SetupVoid("renderPdfFromStream", _ => true).SetVoidResult();

        var cut = p.Render<Page_T08_FakturyPrehled>();
        cut.WaitForAssertion(() => Assert.Contains("FV-9", cut.Markup));
        // (?s) lets . cross the line breaks between the total's label and its amount.
        Assert.Matches(@"(?s)Celkem s DPH:.*873", cut.Markup);
        PortalContext.Click(cut, "PDF");
        if (error == null)
            cut.WaitForAssertion(() => viewer.VerifyInvoke("renderPdfFromStream"));
        else
            cut.WaitForAssertion(() => Assert.Contains("Chyba: " + error, p.Toasts));
    }

    [Fact]
    public async Task InvoicesOfTheLoggedOutCompanyAreNotListedAgain()
    {
        await using var p = await PortalContext.StartAsync(backEnd, AppUserMode.basic_user);
        var cut = p.Render<Page_T08_FakturyPrehled>();
        cut.WaitForAssertion(() => Assert.Contains("FV-9", cut.Markup));

        // The logout: the hub's answer makes the installation public, then the activation data is reset.
        await p.Services.GetRequiredService<PRITENIX.Service.SecureDataService>().UpdateAppModeAsync(AppUserMode.public_user);
        // The activation data are reset after the mode change, in the same order as at logout.
        await p.Gd.ResetActivationData("activate/");
        cut = p.Render<Page_T08_FakturyPrehled>();
        // grid-wrapper shows the list has rendered, so the absence of FV-9 means an empty list and
        // not an unfinished render.
        cut.WaitForAssertion(() => Assert.Contains("grid-wrapper", cut.Markup));
        Assert.DoesNotContain("FV-9", cut.Markup);
    }

    /// <summary>What the browser module hands back: the decrypted bytes as a stream.</summary>
    private sealed class Decrypted(byte[] bytes) : IJSStreamReference
    {
        public long Length => bytes.Length;
        /// <summary>
        /// Each call returns a new stream at position 0 over the same bytes; the size limit and the
        /// cancellation token are ignored.
        /// </summary>
        public ValueTask<Stream> OpenReadStreamAsync(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => new(new MemoryStream(bytes));
        /// <summary>
        /// There is nothing to release.
        /// </summary>
        public ValueTask DisposeAsync() => default;
    }
}
