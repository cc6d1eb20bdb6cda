/*
 * Keeps the daily cash register: it totals a day's CashierTransaction rows into income and
 * expenses, turns them into a CashierRecord closure with commission and cash taken out, and lets
 * the latest closure be cancelled. Days are matched with a half-open window from midnight to the
 * next midnight. The running balance is read from the most recent active closure, while each
 * closure or cancellation also writes a balance into the single Settings row. A day can have only
 * one active closure, and a closure can be cancelled only while no later active closure exists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using LoteriasApp.Models;
using LoteriasApp.Models.Enums;

namespace LoteriasApp.Services
{
    /// <summary>
    /// Servicio para gestionar la caja diaria.
    /// Calcula el neto real del día: ingresos - egresos - comisión.
    /// </summary>
    public class CashierService : ICashierService
    {
        private readonly SQLiteAsyncConnection _conn;
        private readonly IMessageService _messageService;

        public CashierService(IMessageService messageService)
        {
            _messageService = messageService;
            // The connection is taken once, here, so DatabaseService.InitializeAsync must have
            // finished before this service is built, or the field stays null.
            _conn = DatabaseService.GetConnection();
        }

        // ─────────────────────────────────────────────
        //  Saldo
        // ─────────────────────────────────────────────

        public async Task<decimal> GetCurrentBalanceAsync()
        {
            // The balance comes from the active closure with the latest CloseDate, not from
            // Settings, and is 0 when there is no active closure. Cancelled closures are skipped,
            // so after a cancellation the previous active closure's ClosingBalance becomes
            // current.
            var lastRecord = await _conn.Table<CashierRecord>()
                .Where(r => r.Status == CashierRecordStatus.Active)
                .OrderByDescending(r => r.CloseDate)
                .FirstOrDefaultAsync();

            return lastRecord?.ClosingBalance ?? 0;
        }

        public async Task<bool> UpdateBalanceAsync(decimal newBalance)
        {
            try
            {
                // Settings is treated as a single row: the first one found is updated, and when
                // the table is empty one is inserted first. Any exception makes the method return
                // false instead of throwing.
                var settings = await _conn.Table<Settings>().FirstOrDefaultAsync();
                if (settings == null)
                {
                    settings = new Settings();
                    await _conn.InsertAsync(settings);
                }
                settings.CurrentBalance = newBalance;
                await _conn.UpdateAsync(settings);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // ─────────────────────────────────────────────
        //  Cierres
        // ─────────────────────────────────────────────

        /// <summary>
        /// Crea un cierre diario.
        /// El balance del cierre es el NETO real del período:
        /// neto = ingresos - egresos - comisión
        /// closingBalance = openingBalance + neto - cashTaken
        /// </summary>
        public async Task<CashierRecord> CreateClosureAsync(
            DateTime date, decimal commission, decimal cashTaken, string notes)
        {
            // Only one active closure per calendar day; a cancelled closure does not block a new
            // one.
            if (await HasClosureAsync(date))
                throw new Exception("Ya existe un cierre para esta fecha");

            var (income, expenses) = await GetDayTotalsAsync(date);
            // Commission arrives as a percentage. Example: income 1000, expenses 300, commission
            // 10 gives commissionAmount 100 and net 600; with an opening balance of 200 and
            // cashTaken 500, the closing balance is 300.
            var commissionAmount = income * (commission / 100m);
            var net              = income - expenses - commissionAmount;

            var openingBalance = await GetCurrentBalanceAsync();
            var closingBalance = openingBalance + net - cashTaken;

            var record = new CashierRecord
            {
                CloseDate          = date,
                OpeningBalance     = openingBalance,
                TotalSales         = income,
                TotalPayments      = expenses,
                Commission         = commission,
                CommissionAmount   = commissionAmount,
                NetBalance         = net,          // ← neto real del día
                CashTaken          = cashTaken,
                ClosingBalance     = closingBalance,
                Notes              = notes,
                Status             = CashierRecordStatus.Active
            };

            await _conn.InsertAsync(record);

            // Actualizar el saldo global de la caja
            await UpdateBalanceAsync(closingBalance);

            return record;
        }

        public async Task<bool> CancelClosureAsync(int recordId, string reason)
        {
            var record = await _conn.GetAsync<CashierRecord>(recordId)
                ?? throw new Exception("Registro no encontrado");

            if (record.Status == CashierRecordStatus.Cancelled)
                throw new Exception("El registro ya está anulado");

            // Cancellation is refused while any active closure has a later CloseDate, so only the
            // most recent active closure can be undone.
            var hasLaterClosures = await _conn.Table<CashierRecord>()
                .Where(r => r.CloseDate > record.CloseDate && r.Status == CashierRecordStatus.Active)
                .CountAsync() > 0;

            if (hasLaterClosures)
                throw new Exception("Existen cierres posteriores");

            // The record is kept and marked Cancelled with a time and reason. The other queries
            // filter on Active, so it drops out of the balance and out of the one-per-day check.
            record.Status           = CashierRecordStatus.Cancelled;
            record.CancelledDate    = DateTime.Now;
            record.CancellationReason = reason;

            await _conn.UpdateAsync(record);

            // Restaurar el saldo a la apertura del día cancelado
            await UpdateBalanceAsync(record.OpeningBalance);

            return true;
        }

        public async Task<bool> HasClosureAsync(DateTime date)
        {
            // For a date at 15:30 the window matches CloseDate from 00:00 that day up to, but not
            // including, 00:00 the next day.
            var dayStart = date.Date;
            var dayEnd   = dayStart.AddDays(1);

            return await _conn.Table<CashierRecord>()
                .Where(r => r.CloseDate >= dayStart && r.CloseDate < dayEnd && r.Status == CashierRecordStatus.Active)
                .CountAsync() > 0;
        }

        /// <summary>
        /// Ingresos y egresos reales del día en CashierTransactions.
        /// Si IsIncome → ingreso, si no → egreso.
        /// </summary>
        public async Task<(decimal Sales, decimal Prizes)> GetDayTotalsAsync(DateTime date)
        {
            // Sums are taken in memory over the day's transactions, and an empty day gives (0, 0).
            // The tuple names Sales and Prizes hold income and expenses.
            var txs = await GetDayTransactionsAsync(date);

            var income   = txs.Where(t =>  t.IsIncome).Sum(t => t.Amount);
            var expenses = txs.Where(t => !t.IsIncome).Sum(t => t.Amount);

            return (income, expenses);
        }

        public async Task<CashierRecord?> GetDayClosureAsync(DateTime date)
        {
            var dayStart = date.Date;
            var dayEnd   = dayStart.AddDays(1);

            // Returns the first active closure for the day, or null. CreateClosureAsync refuses a
            // second active closure for the same day, so normally there is at most one match.
            return await _conn.Table<CashierRecord>()
                .Where(r => r.CloseDate >= dayStart && r.CloseDate < dayEnd && r.Status == CashierRecordStatus.Active)
                .FirstOrDefaultAsync();
        }

        public async Task<List<CashierTransaction>> GetDayTransactionsAsync(DateTime date)
        {
            var dayStart = date.Date;
            var dayEnd   = dayStart.AddDays(1);

            return await _conn.Table<CashierTransaction>()
                .Where(t => t.TransactionDate >= dayStart && t.TransactionDate < dayEnd)
                .OrderBy(t => t.TransactionDate)
                .ToListAsync();
        }
    }
}
