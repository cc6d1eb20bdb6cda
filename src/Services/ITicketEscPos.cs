/*
 * Declares building printable ticket bytes from text, with optional QR and logo.
 */
namespace LoteriasApp.Services
{
    public interface ITicketEscPos
    {
        byte[] Construir(string textoDelTicket, string? qr = null, byte[]? logo = null);
    }
}
