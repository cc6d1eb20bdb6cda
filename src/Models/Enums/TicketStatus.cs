namespace LoteriasApp.Models.Enums
{
    /// <summary>
    /// Closed, Winner and Loser follow a draw, and Paid applies after a win.
    /// </summary>
    public enum TicketStatus
    {
        Active,
        Closed,         // Jugada pasada - ya se sortearon los números
        Winner,         // Ganador - tiene premio
        Loser,          // Perdedor - no ganó
        Paid,           // Premio cobrado
        Cancelled
    }
}
