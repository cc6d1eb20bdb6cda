/*
 * Declares PDF generation for tickets, day closes and cashier closures by id, and for a ticket
 * built from text.
 */
using LoteriasApp.Models;
using System.Threading.Tasks;

namespace LoteriasApp.Services
{
    public interface IPdfService
    {
        Task<byte[]> GenerateTicketPdfAsync(int ticketId);
        Task<byte[]> GenerateCloseDayPdfAsync(int closeDayId);
        /// <summary>
        /// A call with only a ticket id binds to the one-parameter overload above, because C#
        /// prefers the candidate that needs no omitted optional arguments.
        /// </summary>
        Task<byte[]> GenerateTicketPdfAsync(int ticketId, Ticket ticketData = null, List<TicketDetail> detailsData = null);
        Task<byte[]> GenerateCashierClosurePdfAsync(int recordId);
        Task<byte[]> GenerateTicketPdfFromTextAsync(string ticketText, string qrContent = null);
    }
}
