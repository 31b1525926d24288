namespace PRITENIX.DATA
{
    /// <summary>Units of quantity: which units a product can be ordered in and how they convert.</summary>
    public static partial class C
    {
        /// <summary>The pack ("balení") as a unit.</summary>
        public const string Baleni = "bal";

        // Metric units by group, in the group's smallest unit.
        private static readonly Dictionary<string, (string Group, decimal Scale)> Metric = new()
        {
            ["g"] = ("mass", 1m), ["kg"] = ("mass", 1000m), ["t"] = ("mass", 1_000_000m),
            ["ml"] = ("volume", 1m), ["l"] = ("volume", 1000m),
        };

        /// <summary>Unit as compared: trimmed, lower case, without a trailing dot ("Kg." → "kg").</summary>
        public static string NormalizeUnit(string unit) => (unit ?? "").Trim().TrimEnd('.').ToLowerInvariant();

        /// <summary>True for the pack, "bal" in any case (as the pages compare it: the raw string, not normalized).</summary>
        public static bool IsBaleni(string unit) => !string.IsNullOrWhiteSpace(unit) && unit.Equals(Baleni, StringComparison.OrdinalIgnoreCase);

        /// <summary>Factor for quantities: qty in <paramref name="to"/> = qty in <paramref name="from"/> × factor.</summary>
        public static bool TryGetFactor(string from, string to, out decimal factor)
        {
            from = NormalizeUnit(from);
            to = NormalizeUnit(to);
            factor = 1m;
            if (from == to) return from != "";
            if (!Metric.TryGetValue(from, out var f) || !Metric.TryGetValue(to, out var t) || f.Group != t.Group) return false;
            factor = f.Scale / t.Scale;
            return true;
        }

        /// <summary>
        /// How much of <paramref name="baseUnit"/> one pack holds when it holds
        /// <paramref name="unitsPerPack"/> of <paramref name="unit"/>; false without a pack size or a conversion.
        /// </summary>
        public static bool TryComputePackToBaseGroup(string baseUnit, decimal? unitsPerPack, string unit, out decimal packToBase)
        {
            packToBase = 0m;
            if (unitsPerPack is not > 0m || !TryGetFactor(unit, baseUnit, out var factor)) return false;
            packToBase = unitsPerPack.Value * factor;
            return true;
        }

        /// <summary>
        /// The units a product can be ordered in: its base unit, its default unit, the unit of the
        /// MDB alternative ("unit = name, factor", e.g. "kg = ztekuceni_kg_na_l, 0,6") and the pack
        /// when a pack holds more than one base unit.
        /// </summary>
        public static List<string> GetAlternativniJednotky(string baseUnit, string defaultUnit, string mdbAlternative, decimal? unitsPerPack)
        {
            var units = new List<string>();
            void Add(string u)
            {
                u = u?.Trim() ?? "";
                if (u != "" && !units.Any(x => NormalizeUnit(x) == NormalizeUnit(u))) units.Add(u);
            }
            Add(baseUnit);
            Add(defaultUnit);
            if (!string.IsNullOrWhiteSpace(mdbAlternative) && mdbAlternative.Contains('='))
                Add(mdbAlternative[..mdbAlternative.IndexOf('=')]);
            if (unitsPerPack > 1m) Add(Baleni);
            return units;
        }
    }
}
