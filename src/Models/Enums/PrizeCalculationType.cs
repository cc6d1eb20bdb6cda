namespace LoteriasApp.Models.Enums
{
    /// <summary>
    /// A zero-initialised value reads as Fixed, the first member.
    /// </summary>
    public enum PrizeCalculationType
    {
        Fixed,      // Multiplicador fijo (ej: x80, x15)
        Multiplier, // Multiplicador dinámico
        Percentage  // Porcentaje del pozo
    }
}
