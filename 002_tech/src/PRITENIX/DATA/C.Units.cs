namespace PRITENIX.DATA
{
    /// <summary>
    /// Unit conversions of quantities and prices between a product's base unit, a metric unit and the pack.
    /// Moved here from Page_L7_Komodity so that the product pages (through ProductFunctionsComponentWithUnitChange)
    /// and COMPONENT_UnitPickerDialog share one copy.
    /// </summary>
    public static partial class C
    {
        /// <summary>
        /// Velikost balení, výchozí 1
        /// </summary>
        public static decimal GetPackSize(object? count)
        {
            // A non-numeric, zero or negative pack size is treated as 1.
            if (!QtyHelpers.TryGetDecimal(count, out var n) || n <= 0m) return 1m;
            return n;
        }

        /// <summary>
        /// This converts a base quantity into the selected unit. For "bal" it divides by the pack size,
        /// so 50 base with pack 20 gives 2.5. Otherwise it multiplies by the factor from TryGetFactor.
        /// With no pack size or no known factor, the quantity is returned unchanged.
        /// </summary>
        public static decimal QtyInSelectedEx(decimal qtyInBase, string baseUnit, string selected, decimal? packToBase)
        {
            // Both units are normalized before comparing. UnitsToBaseEx and BaseToUnitsEx compare the
            // raw strings instead.
            selected = NormalizeUnit(selected);
            baseUnit = NormalizeUnit(baseUnit);

            if (selected.Equals("bal", StringComparison.OrdinalIgnoreCase))
            {
                // Balení → 1 balení = packToBase bazového
                if (!packToBase.HasValue || packToBase.Value <= 0) return qtyInBase; // fallback
                return qtyInBase / packToBase.Value;
            }
            if (!TryGetFactor(baseUnit, selected, out var factor)) return qtyInBase;
            return qtyInBase * factor;
        }

        // Velikost balení v základních jednotkách
        public static decimal PackSizeBaseOf(ProductItem? p)
        {
            // už přijde normalizované z enrich; jen fallbacky
            return p?.PackToBase is > 0m ? p.PackToBase.Value
                 : GetPackSize(p?.ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI);
        }

        /// <summary>
        /// This is the inverse of QtyInSelectedEx. For "bal" it multiplies by the pack size, treating a
        /// non-positive pack as 1. Otherwise it divides by the same factor. A missing or non-positive
        /// factor leaves the quantity unchanged.
        /// </summary>
        public static decimal UnitsToBaseEx(decimal qtySel, string baseUnit, string selected, decimal packToBase)
        {
            if (IsBaleni(selected))
                return qtySel * (packToBase > 0 ? packToBase : 1m);

            if (!TryGetFactor(baseUnit, selected, out var factor) || factor <= 0)
                return qtySel;

            return qtySel / factor;
        }

        /// <summary>
        /// This is the same direction as QtyInSelectedEx but takes a plain pack size. A non-positive
        /// pack size or factor returns the quantity unchanged.
        /// </summary>
        public static decimal BaseToUnitsEx(decimal qtyBase, string baseUnit, string selected, decimal packToBase)
        {
            if (IsBaleni(selected))
            {
                if (packToBase <= 0) return qtyBase;
                return qtyBase / packToBase; // počet balení (může být i zlomek)
            }

            if (!TryGetFactor(baseUnit, selected, out var factor) || factor <= 0)
                return qtyBase;

            return qtyBase * factor; // ks→g/ml apod.
        }

        /// <summary>
        /// POhlíží na množství v bazových jednotkách tak, že chce zjistit 
        /// - "Poslední" vždy větší nebo stejné integerové číslo větší než stávající na vybrané jednotce
        /// - pokud je vybraná jednotka "bal", tak se snaží o integerové číslo
        /// - pokud je vybraná jednotka jiná než bal, takto se snaží o opků dané nastavení v MDB "ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI"
        /// </summary>
        /// <param name="currentInSelectedUnit"></param>
        /// <param name="baseUnit"></param>
        /// <param name="selectedUnit"></param>
        /// <param name="packSizeBase"></param>
        /// <returns></returns>
        public static decimal NextValidIntegerSelectedQty(decimal currentInSelectedUnit, string baseUnit, string selectedUnit, decimal packSizeBase)
        {
            // Cílíme VŽDY na "Poslední"
            decimal candidate = Math.Ceiling(QtyInSelectedEx(currentInSelectedUnit, baseUnit, selectedUnit, packSizeBase));

            if (packSizeBase <= 0 || IsBaleni(selectedUnit)) return candidate;

            int safeties = 0;
            while (!IsMultipleOf(UnitsToBaseEx(candidate, baseUnit, selectedUnit, packSizeBase), packSizeBase))
            {
                candidate += 1;
                // The loop is capped at 5000 steps. After that the candidate is returned even if it is
                // not a pack multiple.
                if (++safeties > 5000) break;
            }

            return candidate;
        }

        /// <summary>
        /// Pomocná metoda volaná v "NextValidIntegerSelectedQty" - zjišťuje zdali je hodnota v násobku
        /// </summary>
        /// <param name="value"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public static bool IsMultipleOf(decimal value, decimal step)
        {
            // The tolerance absorbs decimal residue after unit conversion on either side of a
            // multiple. For example, 59.99999999 against step 20 leaves a remainder 1e-8 short of 20
            // and counts as a multiple. A zero step accepts any value.
            if (step == 0) return true;
            const decimal EPS = 0.0000001m;
            var rem = value % step;
            if (rem == 0) return true;
            return Math.Abs(rem) <= EPS || Math.Abs(rem - step) <= EPS;
        }

        /// <summary>
        /// A price per base unit as a price per selected unit, the inverse of QtyInSelectedEx: for "bal" it
        /// multiplies by the pack size, otherwise it divides by the factor. Unknown conversions leave it unchanged.
        /// </summary>
        public static decimal PricePerSelectedEx(decimal priceBase, string baseUnit, string selectedUnit, decimal? packToBase)
        {
            if (IsBaleni(selectedUnit))
                return packToBase is > 0m ? priceBase * packToBase.Value : priceBase;
            if (!TryGetFactor(baseUnit, selectedUnit, out var factor) || factor <= 0m) return priceBase;
            return priceBase / factor;
        }
    }
}
