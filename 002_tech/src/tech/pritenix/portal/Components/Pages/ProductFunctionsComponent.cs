using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using PRITENIX.DATA;
using PRITENIX.Service;
using Sentry;

namespace tech.pritenix.portal.Components.Pages
{
    /// <summary>
    /// Base of the pages that list products: row css by order (Poradi), changing a product's order and
    /// offer quantities, and the confirmation dialog (state + pending action; the page renders the dialog).
    /// </summary>
    public class ProductFunctionsComponent : ComponentBase
    {
        [Inject] private ToastService _baseToastService { get; set; } = default!;

        /// <summary>Row css class by the product's order: "row-height0" … (the pages' styles define them).</summary>
        protected static string PoradiToCssClass(int poradi) => $"row-height{poradi}";

        /// <summary>Adds <paramref name="amount"/> to the quantity to order (never below 0).</summary>
        protected void ProductITEM_Change_Objednat(ProductItem product, int amount)
        {
            if (product != null) product.OBJEDNAVKAPOPTAVKA_Objednat = Math.Max(0, product.OBJEDNAVKAPOPTAVKA_Objednat + amount);
        }

        protected Task OBJEDNAVKA_SetLine_Objednat(ProductItem product, int amount)
        {
            if (product != null) product.OBJEDNAVKAPOPTAVKA_Objednat = Math.Max(0, amount);
            return Task.CompletedTask;
        }

        /// <summary>Adds <paramref name="amount"/> to the quantity offered (never below 0).</summary>
        protected Task POPTAVKA_ChangeLine_Nabidnout(ProductItem product, int amount)
        {
            if (product != null) product.OBJEDNAVKAPOPTAVKA_Nabidnout = Math.Max(0, product.OBJEDNAVKAPOPTAVKA_Nabidnout + amount);
            return Task.CompletedTask;
        }

        protected Task POPTAVKA_SetLine_Nabidnout(ProductItem product, int amount)
        {
            if (product != null) product.OBJEDNAVKAPOPTAVKA_Nabidnout = Math.Max(0, amount);
            return Task.CompletedTask;
        }

        #region confirmation dialog
        protected bool isConfirmationDialogVisible;
        protected string confirmationMessage = string.Empty;
        private Func<Task> _pendingConfirmationAction;

        /// <summary>Shows the dialog; <paramref name="action"/> runs when the user confirms. Only one action is pending.</summary>
        protected Task OpenConfirmationDialog(Func<Task> action, string message = null)
        {
            confirmationMessage = message ?? "Opravdu chcete pokračovat?";
            isConfirmationDialogVisible = true;
            _pendingConfirmationAction = action;
            return Task.CompletedTask;
        }

        protected Task OpenConfirmationDialog<T>(Func<T, Task> action, T param, string message = null)
            => OpenConfirmationDialog(() => action(param), message);

        /// <summary>Hides the dialog, then runs the pending action once; a failure is shown as a toast.</summary>
        protected async Task OnConfirmYes()
        {
            isConfirmationDialogVisible = false;
            var action = _pendingConfirmationAction;
            _pendingConfirmationAction = null;
            if (action == null) return;
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                _baseToastService?.ShowToast("CHYBA", ex.Message);
            }
        }

        protected void CloseConfirmationDialog()
        {
            isConfirmationDialogVisible = false;
            _pendingConfirmationAction = null;
        }
        #endregion
    }

    /// <summary>
    /// Base of the product lists with a unit picker: conversions between the base unit, the selected unit and
    /// the pack (in <see cref="C"/>), the selected unit of a product and the state of COMPONENT_UnitPickerDialog.
    /// </summary>
    public class ProductFunctionsComponentWithUnitChange : ProductFunctionsComponent
    {
        public static decimal QtyInSelectedEx(decimal qtyInBase, string baseUnit, string selected, decimal? packToBase)
            => C.QtyInSelectedEx(qtyInBase, baseUnit, selected, packToBase);

        public static decimal UnitsToBaseEx(decimal qtySel, string baseUnit, string selected, decimal packToBase)
            => C.UnitsToBaseEx(qtySel, baseUnit, selected, packToBase);

        public static decimal BaseToUnitsEx(decimal qtyBase, string baseUnit, string selected, decimal packToBase)
            => C.BaseToUnitsEx(qtyBase, baseUnit, selected, packToBase);

        public static decimal NextValidIntegerSelectedQty(decimal qtyBase, string baseUnit, string selected, decimal packToBase)
            => C.NextValidIntegerSelectedQty(qtyBase, baseUnit, selected, packToBase);

        public static decimal PricePerSelectedEx(decimal priceBase, string baseUnit, string selectedUnit, decimal? packToBase)
            => C.PricePerSelectedEx(priceBase, baseUnit, selectedUnit, packToBase);

        public static decimal PackSizeBaseOf(ProductItem p) => C.PackSizeBaseOf(p);

        public static decimal GetPackSize(object count) => C.GetPackSize(count);

        /// <summary>True for a pack of exactly 1, 10, 100 or 1000 base units.</summary>
        public static bool IsPackToBaseExact(decimal? packToBase) => packToBase is 1m or 10m or 100m or 1000m;

        public static bool IsBaleni(string? u) => C.IsBaleni(u);

        /// <summary>
        /// Shows at most three decimals and drops trailing zeros. For example, 2 gives "2", 2.5 gives
        /// "2.5" and 2.3456 gives "2.346", using the current culture's separator.
        /// </summary>
        public static string Fmt3(decimal value)
        {
            if (decimal.Truncate(value) == value) return value.ToString("0", CultureInfo.CurrentCulture);
            if (decimal.Truncate(value * 100m) == value * 100m) return value.ToString("0.##", CultureInfo.CurrentCulture);
            return value.ToString("0.###", CultureInfo.CurrentCulture);
        }

        /// <summary>The unit a product is shown and entered in: selected, else default, else base unit.</summary>
        protected string GetSelectedUnit(ProductItem p)
        {
            if (p == null) return string.Empty;
            if (!string.IsNullOrWhiteSpace(p.SELECTED_Jednotka)) return p.SELECTED_Jednotka;
            if (!string.IsNullOrWhiteSpace(p.VYCHOZI_Jednotka)) return p.VYCHOZI_Jednotka;
            return p.ZAKLADNI_Jednotka ?? string.Empty;
        }

        /// <summary>The promo price (MojeCena when it differs from Cena) per selected unit; null without a promo.</summary>
        protected decimal? GetAkceInSelected(ProductItem p)
        {
            if (p == null || p.MojeCena <= 0m || p.MojeCena == p.Cena) return null;
            return PricePerSelectedEx(p.MojeCena, p.ZAKLADNI_Jednotka ?? string.Empty, GetSelectedUnit(p), p.PackToBase);
        }

        /// <summary>A money total in base units shown in the displayed unit: a total does not change with the unit.</summary>
        protected decimal ValueInDisplayUnit(decimal totalBase, ProductItem p) => totalBase;

        #region unit picker
        protected ProductItem SelectedUnitItem { get; set; }
        protected bool IsUnitPickerOpen { get; set; }

        /// <summary>Opens the unit picker for <paramref name="p"/>; a page with its own dialog overrides it.</summary>
        protected virtual void OpenUnitPicker(ProductItem p)
        {
            SelectedUnitItem = p;
            IsUnitPickerOpen = true;
        }

        protected Task OnUnitTriggerClick(ProductItem p, bool canSwitch)
        {
            if (canSwitch && p != null) OpenUnitPicker(p);
            return Task.CompletedTask;
        }

        /// <summary>Enter or Space on the unit cell works as a click.</summary>
        protected Task OnUnitTriggerKeyDown(KeyboardEventArgs e, ProductItem p, bool canSwitch)
        {
            if (e != null && (e.Key == "Enter" || e.Key == " ")) return OnUnitTriggerClick(p, canSwitch);
            return Task.CompletedTask;
        }
        #endregion
    }
}
