/*
 * Code-behind for a Blazor page that lists the active company's orders in a grid, filters them and
 * lets the two approving roles, OZ and LOGISTIK, confirm or reject an order. On start it copies
 * the company's orders into the page state held by the global data. A debounced search narrows
 * that copy into the filtered list. Row selection is tracked in the same page state. Each approval
 * dialog runs in order: open (fills the comment fields and OBJEDNAVKA_id), input handlers, send
 * over SignalR, then close; both dialogs share OBJEDNAVKA_id. The edit starters fill the
 * order-edit page's state and navigate to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using PRITENIX;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;
using PRITENIX.Service;
using Sentry;
using Syncfusion.Blazor.DataForm;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;
using static Syncfusion.Blazor.Grids.SfGrid<PRITENIX.DATA.ObjednavkaItem>;
using static System.Net.Mime.MediaTypeNames;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace tech.pritenix.portal.Components.Pages
{
    using ReturnValues = PRITENIX.ReturnValues;

    public partial class Page_T09_ObjednavkyPrehled : ProductFunctionsComponent_v2, IDisposable
	{
		protected override async Task OnInitializedAsync()
		{
			// The page state lives in the global data, so it survives navigation; that is why the
			// search text and selection are reset here. If the state is null, the method returns
			// before any loading and before subscribing to PropertyChanged.
			_PageState = _globalData._Page_Objednavky_State;
			if (_PageState == null)
				return;

			_PageState.SearchText = string.Empty;

			if (_PageState.SELECTED_Item != null)
				_PageState.SELECTED_Item = null;

			IsLoading = true;

			// kopie dat na pozadi
			await Task.Run(async () =>
			{
				// Builds a new collection over the company's orders, so adding or removing items
				// here leaves the company's list untouched. The items themselves are shared, so
				// edits to an order show up in both. A missing company gives an empty list.
				_PageState.LIST_Items = new ObservableCollection<ObjednavkaItem>(_globalData?.ACTIVE_CompanyItem?.Objednavky ?? Enumerable.Empty<ObjednavkaItem>());

				// 1️⃣ Pokud je určen ObjednavkaVirtual – vytvoř ho a vlož do seznamu
				if (_globalData.ObjednavkaVirtualExists)
				{
					_globalData.CreateVirtualObjednavka();
				}

				// With SearchText just cleared there are no search words, so the filtered list
				// starts as every item in LIST_Items.
				await ApplyFilterAsync();
			});

			IsLoading = false;

			// Consumed by OnAfterRenderAsync once IsLoading is false, so focus is moved to the
			// search box only after the loaded grid has rendered.
			_focusSearchRequested = true;
			await InvokeAsync(StateHasChanged);

			// Subscribing only after loading means hub-state changes during the initial load cause
			// no extra renders. Dispose removes this handler.
			_globalData.PropertyChanged += OnGlobalDataChanged;
		}

		private void OnGlobalDataChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a change to the hub connection flag re-renders this page; other global property
			// changes are ignored here. InvokeAsync moves the render onto the component's
			// dispatcher, since the event may be raised from another thread.
			if (e.PropertyName == nameof(GlobalData.IsConnectedToHub))
			{
				_ = InvokeAsync(StateHasChanged);
			}
		}
        public Task ToggleTopTanel()
        {
            if (_PageState != null)
		        _PageState.IsTopPanelVisible = !_PageState.IsTopPanelVisible;

            return Task.CompletedTask;
        }
        public async Task List_OnRowDeselected(RowDeselectEventArgs<ObjednavkaItem> args)
        {
			// The grid is asked for its current selection rather than trusting args, so
			// SELECTED_Item reflects what the grid holds after the deselect.
			var selectedRows = await GRID_List.GetSelectedRecordsAsync();

			// SELECTED_Item is cleared when no rows stay selected, or when the first remaining
			// selected record is the same object as SELECTED_Item.
			if (selectedRows.Count == 0 || _PageState.SELECTED_Item == selectedRows[0])
			{
				_PageState.SELECTED_Item = null;
			}

			StateHasChanged();
		}

		public async Task List_OnRowSelected(RowSelectEventArgs<ObjednavkaItem> args)
        {
			var selectedRows = await GRID_List.GetSelectedRecordsAsync();

			// With several rows selected, only the first record returned becomes SELECTED_Item.
			_PageState.SELECTED_Item = selectedRows.Count > 0 ? selectedRows[0] : null;

			StateHasChanged();
		}

		private async Task ApplyFilterAsync(CancellationToken ct = default)
		{
			if (_PageState?.LIST_Items == null)
				return;

			// The search text and every field compared below pass through the same diacritics
			// removal and invariant lowercasing, so matching ignores accents and case on both
			// sides.
			var searchValue = U.RemoveDiacritics((_PageState.SearchText ?? "")).ToLowerInvariant();

			// Splitting on spaces with empty entries removed means runs of spaces add no empty
			// words. A blank search gives zero words, so the query stays unfiltered and every item
			// passes.
			var words = searchValue.Split(' ', StringSplitOptions.RemoveEmptyEntries);

			// --- Vypočet filtrovaných dat ---
			var filtered = await Task.Run(() =>
			{
				IEnumerable<ObjednavkaItem> query = _PageState.LIST_Items;

				foreach (var word in words)
				{
					ct.ThrowIfCancellationRequested();

					// Each word adds one more Where, so all words must match, but each word may
					// match any of the five fields. For example, the search "abc 12" keeps an
					// order whose Cislo contains "12" and whose note contains "abc". Each foreach
					// iteration has its own word variable, so every deferred lambda keeps its own
					// word.
					query = query.Where(p =>
						U.RemoveDiacritics((p.Cislo ?? "")).ToLowerInvariant().Contains(word) ||
						U.RemoveDiacritics((p.ORDER_PuvodniPoptavkaCislo ?? "")).ToLowerInvariant().Contains(word) ||
						U.RemoveDiacritics((p.USER_Poznamka ?? "")).ToLowerInvariant().Contains(word) ||
						U.RemoveDiacritics((p.OZ_VyjadreniText ?? "")).ToLowerInvariant().Contains(word) ||
						U.RemoveDiacritics((p.LOGISTIK_VyjadreniText ?? "")).ToLowerInvariant().Contains(word)
					);
				}

				// The Where chain is deferred and only runs here, still on the background thread.
				// The token is checked between words while the chain is built, not while ToList
				// walks the items.
				return query.ToList();
			}, ct);

			// --- Uložení do observable kolekce ---
			_PageState.LIST_FilteredItems = new ObservableCollection<ObjednavkaItem>(filtered);
			// Assigning a new collection instead of editing the old one replaces the grid's data
			// source in one step; InvokeAsync makes the render run on the component's dispatcher
			// after the background work.
			await InvokeAsync(StateHasChanged);
		}

		public async Task OBJEDNAVKA_LOGISTIK_MODIFIKOVAT_START(ObjednavkaItem objednavka)
		{
			if (objednavka == null)
				return;

			// The order is passed to the global data before the edit page's state is filled and
			// the page is opened.
			_globalData.UpdateProductsFromObjednavka(objednavka);

			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = objednavka.Cislo;
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = objednavka.ORDER_PuvodniPoptavkaCislo;
			// For the LOGISTIK edit, the OZ name, date and comments are carried over from the
			// order, while the LOGISTIK inputs below start empty.
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_jmenoOZ = objednavka.OZ_Jmeno;
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_datumOZ = objednavka.OZ_DatumVyjadreni;
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = objednavka.OZ_VyjadreniText ?? string.Empty;
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = objednavka.OZ_VyjadreniInterniText ?? string.Empty;

			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;    // input pro LOGISTIK
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = string.Empty;    // input pro LOGISTIK

			// The requested due date defaults to 14 days from now when the order has none.
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = objednavka.USER_PozadovaneDatumSplatnosti ?? DateTime.Now.AddDays(14);

			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_poznamka = objednavka.USER_Poznamka;

			// A requested date already in the past is pushed forward with a toast. For example, a
			// date three days ago becomes now plus 14 days.
			if (_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti < DateTime.Now)
			{
				_toastService.ShowToast("INFO", "Upravuji požadovanou splatnost");
				_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = DateTime.Now.AddDays(14);
			}

			_globalData.NavigateToPage("/objednavka/");
		}
		
		public async Task OBJEDNAVKA_OZ_MODIFIKOVAT_START(ObjednavkaItem objednavka)
		{
			if (objednavka == null)
				return;

			_globalData.UpdateProductsFromObjednavka(objednavka);

			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = objednavka.Cislo;
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = objednavka.ORDER_PuvodniPoptavkaCislo;

			// Unlike the LOGISTIK edit, the OZ name, date and both OZ comments are cleared here,
			// so the OZ enters a fresh statement. The due date rules below match the LOGISTIK
			// variant.
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_datumOZ = null;
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = string.Empty;    // input pro OZ komentář
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = string.Empty;    // input pro OZ komentář

			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;    // input pro LOGISTIK
			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = string.Empty;    // input pro LOGISTIK

			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = objednavka.USER_PozadovaneDatumSplatnosti ?? DateTime.Now.AddDays(14);

			_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_poznamka = objednavka.USER_Poznamka;

			if (_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti < DateTime.Now)
			{
				_toastService.ShowToast("INFO", "Upravuji požadovanou splatnost");
				_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = DateTime.Now.AddDays(14);
			}

			_globalData.NavigateToPage("/objednavka/");
		}

		private async Task OBJEDNAVKA_DUPLIKOVAT(ObjednavkaItem objednavka)
		{
			if (objednavka == null)
				return;

			// Unlike the two MODIFIKOVAT methods, this fills no edit-page state and does not
			// navigate.
			_globalData.UpdateProductsFromObjednavka(objednavka);
		}

		public async Task OBJEDNAVKA_LOGISTIK_SCHVALENA_YES_NO_COMMENT(ObjednavkaItem objednavka)
		{
			if (objednavka == null)
				return;

			// No await runs here, so the dialog fields are set synchronously before the method
			// returns.
			OTEVRIT_OBJEDNAVKA_LOGISTIK_POTVRDIT_Dialog(objednavka);
		}

		public async Task OBJEDNAVKA_LOGISTIK_ODMITNUTA_YES_NO_COMMENT(ObjednavkaItem objednavka)
		{
			if (objednavka == null)
				return;

			OTEVRIT_OBJEDNAVKA_LOGISTIK_ZAMITNOUT_Dialog(objednavka);
		}

		public async Task OBJEDNAVKA_OZ_SCHVALENA_YES_NO_COMMENT(ObjednavkaItem objednavka)
		{
			if (objednavka == null)
				return;

			OTEVRIT_OBJEDNAVKA_OZ_POTVRDIT_Dialog(objednavka);
		}

		public async Task OBJEDNAVKA_OZ_ODMITNUTA_YES_NO_COMMENT(ObjednavkaItem objednavka)
		{
			if (objednavka == null)
				return;

			OTEVRIT_OBJEDNAVKA_OZ_ZAMITNOUT_Dialog(objednavka);
		}

		//----------------------------------------------------

		private void OTEVRIT_OBJEDNAVKA_OZ_POTVRDIT_Dialog(ObjednavkaItem objednavka)
		{
			// Prefilling from the order lets a repeated decision start from the last saved
			// statement instead of an empty box.
			OZComment = objednavka.OZ_VyjadreniText ?? string.Empty;
			OZCommentInterni = objednavka.OZ_VyjadreniInterniText ?? string.Empty;

			OZCommentDialogHeader = $"Potvrzení OBJEDNÁVKY {objednavka.Cislo}";
			OZCommentDialogPlaceholder = "Vyjádření k POTVRZENÉ objednávce";

			IsOZCommentDialogVisible = true;
			// Remembers which decision this dialog is for, so one send method serves both confirm
			// and reject.
			bOBJEDNAVKA_OZ_SCHVALENA = true;

			// OBJEDNAVKA_id is the only link between the open dialog and its order; the send and
			// close methods look the order up in LIST_Items by this ID. The LOGISTIK dialogs write
			// the same field.
			OBJEDNAVKA_id = objednavka.POHODA_OBJEDNAVKA_ID;
		}

		private void OTEVRIT_OBJEDNAVKA_OZ_ZAMITNOUT_Dialog(ObjednavkaItem objednavka)
		{
			OZComment = objednavka.OZ_VyjadreniText ?? string.Empty;
			OZCommentInterni = objednavka.OZ_VyjadreniInterniText ?? string.Empty;

			OZCommentDialogHeader = $"Odmítnutí OBJEDNÁVKY {objednavka.Cislo}";
			OZCommentDialogPlaceholder = "Vyjádření k ODMÍTNUTÉ objednávce";

			IsOZCommentDialogVisible = true;
			// Same fields as the confirm dialog; only the header, the placeholder and the false
			// decision flag differ.
			bOBJEDNAVKA_OZ_SCHVALENA = false;

			OBJEDNAVKA_id = objednavka.POHODA_OBJEDNAVKA_ID;
		}

		//----------------------------------------------------
		// LOGISTICKY VYJADRENI
		
		private void OTEVRIT_OBJEDNAVKA_LOGISTIK_POTVRDIT_Dialog(ObjednavkaItem objednavka)
		{
			LOGISTIKComment = objednavka.LOGISTIK_VyjadreniText ?? string.Empty;
			LOGISTIKCommentInterni = objednavka.LOGISTIK_VyjadreniInterniText ?? string.Empty;

			LOGISTIKCommentDialogHeader = $"Potvrzení OBJEDNÁVKY {objednavka.Cislo}";
			LOGISTIKCommentDialogPlaceholder = "Vyjádření k POTVRZENÉ objednávce";

			// The flag is set before the dialog is shown, so a send always reads the decision that
			// matches the visible header.
			bOBJEDNAVKA_LOGISTIK_SCHVALENA = true;

			OBJEDNAVKA_id = objednavka.POHODA_OBJEDNAVKA_ID;

			IsLOGISTIKCommentDialogVisible = true;
		}

		private void OTEVRIT_OBJEDNAVKA_LOGISTIK_ZAMITNOUT_Dialog(ObjednavkaItem objednavka)
		{
			LOGISTIKComment = objednavka.LOGISTIK_VyjadreniText ?? string.Empty;
			LOGISTIKCommentInterni = objednavka.LOGISTIK_VyjadreniInterniText ?? string.Empty;

			LOGISTIKCommentDialogHeader = $"Odmítnutí OBJEDNÁVKY {objednavka.Cislo}";
			LOGISTIKCommentDialogPlaceholder = "Vyjádření k ODMÍTNUTÉ objednávce";

			bOBJEDNAVKA_LOGISTIK_SCHVALENA = false;

			OBJEDNAVKA_id = objednavka.POHODA_OBJEDNAVKA_ID;

			IsLOGISTIKCommentDialogVisible = true;
		}

		/// <summary>
		/// Each keystroke updates the backing field, so the send reads the latest text without a
		/// separate binding step.
		/// </summary>
		private void OnOZInput(TextAreaInputEventArgs args)
		{
			OZComment = args.Value;
		}
		private void OnLOGInput(TextAreaInputEventArgs args)
		{
			LOGISTIKComment = args.Value;
		}
		private void OnOZInterniInput(TextAreaInputEventArgs args)
		{
			OZCommentInterni = args.Value;
		}
		private void OnLOGInterniInput(TextAreaInputEventArgs args)
		{
			LOGISTIKCommentInterni = args.Value;
		}

		private async Task ODESLAT_OBJEDNAVKA_LOGISTIK_VYJADRENI()
		{
			// --- 1️⃣ Uložení aktuálního vyjádření ---
			var sLOCAL_LOGISTIKVyjadreni = LOGISTIKComment;
			// Everything the send needs is copied into locals before the first await. Opening
			// another dialog during the awaits would overwrite OBJEDNAVKA_id, the flag and the
			// comment fields.
			var sLOCAL_LOGISTIKVyjadreniInterni = LOGISTIKCommentInterni;
			
			var sLOCAL_Pohoda_ObjednavkaID = OBJEDNAVKA_id;
			var sLOCAL_LOGISTIK_Schvaleno = bOBJEDNAVKA_LOGISTIK_SCHVALENA;
			// The acting user is the active power user's Pohoda ID, or an empty string when there
			// is none.
			var sLOCAL_LOGISTIKName = _globalData?.ACTIVE_PowerUserItem?.POHODA_PowerUserID ?? "";

			// --- 2️⃣ Zavření dialogu a vyčištění stavu ---
			IsLOGISTIKCommentDialogVisible = false;

			// --- 3️⃣ Najdi objednávku v aktivní firmě ---
			
			var nalezenaObjednavka = _PageState?.LIST_Items?
				.FirstOrDefault(p => p.POHODA_OBJEDNAVKA_ID == sLOCAL_Pohoda_ObjednavkaID);

			// The lookup searches LIST_Items, not the filtered list, so an order hidden by the
			// current search can still be decided.
			if (nalezenaObjednavka is null)
			{
				_toastService.ShowToast("CHYBA", "Akci nelze provést.");
				SentrySdk.CaptureMessage("NELZE schválit objenávku LOGISTIKEM", SentryLevel.Info);
				// Every exit path ends in the close method, unless another dialog was opened meanwhile.
				// It writes the current dialog text back onto the order found by OBJEDNAVKA_id,
				// including after a failed send.
				OBJEDNAVKA_LOGISTIK_VYJADRENI_Zavrit();
				return;
			}

			// uložím si původní stav
			var puvodniStav = nalezenaObjednavka.StavObjednavky_GLOBAL;

			//g if schválena uložím do POOL
			if (sLOCAL_LOGISTIK_Schvaleno == true)
			{
				// Only a confirmation writes the comment onto the order before the store save, so
				// the saved order carries the logistics statement.
				nalezenaObjednavka.LOGISTIK_VyjadreniText = sLOCAL_LOGISTIKVyjadreni;

				var result__SaveObjednavka_As_SEND_OrderAsync = await _storeDataService.SaveObjednavka_As_SEND_OrderAsync(nalezenaObjednavka);

				// A failed store save returns before the state is changed to processing, so there
				// is nothing to roll back, and the SignalR decision is never sent.
				if (result__SaveObjednavka_As_SEND_OrderAsync.Result != ReturnValues.ResultEnum__OK_Error.OK)
				{
					//g pokud se nepodařilo schválit směrem k Pohoda, vrátím stav zpět
					//g chybu vypíšu na konzoli
					_toastService.ShowToast("NELZE POTVRDIT - předat objednávku", result__SaveObjednavka_As_SEND_OrderAsync.Message);
					// This guard keeps the close from clearing OBJEDNAVKA_id and the comment
					// fields if a dialog opened during the await now owns them.
					if (!IsLOGISTIKCommentDialogVisible && !IsOZCommentDialogVisible)
						OBJEDNAVKA_LOGISTIK_VYJADRENI_Zavrit();
					
					return;
				}

				// chci zkusit poslat do Pohody
				await _signalRService.CheckForPendingOrdersAsync();
			}

			// The order shows as processing while the server call is pending; puvodniStav is
			// restored if the call fails.
			nalezenaObjednavka.StavObjednavky_GLOBAL = StavObjednavky_GLOBAL.processing;

			// --- 4️⃣ Odešli rozhodnutí na server (SignalR) ---
			var result = await _signalRService.SEND_FROM_CLIENT__FOR_SERVER_ORDER_LOGISTIK_STATE(
				sLOCAL_Pohoda_ObjednavkaID,
				sLOCAL_LOGISTIK_Schvaleno,
				sLOCAL_LOGISTIKVyjadreni,
				sLOCAL_LOGISTIKName,
				sLOCAL_LOGISTIKVyjadreniInterni
			);

			// --- 5️⃣ Pokud je vše v pořádku, aktualizuj lokální model ---
			if (result.Result == ReturnValues.ResultEnum__OK_Error.OK)
			{
				// The local model is updated only after the server reports OK, so a failed send
				// leaves the texts, date and LOGISTIK state as they were.
				nalezenaObjednavka.LOGISTIK_VyjadreniText = sLOCAL_LOGISTIKVyjadreni;
				nalezenaObjednavka.LOGISTIK_VyjadreniInterniText = sLOCAL_LOGISTIKVyjadreniInterni;

				nalezenaObjednavka.LOGISTIK_DatumVyjadreni = DateTime.Now;
				// The approval flag picks a pair of results: true gives confirmed-by-logistics and
				// schvaleno, false gives rejected-by-logistics and zamitnuto.
				nalezenaObjednavka.StavObjednavky_GLOBAL = sLOCAL_LOGISTIK_Schvaleno ? StavObjednavky_GLOBAL.objednavka_potvrzena_logistikem : StavObjednavky_GLOBAL.objednavka_odmitnuta_logistikem;
				nalezenaObjednavka.LOGISTIK_StavVyjadreni = sLOCAL_LOGISTIK_Schvaleno ? LOGISTIK_Stav.schvaleno : LOGISTIK_Stav.zamitnuto;
			}
			else
			{
				//g pokud se nepodařilo schvalit na serveru vracím zpět původní stav objednávky
				nalezenaObjednavka.StavObjednavky_GLOBAL = puvodniStav;
				_toastService.ShowToast("NELZE POTVRDIT", result.Message);
			}

			// The same guard as above, so a dialog opened while the send was running keeps its
			// fields.
			if (!IsLOGISTIKCommentDialogVisible && !IsOZCommentDialogVisible)
				OBJEDNAVKA_LOGISTIK_VYJADRENI_Zavrit();
		}

		private async Task ODESLAT_OBJEDNAVKA_OZ_VYJADRENI()
		{
			// --- 1️⃣ Získání parametrů z lokálních proměnných ---
			var sLOCAL_OZVyjadreni = OZComment;
			var sLOCAL_OZVyjadreniInterni = OZCommentInterni;
			
			var sLOCAL_Pohoda_ObjednavkaID = OBJEDNAVKA_id;
			var sLOCAL_OZ_Schvaleno = bOBJEDNAVKA_OZ_SCHVALENA;
			// The OZ decision is sent with the active power user's Pohoda ID as the name, the same
			// source as the LOGISTIK send.
			var sLOCAL_OZName = _globalData?.ACTIVE_PowerUserItem?.POHODA_PowerUserID ?? "";

			// --- 2️⃣ Zavření dialogu a vyčištění stavu ---
			IsOZCommentDialogVisible = false;

			// --- 3️⃣ Najdi objednávku v aktivní firmě ---
			
			var nalezenaObjednavka = _PageState?.LIST_Items?
				.FirstOrDefault(p => p.POHODA_OBJEDNAVKA_ID == sLOCAL_Pohoda_ObjednavkaID);
            
            // A missing order closes the dialog without a toast or a Sentry message, unlike the
            // LOGISTIK path.
            if (nalezenaObjednavka is null)
            {
                OBJEDNAVKA_OZ_VYJADRENI_Zavrit();
                return;
            }

            // uložím si původní stav
            var puvodniStav = nalezenaObjednavka.StavObjednavky_GLOBAL;

			// uvolním pro ostatní uživatele
			nalezenaObjednavka.StavObjednavky_GLOBAL = StavObjednavky_GLOBAL.processing;

			// --- 4️⃣ Odešli rozhodnutí na server (SignalR) ---
			
			var result = await _signalRService.SEND_FROM_CLIENT__FOR_SERVER_ORDER_OZ_STATE(
				sLOCAL_Pohoda_ObjednavkaID,
				sLOCAL_OZ_Schvaleno,
				sLOCAL_OZVyjadreni,
				sLOCAL_OZName,
                sLOCAL_OZVyjadreniInterni
			);

			// --- 5️⃣ Pokud je vše v pořádku, aktualizuj lokální model ---
			if (result.Result == ReturnValues.ResultEnum__OK_Error.OK)
			{
                nalezenaObjednavka.OZ_VyjadreniText = sLOCAL_OZVyjadreni;
                nalezenaObjednavka.OZ_VyjadreniInterniText = sLOCAL_OZVyjadreniInterni;

                nalezenaObjednavka.OZ_DatumVyjadreni = DateTime.Now;
				// true gives confirmed-by-requester with OZ schvaleno, false gives
				// rejected-by-requester with OZ zamitnuto; there is no store save step in the OZ
				// path.
				nalezenaObjednavka.StavObjednavky_GLOBAL = sLOCAL_OZ_Schvaleno ? StavObjednavky_GLOBAL.objednavka_potvrzena_poptavkujicim : StavObjednavky_GLOBAL.objednavka_odmitnuta_poptavkujicim;
				nalezenaObjednavka.OZ_StavVyjadreni = sLOCAL_OZ_Schvaleno ? OZ_Stav.schvaleno : OZ_Stav.zamitnuto;
			}
			else
			{
				// vracím původní stav
				nalezenaObjednavka.StavObjednavky_GLOBAL = puvodniStav;
				// On failure the order's state goes back to the value saved before the send, so
				// the processing state does not stick.
				_toastService.ShowToast("NELZE POTVRDIT", result.Message);
			}

			if (!IsLOGISTIKCommentDialogVisible && !IsOZCommentDialogVisible)
				OBJEDNAVKA_OZ_VYJADRENI_Zavrit();
		}

		private void OBJEDNAVKA_OZ_VYJADRENI_Zavrit()
		{
			// Looks up the order by the shared OBJEDNAVKA_id before it is reset below; reversing
			// the two steps would lose the link.
			var nalezenaObjednavka = _PageState?.LIST_Items?
				.FirstOrDefault(p => p.POHODA_OBJEDNAVKA_ID == OBJEDNAVKA_id);

			if (nalezenaObjednavka != null)
			{
				// Writes whatever is in the dialog fields onto the in-memory order. After a
				// successful send this is the text just sent; otherwise it keeps the typed text on
				// the order.
				nalezenaObjednavka.OZ_VyjadreniText = OZComment;
				nalezenaObjednavka.OZ_VyjadreniInterniText = OZCommentInterni;
			}

			// Resetting all dialog fields means the next open starts from the order's own texts,
			// not from leftovers.
			OBJEDNAVKA_id = string.Empty;
			bOBJEDNAVKA_OZ_SCHVALENA = false;
			IsOZCommentDialogVisible = false;
			OZComment = string.Empty;
			OZCommentInterni = string.Empty;
		}

		private void OBJEDNAVKA_LOGISTIK_VYJADRENI_Zavrit()
		{
			var nalezenaObjednavka = _PageState?.LIST_Items?
				.FirstOrDefault(p => p.POHODA_OBJEDNAVKA_ID == OBJEDNAVKA_id);

			if (nalezenaObjednavka != null)
			{
				// Same write-back as the OZ close, but for the logistics texts.
				nalezenaObjednavka.LOGISTIK_VyjadreniText = LOGISTIKComment;
				nalezenaObjednavka.LOGISTIK_VyjadreniInterniText = LOGISTIKCommentInterni;
			}

			OBJEDNAVKA_id = string.Empty;
			bOBJEDNAVKA_LOGISTIK_SCHVALENA = false;
			IsLOGISTIKCommentDialogVisible = false;
			LOGISTIKComment = string.Empty;
			LOGISTIKCommentInterni = string.Empty;
		}

		/// <summary>
		/// Reports, for each named field, whether at least one row has a value that is not blank
		/// after trimming. For example, rows whose note values are "  " and "x" give true for the
		/// note field, and null items give all false. Duplicate field names make ToDictionary
		/// throw.
		/// </summary>
		IDictionary<string, bool> ComputeFieldInfosNON_UNIFORM(
		IEnumerable<ObjednavkaRadekItem>? items,
		params (string name, Func<ObjednavkaRadekItem, string?> selector)[] fields)
		{
			// inicializace false
			var result = fields.ToDictionary(f => f.name, f => false);

			if (items == null)
				return result;

			foreach (var item in items)
			{
				foreach (var (name, selector) in fields)
				{
					// pokud už je true, není třeba znovu testovat
					if (result[name]) continue;

					var value = selector(item);
					if (!string.IsNullOrEmpty(value?.Trim()))
					{
						result[name] = true;
					}
				}

				// optimalizace: pokud už jsou všechna pole true, můžeme ukončit
				if (result.Values.All(v => v)) break;
			}

			return result;
		}

		private async Task OnMasterRecordClick(RecordClickEventArgs<ObjednavkaItem> args)
		{
			// Clicks on cells whose column has no Field are ignored. Other clicks toggle the
			// detail row of the clicked record.
			if (string.IsNullOrEmpty(args.Column?.Field))
				return;

			// Proved manuální rozbalení/sbalení
			await GRID_List.ExpandCollapseDetailRowAsync(args.RowData);
		}

		public void Dispose()
		{
			// Removes the handler added in OnInitializedAsync, so the global data no longer
			// triggers renders on a disposed page. Cancelling stops a pending debounced filter.
			_globalData.PropertyChanged -= OnGlobalDataChanged;
			_filterCts?.Cancel();
			_filterCts?.Dispose();
		}

		private async Task FilterGridSyncFusionAsync(InputEventArgs args)
		{
			if (_PageState == null)
				return;

			// The text is stored right away; ApplyFilterAsync reads it from the page state, so the
			// filter that runs always uses the latest text.
			_PageState.SearchText = args.Value?.ToString() ?? string.Empty;

			// Cancelling the previous source makes its pending delay or filter throw
			// OperationCanceledException, which is caught below. This debounces typing: keys typed
			// less than 300 ms apart run only one filter, 300 ms after the last key.
			_filterCts?.Cancel();
			_filterCts = new CancellationTokenSource();

			try
			{
				// The delay is what gets cancelled by the next keystroke; only a delay that
				// completes lets the filter run.
				await Task.Delay(300, _filterCts.Token);
				await ApplyFilterAsync(_filterCts.Token);
			}
			catch (OperationCanceledException)
			{
				// nastavil se nový filtr, staré cancelled
			}
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// The focus flag is cleared before the awaits, so a render that happens during the
			// delay does not start a second focus call.
			if (_focusSearchRequested && !IsLoading && searchBoxRef != null)
			{
				_focusSearchRequested = false;

				// Malý delay, pokud je DOM ještě inicializovaný
				await Task.Delay(25);
				await searchBoxRef.FocusAsync();
			}
		}

		private async Task RefreshCloudData()
		{
			if (_globalData?.ACTIVE_CompanyItem == null) return;

			// Renders once before the refresh starts, so pending state changes are shown first.
			await InvokeAsync(StateHasChanged);

			try
			{
				// aktualizace firmy
				if (_globalData.MOD_APLIKACE__AppUserMode == AppUserMode.basic_user)
				{
					// The method is picked by application mode: a basic user refreshes by user, a
					// power user switches by company, and other modes do nothing. Both receive the
					// order list route.
					await REFRESH_Company_USER_ONLINE__Async(_globalData?.ACTIVE_UserItem, "/objednavky/");
				}
				else if (_globalData.MOD_APLIKACE__AppUserMode == AppUserMode.power_user)
				{
					await SWITCH_Company_POWERUSER_ONLINE__Async(_globalData?.ACTIVE_CompanyItem, "/objednavky/");
				}
			}
			catch (Exception ex)
			{
				// Any exception from the refresh is only written to the console, so a failed
				// refresh leaves the page as it was and does not crash it.
				Console.WriteLine(ex);
			}
		}
	}
}
