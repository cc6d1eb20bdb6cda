/*
 * Runs each lottery's daily cycle in the SQLite store. A LotteryDayStatus row per lottery and date
 * goes from Open to Closed, then to ResultsPending once winning numbers are set, then to
 * ResultsProcessed after the tickets are graded. Public operations get that row through
 * GetOrCreateStatusAsync, check its state and today's weekday schedule, write the change and
 * append a LotteryClosingLog entry through LogAction. Closing also recomputes the day's ticket
 * totals, and grading hands the match and prize arithmetic to the prize service. Most public
 * operations catch their failures and report them through the message service, returning false or
 * an empty result instead of throwing.
 */
using LoteriasApp.Models;
using LoteriasApp.Models.Enums;
using SQLite;

namespace LoteriasApp.Services
{
    public class LotteryService : ILotteryService
    {
        /// <summary>
        /// Taken once at construction from DatabaseService and used for every query and write in
        /// this class.
        /// </summary>
        private readonly SQLiteAsyncConnection _conn;
        private readonly IMessageService _messageService;
        /// <summary>
        /// Supplies the per-detail match count and prize used in ProcessResultsAsync, and the play
        /// validation that ValidatePlayAsync forwards to.
        /// </summary>
        private readonly IPrizeCalculationService _prizeService;
        public LotteryService(IMessageService messageService, IPrizeCalculationService prizeService)
        {
            _conn = DatabaseService.GetConnection();
            _messageService = messageService;
            _prizeService = prizeService;
        }

        /// <summary>
        /// Returns the status row for the lottery on the calendar day of selectedDate, inserting an
        /// Open row stamped with the current time when none exists; the time of day in selectedDate
        /// is dropped before matching.
        /// </summary>
        public async Task<LotteryDayStatus> GetOrCreateLotteryStatusAsync(
        Lottery lottery,
        LotterySchedule schedule,
        DateTime selectedDate)
        {
            var status = await _conn.Table<LotteryDayStatus>()
                        .Where(s => s.LotteryId == lottery.Id &&
                               s.Date == selectedDate.Date)
                        .FirstOrDefaultAsync();

            if (status == null)
            {
                status = new LotteryDayStatus
                {
                    LotteryId = lottery.Id,
                    Date = selectedDate.Date,
                    Status = LotteryStatus.Open,
                    OpenTime = DateTime.Now
                };
                await _conn.InsertAsync(status);
            }

            return status;
        }
        /// <summary>
        /// Returns the stored ticket totals for the lottery and day, or null when no row exists;
        /// within this class such rows are written only by UpdateDayStatisticsAsync when a lottery
        /// is closed.
        /// </summary>
        public async Task<LotteryDayTickets> GetDayStatsAsync(int lotteryId, DateTime date)
        {
            return await _conn.Table<LotteryDayTickets>()
                .Where(t => t.LotteryId == lotteryId &&
                           t.Date == date.Date)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Lists every status row for the day, then adds an Open row, with an automatic "open" log
        /// entry, for each active lottery that has none. The result covers all active lotteries
        /// plus any existing rows for inactive ones. On any failure an alert is shown and an empty
        /// list is returned, even if some rows were already inserted.
        /// </summary>
        public async Task<List<LotteryDayStatus>> GetLotteryStatusesAsync(DateTime date)
        {
            try
            {
                var statuses = await _conn.Table<LotteryDayStatus>()
                    .Where(s => s.Date == date.Date)
                    .ToListAsync();

                // Obtener todas las loterías activas
                var lotteries = await _conn.Table<Lottery>()
                    .Where(l => l.IsActive)
                    .ToListAsync();

                // Verificar cada lotería
                foreach (var lottery in lotteries)
                {
                    if (!statuses.Any(s => s.LotteryId == lottery.Id))
                    {
                        var newStatus = new LotteryDayStatus
                        {
                            LotteryId = lottery.Id,
                            Date = date.Date,
                            Status = LotteryStatus.Open,
                            OpenTime = DateTime.Now
                        };
                        await _conn.InsertAsync(newStatus);
                        // Appending keeps the returned list in step with the table without a
                        // second query.
                        statuses.Add(newStatus);
                        await LogAction(lottery.Id, "open", true, "Auto-apertura al inicio del día");
                    }
                }

                return statuses;
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Error", $"Error al obtener estados: {ex.Message}", "OK");
                return new List<LotteryDayStatus>();
            }
        }

        /// <summary>
        /// Reopens a lottery that is Closed for today. This is allowed only when today's schedule
        /// row exists, is not marked closed, and the current time lies inside StartTime to EndTime
        /// inclusive. The notes argument replaces any earlier notes. Every rejection or error is
        /// reported through the message service and returns false.
        /// </summary>
        public async Task<bool> OpenLotteryAsync(int lotteryId, string notes = null)
        {
            try
            {
                var lottery = await _conn.GetAsync<Lottery>(lotteryId);
                if (lottery == null)
                    throw new Exception("Lotería no encontrada");

                var today = DateTime.Today;
                // A day with no status row gets a new Open row here, so the Closed check below
                // rejects it; opening only applies to a lottery already closed earlier today.
                var status = await GetOrCreateStatusAsync(lotteryId, today);

                if (status.Status != LotteryStatus.Closed)
                    throw new Exception("La lotería no está cerrada");

                // Verificar horarios
                var schedule = await _conn.Table<LotterySchedule>()
                    .Where(s => s.LotteryId == lotteryId && s.DayOfWeek == today.DayOfWeek.ToString())
                    .FirstOrDefaultAsync();

                // Schedules are matched by the English weekday name from DayOfWeek.ToString(), for
                // example "Monday", so stored DayOfWeek values must use that exact spelling.
                if (schedule == null || schedule.IsClosed)
                    throw new Exception("La lotería no opera este día");

                var currentTime = DateTime.Now.TimeOfDay;
                // Both bounds are inclusive: with StartTime 08:00 and EndTime 20:00, opening at
                // 20:00:00 passes and at 20:00:01 fails.
                if (currentTime < schedule.StartTime || currentTime > schedule.EndTime)
                    throw new Exception("Fuera del horario permitido");

                status.Status = LotteryStatus.Open;
                status.OpenTime = DateTime.Now;
                status.Notes = notes;

                await _conn.UpdateAsync(status);
                // The log entry is written with isAutomatic false whatever the caller.
                await LogAction(lotteryId, "open", false, notes);

                return true;
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Error", $"Error al abrir lotería: {ex.Message}", "OK");
                return false;
            }
        }

        /// <summary>
        /// Moves today's Open status to Closed, recording the close time, the notes and whether the
        /// close was automatic. It then logs the close and refreshes the day's ticket totals.
        /// </summary>
        public async Task<bool> CloseLotteryAsync(int lotteryId, bool isAutomatic = false, string notes = null)
        {
            try
            {
                var lottery = await _conn.GetAsync<Lottery>(lotteryId);
                if (lottery == null)
                    throw new Exception("Lotería no encontrada");

                var today = DateTime.Today;
                // If no row exists for today, the one created here starts Open, so the close goes
                // ahead.
                var status = await GetOrCreateStatusAsync(lotteryId, today);

                if (status.Status != LotteryStatus.Open)
                    throw new Exception("La lotería no está abierta");

                status.Status = LotteryStatus.Closed;
                status.CloseTime = DateTime.Now;
                status.Notes = notes;
                // AutoClosed and ManualClose are always set as opposites from isAutomatic.
                status.AutoClosed = isAutomatic;
                status.ManualClose = !isAutomatic;

                await _conn.UpdateAsync(status);
                // The status and the log are written before the statistics step; if that step
                // throws, the lottery stays Closed, yet the method still reports an error and
                // returns false.
                await LogAction(lotteryId, "close", isAutomatic, notes);

                // Actualizar estadísticas del día
                await UpdateDayStatisticsAsync(lotteryId, today);

                return true;
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Error", $"Error al cerrar lotería: {ex.Message}", "OK");
                return false;
            }
        }

        /// <summary>
        /// Stores the winning numbers for today and marks the day ResultsPending. Accepting
        /// ResultsPending as well as Closed lets the numbers be replaced until ProcessResultsAsync
        /// runs. No log entry is written.
        /// </summary>
        public async Task<bool> SetWinningNumbersAsync(int lotteryId, string numbers, string notes = null)
        {
            try
            {
                var lottery = await _conn.GetAsync<Lottery>(lotteryId);
                if (lottery == null)
                    throw new Exception("Lotería no encontrada");

                var today = DateTime.Today;
                var status = await GetOrCreateStatusAsync(lotteryId, today);

                if (status.Status != LotteryStatus.Closed && status.Status != LotteryStatus.ResultsPending)
                    throw new Exception("La lotería debe estar cerrada");

                status.Status = LotteryStatus.ResultsPending;
                status.WinningNumbers = numbers;
                status.Notes = notes;

                await _conn.UpdateAsync(status);
                return true;
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Error", $"Error al establecer números ganadores: {ex.Message}", "OK");
                return false;
            }
        }

        /// <summary>
        /// Grades today's Active tickets for one lottery against the stored winning numbers. It
        /// then records the totals on the status and moves it to ResultsProcessed, so a second run
        /// is rejected by the ResultsPending check.
        /// </summary>
        public async Task<bool> ProcessResultsAsync(int lotteryId)
        {
            try
            {
                var lottery = await _conn.GetAsync<Lottery>(lotteryId);
                if (lottery == null)
                    throw new Exception("Lotería no encontrada");

                var today = DateTime.Today;
                var status = await GetOrCreateStatusAsync(lotteryId, today);

                if (status.Status != LotteryStatus.ResultsPending)
                    throw new Exception("La lotería no está lista para procesar");

                if (string.IsNullOrWhiteSpace(status.WinningNumbers))
                    throw new Exception("No hay números ganadores");

                // Obtener modo de lotería
                var mode = await _conn.GetAsync<LotteryMode>(lottery.ModeId);
                if (mode == null)
                    throw new Exception("Modo de lotería no encontrado");

                // Obtener tickets activos del día
                var dayStart = today;
                // Tickets are selected by creation time in the half-open range from today 00:00 to
                // tomorrow 00:00, so a ticket made at 23:59:59 counts and one made at midnight
                // belongs to the next day.
                var dayEnd = today.AddDays(1);

                var tickets = await _conn.Table<Ticket>()
                    .Where(t => t.CreatedDate >= dayStart &&
                               t.CreatedDate < dayEnd &&
                               t.Status == TicketStatus.Active)
                    .ToListAsync();

                // Obtener detalles de tickets para esta lotería
                var details = await _conn.Table<TicketDetail>()
                    .Where(d => d.LotteryId == lotteryId)
                    .ToListAsync();

                int totalProcessed = 0;
                int totalWinners = 0;
                decimal totalPrizes = 0;

                foreach (var ticket in tickets)
                {
                    // Details are loaded for this lottery across all dates and matched to tickets
                    // here by TicketId. Tickets with no detail for this lottery are skipped, keep
                    // their status and are not counted.
                    var ticketDetails = details.Where(d => d.TicketId == ticket.Id).ToList();
                    if (ticketDetails.Count == 0) continue;
                    bool isWinner = false;
                    decimal ticketPrize = 0;

                    foreach (var detail in ticketDetails)
                    {
                        // The prize service returns the match count and prize for one played
                        // detail; a detail wins only when both are positive, and only winning
                        // details are written back.
                        var (matches, prizeAmount) = await _prizeService.CalculateMatchesAndPrizeAsync(
                            mode,
                            detail.NumberPlayed,
                            status.WinningNumbers,
                            detail.Amount);

                        if (matches > 0 && prizeAmount > 0)
                        {
                            detail.IsWinner = true;
                            detail.MatchedNumbers = matches;
                            detail.WinningAmount = prizeAmount;
                            ticketPrize += prizeAmount;
                            isWinner = true;
                            await _conn.UpdateAsync(detail);
                        }
                    }

                    // A ticket wins if any of its details won, and its WinningAmount is the sum of
                    // those prizes. For example, details paying 50 and 0 give a Winner ticket with
                    // 50, while all zeros give Loser.
                    if (isWinner)
                    {
                        ticket.Status = TicketStatus.Winner;
                        ticket.WinningAmount = ticketPrize;
                        totalWinners++;
                        totalPrizes += ticketPrize;
                    }
                    else
                    {
                        ticket.Status = TicketStatus.Loser;
                    }

                    // Each ticket and detail is updated separately, without a transaction, so an
                    // error midway leaves earlier rows graded while the status stays
                    // ResultsPending.
                    await _conn.UpdateAsync(ticket);
                    totalProcessed++;
                }

                // Actualizar estado
                status.Status = LotteryStatus.ResultsProcessed;
                status.LastProcessed = DateTime.Now;
                // TicketsProcessed counts only tickets that had at least one detail for this
                // lottery.
                status.TicketsProcessed = totalProcessed;
                status.WinningTickets = totalWinners;
                status.TotalPrizes = totalPrizes;

                await _conn.UpdateAsync(status);
                await LogAction(lotteryId, "process", false, $"Procesados {totalProcessed} tickets, {totalWinners} ganadores");

                return true;
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Error", $"Error al procesar resultados: {ex.Message}", "OK");
                return false;
            }
        }

        /// <summary>
        /// Automatically closes every lottery whose status today is Open once the current time
        /// reaches its schedule's EndTime; lotteries with no schedule row for today stay open.
        /// </summary>
        public async Task ProcessAutoClosuresAsync()
        {
            try
            {
                var now = DateTime.Now;
                var today = now.Date;
                var currentTime = now.TimeOfDay;

                // Obtener todas las loterías abiertas
                var openLotteries = await _conn.Table<LotteryDayStatus>()
                    .Where(s => s.Date == today && s.Status == LotteryStatus.Open)
                    .ToListAsync();

                foreach (var status in openLotteries)
                {
                    // Verificar si la lotería ya pasó su hora de cierre
                    var schedule = await _conn.Table<LotterySchedule>()
                        .Where(s => s.LotteryId == status.LotteryId &&
                               s.DayOfWeek == today.DayOfWeek.ToString())
                        .FirstOrDefaultAsync();

                    if (schedule != null && currentTime >= schedule.EndTime)
                    {
                        // CloseLotteryAsync catches its own errors and reports them, so one failed
                        // close does not stop the remaining lotteries.
                        await CloseLotteryAsync(status.LotteryId, true, "Cierre automático por horario");
                    }
                }
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Error", $"Error al procesar cierres automáticos: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Walks the active lotteries and makes sure the day is open for each one scheduled today
        /// whose inclusive StartTime to EndTime window holds the current time.
        /// </summary>
        public async Task CheckAutoOpeningsAsync()
        {
            try
            {
                var now = DateTime.Now;
                var today = now.Date;
                var currentTime = now.TimeOfDay;

                // Obtener todas las loterías activas
                var lotteries = await _conn.Table<Lottery>()
                    .Where(l => l.IsActive)
                    .ToListAsync();

                foreach (var lottery in lotteries)
                {
                    var schedule = await _conn.Table<LotterySchedule>()
                        .Where(s => s.LotteryId == lottery.Id && s.DayOfWeek == today.DayOfWeek.ToString())
                        .FirstOrDefaultAsync();

                    if (schedule == null || schedule.IsClosed)
                        continue;

                    // Verificar si estamos en el rango horario de apertura
                    if (currentTime >= schedule.StartTime && currentTime <= schedule.EndTime)
                    {
                        // A missing row is created already Open here, which is how a new day
                        // opens; only a Closed row goes through OpenLotteryAsync, which checks the
                        // schedule again. A lottery closed before EndTime is therefore reopened by
                        // the next call inside the window, while ResultsPending and
                        // ResultsProcessed rows are left alone.
                        var status = await GetOrCreateStatusAsync(lottery.Id, today);
                        if (status.Status == LotteryStatus.Closed)
                        {
                            await OpenLotteryAsync(lottery.Id, "Apertura automática por horario");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await _messageService.ShowAlertAsync("Error", $"Error al verificar aperturas automáticas: {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Private counterpart of GetOrCreateLotteryStatusAsync keyed by id. New rows always start
        /// Open, which the state checks in the open, close and processing methods rely on.
        /// </summary>
        private async Task<LotteryDayStatus> GetOrCreateStatusAsync(int lotteryId, DateTime date)
        {
            var status = await _conn.Table<LotteryDayStatus>()
                .Where(s => s.LotteryId == lotteryId && s.Date == date.Date)
                .FirstOrDefaultAsync();

            if (status == null)
            {
                status = new LotteryDayStatus
                {
                    LotteryId = lotteryId,
                    Date = date.Date,
                    Status = LotteryStatus.Open,
                    OpenTime = DateTime.Now
                };
                await _conn.InsertAsync(status);
            }

            return status;
        }

        /// <summary>
        /// Appends a LotteryClosingLog entry dated by today's clock, not by any status date; the
        /// actions used here are "open", "close" and "process".
        /// </summary>
        private async Task LogAction(int lotteryId, string action, bool isAutomatic, string notes)
        {
            var log = new LotteryClosingLog
            {
                LotteryId = lotteryId,
                Date = DateTime.Today,
                Action = action,
                IsAutomatic = isAutomatic,
                Notes = notes,
                ActionTime = DateTime.Now
            };

            await _conn.InsertAsync(log);
        }

        /// <summary>
        /// Recomputes one lottery's ticket count and sales for the day, then inserts or updates its
        /// LotteryDayTickets row.
        /// </summary>
        private async Task UpdateDayStatisticsAsync(int lotteryId, DateTime date)
        {
            var dayStart = date.Date;
            var dayEnd = dayStart.AddDays(1);

            var stats = await _conn.Table<LotteryDayTickets>()
                .Where(t => t.LotteryId == lotteryId && t.Date == date.Date)
                .FirstOrDefaultAsync();

            // Obtener tickets no cancelados de esta fecha
            var tickets = await _conn.Table<Ticket>()
                .Where(t => t.CreatedDate >= dayStart &&
                           t.CreatedDate < dayEnd &&
                           t.Status != TicketStatus.Cancelled)
                .ToListAsync();

            var details = await _conn.Table<TicketDetail>()
                .Where(d => d.LotteryId == lotteryId)
                .ToListAsync();

            // A ticket is relevant when any of this lottery's details, from any date, points to
            // it. For example, non-cancelled tickets 1, 2 and 3 with totals 10, 20 and 30, plus
            // details naming tickets 2, 3 and 7, give TotalTickets 2 and TotalAmount 50.
            var ticketIds = details.Select(d => d.TicketId).Distinct().ToList();
            var relevantTickets = tickets.Where(t => ticketIds.Contains(t.Id));

            var totalTickets = relevantTickets.Count();
            // The sum uses each ticket's whole TotalAmount, including amounts for other lotteries
            // on the same ticket.
            var totalAmount = relevantTickets.Sum(t => t.TotalAmount);

            if (stats == null)
            {
                stats = new LotteryDayTickets
                {
                    LotteryId = lotteryId,
                    Date = date.Date,
                    TotalTickets = totalTickets,
                    TotalAmount = totalAmount,
                    LastUpdated = DateTime.Now
                };
                await _conn.InsertAsync(stats);
            }
            else
            {
                stats.TotalTickets = totalTickets;
                stats.TotalAmount = totalAmount;
                stats.LastUpdated = DateTime.Now;
                await _conn.UpdateAsync(stats);
            }
        }

        /// <summary>
        /// Maps a match count to amount times the mode's DefaultWin multiplier. IsLoto6 is checked
        /// first and pays for 1 to 6 matches, IsTripleta pays for 1 to 3, and any other mode pays
        /// only for exactly one match; anything else gives 0. For example, a Tripleta play of 10
        /// with 2 matches and DefaultWin2 of 50 gives 500.
        /// </summary>
        private decimal CalculatePrize(LotteryMode mode, int matches, decimal amount)
        {
            return mode.IsLoto6
                ? matches switch
                {
                    1 => amount * mode.DefaultWin1,
                    2 => amount * mode.DefaultWin2,
                    3 => amount * mode.DefaultWin3,
                    4 => amount * mode.DefaultWin4,
                    5 => amount * mode.DefaultWin5,
                    6 => amount * mode.DefaultWin6,
                    _ => 0
                }
                : mode.IsTripleta
                    ? matches switch
                    {
                        1 => amount * mode.DefaultWin1,
                        2 => amount * mode.DefaultWin2,
                        3 => amount * mode.DefaultWin3,
                        _ => 0
                    }
                    : matches == 1 ? amount * mode.DefaultWin1 : 0;
        }

        /// <summary>
        /// Forwards directly to the prize service, so whatever it throws reaches the caller.
        /// </summary>
        public async Task ValidatePlayAsync(int lotteryId, string numbers, decimal amount)
        {
            await _prizeService.ValidatePlayAsync(lotteryId, numbers, amount);
        }

        /// <summary>
        /// Estimates the prize for a play from how many numbers were played, using the mode's Win1
        /// to Win6 value for that count. Any failure, including an unknown lottery or mode or a
        /// null numbers string, yields 0 without an alert.
        /// </summary>
        public async Task<decimal> GetPotentialPrizeAsync(int lotteryId, string numbers, decimal amount)
        {
            try
            {
                var lottery = await _conn.GetAsync<Lottery>(lotteryId);
                if (lottery == null)
                    throw new Exception("Lotería no encontrada");

                var mode = await _conn.GetAsync<LotteryMode>(lottery.ModeId);
                if (mode == null)
                    throw new Exception("Modo de lotería no encontrado");

                // Separar los números jugados
                var playedNumbers = numbers.Split(new[] { ',', '-' }, StringSplitOptions.RemoveEmptyEntries)
                                         .Select(n => n.Trim())
                                         .ToList();
                // Numbers are split on commas and hyphens with empty pieces dropped, so "12-34"
                // and "12, 34" both count as 2 numbers; a count of 0 or above 6 pays 0.
                decimal potentialPrize = 0;

                // Calcular premio según el tipo de cálculo del modo
                switch (mode.CalculationType)
                {
                    // Fixed pays the Win value for the count and ignores the amount.
                    case PrizeCalculationType.Fixed:
                        // Premio fijo según la cantidad de números
                        potentialPrize = playedNumbers.Count switch
                        {
                            1 => mode.Win1,
                            2 => mode.Win2,
                            3 => mode.Win3,
                            4 => mode.Win4,
                            5 => mode.Win5,
                            6 => mode.Win6,
                            _ => 0
                        };
                        break;

                    case PrizeCalculationType.Multiplier:
                        // Premio = monto * multiplicador según la cantidad de números
                        var multiplier = playedNumbers.Count switch
                        {
                            1 => mode.Win1,
                            2 => mode.Win2,
                            3 => mode.Win3,
                            4 => mode.Win4,
                            5 => mode.Win5,
                            6 => mode.Win6,
                            _ => 0
                        };
                        // For example, 2 numbers with Win2 of 60 and an amount of 5 give 300.
                        potentialPrize = amount * multiplier;
                        break;

                    case PrizeCalculationType.Percentage:
                        // Premio = monto * (porcentaje/100) según la cantidad de números
                        var percentage = playedNumbers.Count switch
                        {
                            1 => mode.Win1,
                            2 => mode.Win2,
                            3 => mode.Win3,
                            4 => mode.Win4,
                            5 => mode.Win5,
                            6 => mode.Win6,
                            _ => 0
                        };
                        // For example, 2 numbers with Win2 of 200 and an amount of 10 give 10
                        // times 2, which is 20.
                        potentialPrize = amount * (percentage / 100);
                        break;
                }

                // A CalculationType other than these three leaves the prize at 0.
                return potentialPrize;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
