namespace LoteriasApp.Models.Enums
{
    /// <summary>
    /// Global is the default (0); LotteryNumber narrows by both lottery and number.
    /// </summary>
    public enum RestrictionType
    {
        Global,         // Aplica a todas las loterías
        Lottery,        // Aplica a una lotería específica
        Number,         // Aplica a un número específico (todas las loterías)
        LotteryNumber   // Aplica a un número en una lotería específica
    }
}
