/*
 * Handles the actions of the order, inquiry and offer summary page. User buttons first clear the
 * reviewer remarks and original-number links in the injected page state, then hand off to
 * SendOrder or SendInquiry; power-user buttons send without clearing them. After a modified offer
 * is sent successfully, the original inquiry is found by number in the shared GlobalData list and
 * marked OZ_Odmitnuta through a SignalR call. During that call the item is held in the processing
 * state, and it is restored if the call fails. The rest of the file supports the product grids
 * with unit choices and labels, whole-unit quantities, number formatting and redraws after a unit
 * changes.
 */
using PRITENIX;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;
using PRITENIX.Service;
using Syncfusion.Blazor.Grids;
using Microsoft.AspNetCore.Components;
using System.Globalization;


namespace tech.pritenix.portal.Components.Pages
{
    [Route("/objednavka")]
    public partial class Page_T07_SouhrnObjednavkyPoptavkyNabidky : ProductFunctionsComponentWithUnitChange
    {
       
        
        /// <summary>
        /// ACTIVEORDER_Clear delegates to this service.
        /// </summary>
        [Inject]
        private StoreDataService _storeDataService { get; set; }

        [Inject]
        private ToastService _toastService { get; set; }

        /// <summary>
        /// Carries the OZ and LOGISTIK state changes to the server; each call returns a result
        /// whose Result is compared with OK.
        /// </summary>
        [Inject]
        private SignalRService _signalRService { get; set; }

        /// <summary>
        /// The rejection methods use this to find the original inquiry or order by number, and to
        /// read the active power user's id.
        /// </summary>
        [Inject]
        private GlobalData _globalData { get; set; }


      

        /// <summary>
        /// Holds the OBJEDNAVKAPOPTAVKA_ fields that the user actions clear and that the modify
        /// action reads the original inquiry number from.
        /// </summary>
        [Inject]
        private IPage_ObjednavkaPoptavkaNabidka_State _PageState { get; set; }



        [Inject]
        private NavigationManager Navigation { get; set; }
        


        private bool IsLoading { get; set; } = true;




        // Dialog pro POWERUSER poznámky
        private string POWERUSER_DialogHeader = "Poznámka";
        private string POWERUSER_DialogText = "Poznámka";
        private string POWERUSER_DialogPlaceholder = "Zadejte poznámku";
        /// <summary>
        /// The note dialog keeps two texts, a visible comment and an internal one; both start
        /// empty.
        /// </summary>
        private string POWERUSER_DialogComment { get; set; } = string.Empty;
        private string POWERUSER_DialogCommentInternal { get; set; } = string.Empty;
        private string confirmationMessage = string.Empty;


        // Dialog pro editaci poznámek
        private string NoteDialogHeader = "Poznámka";
        private string NoteDialogPlaceholder = "Zadejte poznámku";
        private string EditingNote { get; set; } = string.Empty;

        /// <summary>
        /// Wipes every OZ and LOGISTIK remark, the OZ date and name, and both original numbers
        /// before SendOrder, so a plain user's order is sent without whatever reviewer data or
        /// earlier reference the page state still held.
        /// </summary>
        private async Task On_SEND_USER_OBJEDNAT()
        {
           
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_datumOZ = null;
            _PageState.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;


            await SendOrder();
           
        }

       
        /// <summary>
        /// Same clearing as the order action, then sends an inquiry with no contact data (null).
        /// </summary>
        private async Task On_SEND_USER_POPTAT()
        {

            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_datumOZ = null;
            _PageState.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = string.Empty;
            _PageState.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;



            await SendInquiry(null);           
        }

        /// <summary>
        /// Unlike the user action, this leaves the remarks and original numbers in the page state
        /// untouched before SendOrder.
        /// </summary>
        private async void On_SEND_POWERUSER_REALIZOVAT()
        {
            await SendOrder();
        }




        /// <summary>
        /// Sends with the page state as is, so any remarks or original numbers held there are not
        /// cleared first.
        /// </summary>
        private async void On_SEND_POWERUSER_NABIDNOUT()
        {
            await SendInquiry(null);
        }

        /// <summary>
        /// Takes the original inquiry number before sending, so the number used for the rejection
        /// is the one present when the button was pressed. The original is marked rejected only
        /// when the send returns OK; on failure a toast is shown and the original is left
        /// unchanged.
        /// </summary>
        private async void On_SEND_POWERUSER_OZ_MODIFIKOVAT_POPTAVKU()
        {
            string puvodniCislo = _PageState.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo;

            // Odeslat nabídku s modifikovanými položkami
            var result = await SendInquiry(null);
            if (result.Result == ResultEnum__OK_Error.OK)
            {
                // Úspěšně odeslána nabídka, nastav původní poptávku na OZ_Odmitnuta
                await NASTAV_OZ_POPTAVKA_ODMITNUTA(puvodniCislo);
            }
            else
            {
                _toastService.ShowToast("CHYBA", "Nepovedlo se odeslat objednávku");
            }
        }
        /// <summary>
        /// Marks the inquiry whose Cislo matches as OZ_Odmitnuta. If the state or list is null, or
        /// no number matches, the method does nothing. The alternative-proposal flag is always sent
        /// as false, and the internal remark is always empty.
        /// </summary>
        private async Task NASTAV_OZ_POPTAVKA_ODMITNUTA(string sPuvodniCisloPoptavky)
        {
            string sLOCAL_OZVyjadreni = "odeslána modifikovaná nabídka";
            string sLOCAL_OZVyjadreniInterni = string.Empty;
            bool bLOCAL_NavrhAlternativa = false;

            // Najdi poptávku podle čísla
            var nalezenaPoptavka = _globalData._Page_Poptavky_State?.LIST_Items?
                .FirstOrDefault(p => p.Cislo == sPuvodniCisloPoptavky);

            if (nalezenaPoptavka != null)
            {
                // Saved so that the failure branch can roll back the processing state set below.
                var PuvodniStav = nalezenaPoptavka.StavPoptavky_GLOBAL;
                string sLOCAL_PoptavkaID = nalezenaPoptavka.POHODA_POPTAVKA_ID;

                // Nastav stav na processing
                nalezenaPoptavka.StavPoptavky_GLOBAL = StavPoptavky_GLOBAL.processing;

                // Falls back to an empty id when there is no global data or no active power user.
                string sUserID = _globalData?.ACTIVE_PowerUserItem?.POHODA_PowerUserID ?? "";
                var result = await _signalRService.SEND_FROM_CLIENT__FOR_SERVER_INQUIRY_OZ_STATE(
                    sLOCAL_PoptavkaID,
                    bLOCAL_NavrhAlternativa,
                    sLOCAL_OZVyjadreni,
                    sUserID,
                    sLOCAL_OZVyjadreniInterni
                );

                // Local fields change only after the server confirms, so the list never shows a
                // rejection that the server did not accept.
                if (result.Result == ResultEnum__OK_Error.OK)
                {
                    // Aktualizuj položku v lokální kolekci
                    nalezenaPoptavka.OZ_VyjadreniText = sLOCAL_OZVyjadreni;
                    nalezenaPoptavka.OZ_VyjadreniInterniText = sLOCAL_OZVyjadreniInterni;
                    nalezenaPoptavka.OZ_DatumVyjadreni = DateTime.Now;
                    nalezenaPoptavka.StavPoptavky_GLOBAL = StavPoptavky_GLOBAL.OZ_Odmitnuta;
                    nalezenaPoptavka.OZ_StavVyjadreni = OZ_Stav.Zamitnuta;
                }
                else
                {
                    // Chyba při schvalování - vrátit stav zpět
                    nalezenaPoptavka.StavPoptavky_GLOBAL = PuvodniStav;
                    _toastService.ShowToast("NELZE POTVRDIT", result.Message);
                }
            }
        }
        /// <summary>
        /// Same flow as the inquiry variant, but for orders through the ORDER_OZ_STATE call. Here
        /// _Page_Objednavky_State is dereferenced without a null check, so only a null LIST_Items
        /// leads to the silent no-op.
        /// </summary>
        private async Task NASTAV_OZ_OBJEDNAVKA_ODMITNUTA(string sPuvodniCisloObjednavky)
        {
            string sLOCAL_OZVyjadreni = "vytvořena modifikovaná objednávka";
            string sLOCAL_OZVyjadreni_interni = string.Empty;
            bool bLOCAL_NavrhAlternativa = false;

            // Najdi objednávku podle čísla
            var nalezenaObjednavka = _globalData._Page_Objednavky_State.LIST_Items?
                .FirstOrDefault(p => p.Cislo == sPuvodniCisloObjednavky);

            if (nalezenaObjednavka != null)
            {
                var PuvodniStav = nalezenaObjednavka.StavObjednavky_GLOBAL;
                string sLOCAL_ObjedavkaID = nalezenaObjednavka.POHODA_OBJEDNAVKA_ID;

                // Nastav stav na processing
                nalezenaObjednavka.StavObjednavky_GLOBAL = StavObjednavky_GLOBAL.processing;

                string sUserID = _globalData?.ACTIVE_PowerUserItem?.POHODA_PowerUserID ?? "";
                var result = await _signalRService.SEND_FROM_CLIENT__FOR_SERVER_ORDER_OZ_STATE(
                    sLOCAL_ObjedavkaID,
                    bLOCAL_NavrhAlternativa,
                    sLOCAL_OZVyjadreni,
                    sUserID,
                    sLOCAL_OZVyjadreni_interni
                );

                if (result.Result == ResultEnum__OK_Error.OK)
                {
                    // Aktualizuj položku v lokální kolekci
                    nalezenaObjednavka.OZ_VyjadreniText = sLOCAL_OZVyjadreni;
                    nalezenaObjednavka.OZ_VyjadreniInterniText = sLOCAL_OZVyjadreni_interni;
                    nalezenaObjednavka.OZ_DatumVyjadreni = DateTime.Now;
                    nalezenaObjednavka.StavObjednavky_GLOBAL = StavObjednavky_GLOBAL.OZ_Odmitnuta;
                    nalezenaObjednavka.OZ_StavVyjadreni = OZ_Stav.Zamitnuta;
                }
                else
                {
                    // Chyba při schvalování - vrátit stav zpět
                    nalezenaObjednavka.StavObjednavky_GLOBAL = PuvodniStav;
                    _toastService.ShowToast("NELZE POTVRDIT", result.Message);
                }
            }
        }


        /// <summary>
        /// The LOGISTIK variant of the order rejection. On success it writes the LOGISTIK remark
        /// texts and sets the global state to LOGISTIK_Odmitnuta. It sets both the OZ and LOGISTIK
        /// states to Zamitnuta, and the timestamp goes into OZ_DatumVyjadreni.
        /// </summary>
        private async Task NASTAV_LOGISTIK_OBJEDNAVKA_ODMITNUTA(string sPuvodniCisloObjednavky)
        {
            string sLOCAL_LOGISTIK_Vyjadreni = "vytvořena modifikovaná objednávka";
            string sLOCAL_LOGISTIK_Vyjadreni_interni = string.Empty;
            bool bLOCAL_NavrhAlternativa = false;

            // Najdi objednávku podle čísla
            var nalezenaObjednavka = _globalData._Page_Objednavky_State.LIST_Items?
                .FirstOrDefault(p => p.Cislo == sPuvodniCisloObjednavky);

            if (nalezenaObjednavka != null)
            {
                var PuvodniStav = nalezenaObjednavka.StavObjednavky_GLOBAL;
                string sLOCAL_ObjedavkaID = nalezenaObjednavka.POHODA_OBJEDNAVKA_ID;

                // Nastav stav na processing
                nalezenaObjednavka.StavObjednavky_GLOBAL = StavObjednavky_GLOBAL.processing;

                string sUserID = _globalData?.ACTIVE_PowerUserItem?.POHODA_PowerUserID ?? "";
                var result = await _signalRService.SEND_FROM_CLIENT__FOR_SERVER_ORDER_LOGISTIK_STATE(
                    sLOCAL_ObjedavkaID,
                    bLOCAL_NavrhAlternativa,
                    sLOCAL_LOGISTIK_Vyjadreni,
                    sUserID,
                    sLOCAL_LOGISTIK_Vyjadreni_interni
                );

                if (result.Result == ResultEnum__OK_Error.OK)
                {
                    // Aktualizuj položku v lokální kolekci
                    nalezenaObjednavka.LOGISTIK_VyjadreniText = sLOCAL_LOGISTIK_Vyjadreni;
                    nalezenaObjednavka.LOGISTIK_VyjadreniInterniText = sLOCAL_LOGISTIK_Vyjadreni_interni;
                    nalezenaObjednavka.OZ_DatumVyjadreni = DateTime.Now;
                    nalezenaObjednavka.StavObjednavky_GLOBAL = StavObjednavky_GLOBAL.LOGISTIK_Odmitnuta;
                    nalezenaObjednavka.OZ_StavVyjadreni = OZ_Stav.Zamitnuta;
                    nalezenaObjednavka.LOGISTIK_StavVyjadreni = LOGISTIK_Stav.Zamitnuta;
                }
                else
                {
                    // Chyba při schvalování - vrátit stav zpět
                    nalezenaObjednavka.StavObjednavky_GLOBAL = PuvodniStav;
                    _toastService.ShowToast("NELZE POTVRDIT", result.Message);
                }
            }
        }



        #region CONTACT DIALOG

        private bool IsContactDialogVisible { get; set; }
        private UserContactModel contactModel = new UserContactModel();

        /// <summary>
        /// A fresh model on every opening keeps earlier entries from reappearing in the form.
        /// </summary>
        private void OpenContactDialog()
        {
            contactModel = new UserContactModel();
            IsContactDialogVisible = true;
        }

        private void CloseContactDialog()
        {
            IsContactDialogVisible = false;
        }

        /// <summary>
        /// The dialog closes after the send whatever the result, because the returned value is not
        /// checked.
        /// </summary>
        private async Task OnContactSubmit()
        {
            await SendInquiry(contactModel);
            CloseContactDialog();
        }
        #endregion CONTACT DIALOG



        /// <summary>
        /// Shorthand that sends with OrderStatus.newOrder.
        /// </summary>
        private async Task<ReturnValue__OK_Error> SendOrder()
        {
            return await SendOrder(OrderStatus.newOrder);
        }




        private void ACTIVEORDER_Clear()
        {
            _storeDataService.ACTIVE_ORDER_Clear();
        }









        /// <summary>
        /// Returns an empty string for every item, so RowDataBound never adds a row class.
        /// </summary>
        private string GetCssClassForRow(ProductItem item)
        {
            return "";
        }

        /// <summary>
        /// Syncfusion row hook; a null, empty or whitespace class is skipped rather than added.
        /// </summary>
        public void RowDataBound(RowDataBoundEventArgs<ProductItem> args)
        {
            var cssClass = GetCssClassForRow(args.Data);

            if (!string.IsNullOrWhiteSpace(cssClass))
            {
                args.Row.AddClass(new[] { cssClass });
            }
        }


        /// <summary>
        /// Only "bal", matched case-insensitively, gets a pack-size label. The size comes from
        /// PackToBase, then ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI, then 1. For example, 12 with base
        /// unit "ks" gives "bal (12 ks)" with a non-breaking space; G29 drops trailing zeros, so
        /// 12.50 prints as 12.5. A size of exactly 1 gives plain "bal", and other codes are
        /// returned unchanged.
        /// </summary>
        private string UnitText(ProductItem p, string code)
        {
            if (string.Equals(code, "bal", StringComparison.OrdinalIgnoreCase))
            {
                var packToBase = p?.PackToBase ?? p?.ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI ?? 1m; // decimal
                var baseUnitSuffix = p?.ZAKLADNI_Jednotka ?? "ks";
                return packToBase == 1m
                    ? $"bal"
                    : $"bal ({packToBase:G29}\u00A0{baseUnitSuffix})";
            }
            return code;
        }

        // Ujisti se, že GetUnitOptions drží pořadí a dedup chování:
        private IEnumerable<UnitOption> GetUnitOptions(ProductItem p)
        {
            // The case-insensitive set deduplicates while the list keeps the order base, default,
            // alternatives. For example, base "ks" and default "KS" yield only the base entry. A
            // null product yields an empty list.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var list = new List<UnitOption>();

            var baseU = p?.ZAKLADNI_Jednotka?.Trim() ?? "";
            // Only the base unit goes through UnitText. The default unit is labelled with
            // "(výchozí)", and alternatives show the raw code, so an alternative "bal" gets no
            // pack size.
            if (!string.IsNullOrEmpty(baseU) && set.Add(baseU))
                list.Add(new UnitOption { Code = baseU, Text = UnitText(p!, baseU) });

            var defU = p?.VYCHOZI_Jednotka?.Trim();
            if (!string.IsNullOrEmpty(defU) && set.Add(defU!))
                list.Add(new UnitOption { Code = defU!, Text = defU + " (výchozí)" });

            foreach (var u in (p?.AlternativniJednotky ?? Enumerable.Empty<string>()))
            {
                var u2 = (u ?? "").Trim();
                // Null or whitespace-only alternatives are skipped after trimming.
                if (u2.Length == 0) continue;
                if (set.Add(u2)) list.Add(new UnitOption { Code = u2, Text = u2 });
            }
            return list;
        }


        /// <summary>
        /// An option for the unit select, with the code as its value and the text as its label;
        /// both are init-only.
        /// </summary>
        private sealed class UnitOption
        {
            public string Code { get; init; } = "";
            public string Text { get; init; } = "";
        }


        // Helper pro hodnotu v selectu
        private static string GetSelectedUnit(ProductItem p)
            => p.SELECTED_Jednotka;


        private int GetQtyBase_Objednat(ProductItem p)
        {
            // Returns 0 when the value cannot be read as a decimal.
            if (!global::PRITENIX.QtyHelpers.TryGetDecimal(p?.OBJEDNAVKAPOPTAVKA_Objednat, out var v))
                return 0;

            // zaokrouhlení na celé ks:
            var intVal = (int)Math.Round(v, 0, MidpointRounding.AwayFromZero);
            // Midpoint rounding goes away from zero, so 2.5 gives 3 and -2.5 gives -3. A decimal
            // outside the int range throws OverflowException on the cast.
            return intVal;
        }
        /// <summary>
        /// The caller must pass the quantity already converted to the base unit.
        /// </summary>
        private void SetQtyBase_Objednat(ProductItem p, int v)
        {
            // v je v ZÁKLADNÍ jednotce
            p.OBJEDNAVKAPOPTAVKA_Objednat = v;
        }



        /// <summary>
        /// Whole values print with no decimals (5.000 gives "5"). Values exact to hundredths use
        /// "0.##" (1.25 gives "1.25"). Anything else is cut to three places (1.2346 gives "1.235").
        /// The decimal separator follows the current culture, so 1.25 shows as "1,25" under a Czech
        /// culture.
        /// </summary>
        private static string Fmt3(decimal value)
        {
            if (decimal.Truncate(value) == value) return value.ToString("0", CultureInfo.CurrentCulture);
            // 2 platnosti? (jen pro čitelnost)
            if (decimal.Truncate(value * 100m) == value * 100m) return value.ToString("0.##", CultureInfo.CurrentCulture);
            return value.ToString("0.###", CultureInfo.CurrentCulture);
        }

        private async Task OnUnitPickerChanged(ProductItem a)
        {
            // obnov mřížku i cizí data
            GRID_POPOTAVKA_LIST?.Refresh();
            // Either grid may be null, so each refresh is guarded.
            GRID_OBJEDNAVKA_LIST?.Refresh();

            // někdy je nutné explicitně překreslit Cells v gridu:
            if (GRID_POPOTAVKA_LIST != null) await GRID_POPOTAVKA_LIST.RefreshColumnsAsync();
            // The column refresh comes after the data refresh, so cells that depend on the chosen
            // unit are redrawn with the new labels.
            if (GRID_OBJEDNAVKA_LIST != null) await GRID_OBJEDNAVKA_LIST.RefreshColumnsAsync();

            // a nakonec i celá stránka
            await InvokeAsync(StateHasChanged);
        }
    }
}
