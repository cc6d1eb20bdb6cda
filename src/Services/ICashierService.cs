/*
 * Declares the cashier operations: reading and setting the running balance, and creating,
 * cancelling, checking and querying a day's closure together with that day's sales totals, prize
 * totals and transactions.
 */
using LoteriasApp.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LoteriasApp.Services
{
    public interface ICashierService
    {
        Task<decimal> GetCurrentBalanceAsync();
        Task<bool> UpdateBalanceAsync(decimal newBalance);
        
        // Cierre de caja
        Task<CashierRecord> CreateClosureAsync(DateTime date, decimal commission, decimal cashTaken, string notes);
        Task<bool> CancelClosureAsync(int recordId, string reason);
        Task<bool> HasClosureAsync(DateTime date);
        /// <summary>
        /// Returns both totals for the date together as a named tuple of Sales and Prizes.
        /// </summary>
        Task<(decimal Sales, decimal Prizes)> GetDayTotalsAsync(DateTime date);
        Task<CashierRecord> GetDayClosureAsync(DateTime date);
        Task<List<CashierTransaction>> GetDayTransactionsAsync(DateTime date);
    }
}
