/*
 * Holds the app's single shared SQLite connection in a static field. InitializeAsync opens the
 * database file in the app data folder and creates the model tables. GetConnection only hands out
 * that field, so it returns null until initialization has succeeded.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using SQLite;
using LoteriasApp.Models;

namespace LoteriasApp.Services
{
    public static class DatabaseService
    {
        private static SQLiteAsyncConnection _database;

        public static async Task InitializeAsync()
        {
            try
            {
                // Once a connection exists, a later call returns here, so the table setup runs
                // only once after a successful start.
                if (_database != null)
                    return;

                // storeDateTimeAsTicks stores DateTime values as tick counts, which the services'
                // date-range queries compare.
                _database = new SQLiteAsyncConnection(
                    Path.Combine(FileSystem.AppDataDirectory, "loteriasappdbx.db3"),
                    storeDateTimeAsTicks: true
                );

                // Crear todas las tablas
                await _database.CreateTableAsync<CashierBalance>();
                await _database.CreateTableAsync<CashierRecord>();
                await _database.CreateTableAsync<CashierRecordDetail>();
                await _database.CreateTableAsync<CashierTransaction>();
                await _database.CreateTableAsync<CloseRecord>();
                await _database.CreateTableAsync<Lottery>();
                await _database.CreateTableAsync<LotteryClosingLog>();
                await _database.CreateTableAsync<LotteryClosure>();
                await _database.CreateTableAsync<LotteryDayStatus>();
                await _database.CreateTableAsync<LotteryDayTickets>();
                await _database.CreateTableAsync<LotteryMode>();
                await _database.CreateTableAsync<LotteryResult>();
                await _database.CreateTableAsync<LotterySalesRecord>();
                await _database.CreateTableAsync<LotterySchedule>();
                await _database.CreateTableAsync<Restriction>();
                await _database.CreateTableAsync<Settings>();
                await _database.CreateTableAsync<SyncQueueItem>();
                await _database.CreateTableAsync<Ticket>();
                await _database.CreateTableAsync<TicketDetail>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error initializing database: {ex.Message}");
                // The field is cleared before rethrowing so that a failed start leaves no
                // half-set-up connection and a later call can try again.
                _database = null;
                throw;
            }
        }

        public static SQLiteAsyncConnection GetConnection()
        {
            return _database;
        }
    }
}
