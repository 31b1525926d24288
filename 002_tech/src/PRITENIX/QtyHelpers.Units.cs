using PRITENIX.DATA;

namespace PRITENIX
{
    /// <summary>Quantities between the stored whole number (base units) and the number shown and typed in.</summary>
    public static partial class QtyHelpers
    {
        /// <summary>The stored quantity as shown: <paramref name="internalQty"/> / <paramref name="factor"/> (factor 1 = as stored).</summary>
        public static decimal ToUi(ProductItem item, int internalQty, int factor)
            => factor > 0 ? (decimal)internalQty / factor : internalQty;

        /// <summary>A shown quantity as stored: × <paramref name="factor"/>, rounded half away from zero.</summary>
        public static int ToInternal(ProductItem item, decimal uiQty, int factor)
            => (int)Math.Round(uiQty * (factor > 0 ? factor : 1), 0, MidpointRounding.AwayFromZero);

        /// <summary>
        /// The factor by which a price per unit is split when a pack holds exactly 1, 10, 100 or 1000 base units
        /// and the unit can be switched; 0 otherwise.
        /// </summary>
        public static decimal PackageAndFormat(int? packToBase, bool canSwitch)
            => canSwitch && packToBase is 1 or 10 or 100 or 1000 ? packToBase.Value : 0m;
    }
}
