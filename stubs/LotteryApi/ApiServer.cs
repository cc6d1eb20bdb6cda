// Stands in for the LottoKing REST API (ApiConfig.BaseUrl): the endpoints the app's services call, on 127.0.0.1.
using System.Globalization;
using System.Security.Cryptography;
using LoteriasApp.Models.Api;
using LoteriasApp.ViewModels;

namespace LotteryApi;

public static class ApiServer
{
    // Arranca el servidor y lo devuelve. Con "http://127.0.0.1:0" el puerto real queda en app.Urls
    // (Kestrel llena IServerAddressesFeature.Addresses al enlazar): app.Urls.First().
    public static WebApplication Start(string urls, string? dataFile = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(urls);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.IgnoreReadOnlyProperties = true);
        var app = builder.Build();
        var st = new State(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
        Map(app, st);
        app.Start();
        return app;
    }

    static Seller Me(HttpContext c) => (Seller)c.Items["seller"]!;
    static IResult Bad(string msg) => Results.BadRequest(new ErrorModel { code = 1, msg = msg });

    static void Map(WebApplication app, State st)
    {
        var b = st.D.Banca;

        // Todo api/Lotteries/* pide el token Bearer que dio el login.
        app.Use(async (c, next) =>
        {
            if (c.Request.Path.StartsWithSegments("/api/Lotteries", StringComparison.OrdinalIgnoreCase))
            {
                var h = c.Request.Headers.Authorization.ToString();
                var token = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : "";
                lock (st.Lock)
                {
                    if (!st.Tokens.TryGetValue(token, out var s) || s.expira < DateTime.UtcNow)
                    {
                        c.Response.StatusCode = 401;
                        return;
                    }
                    c.Items["seller"] = s.seller;
                }
            }
            await next();
        });

        UserProfile Profile(Seller s)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            var exp = DateTime.UtcNow.AddHours(12);
            lock (st.Lock) st.Tokens[token] = (s, exp);
            return new UserProfile
            {
                token = token,
                expiration = exp,
                user = new User { Id = s.Id, UserName = s.UserName, FullName = s.FullName, OwnerId = b.OwnerId, Comission = s.Commission, IsSeller = true }
            };
        }

        app.MapPost("api/account/GetCodeInformation", (DeviceData d) => d.code?.Trim() == b.Code
            ? new VendorValidationResponse
            {
                OwnerId = b.OwnerId, Name = b.Name, Slogan = b.Slogan, CurrencySymbol = b.CurrencySymbol
            }
            : new VendorValidationResponse { msg = "Codigo de banca no valido" });

        app.MapPost("api/account/UserRequestConnection", (LoginModelNew m) =>
        {
            if (m.code?.Trim() != b.Code) return Bad("Codigo de banca no valido");
            var s = st.D.Sellers.FirstOrDefault(x => x.Pin == m.pin?.Trim());
            return s == null ? Bad("PIN incorrecto") : Results.Ok(Profile(s));
        });

        var api = app.MapGroup("api/Lotteries");

        api.MapPost("GetLotteries", (VendorModel _) => st.D.Lotteries.Select(l => Dto(st, l, true)).ToList());

        api.MapPost("ValidateNumberAdd", (LotteryValidation v) =>
        {
            lock (st.Lock)
            {
                var why = st.Validate(v.LotteryLocalId, v.LotteryModeId, v.PlayedNumbers, v.PlayedAmount);
                return new ValidationResponse { success = why == null, msg = why ?? "Jugada valida" };
            }
        });

        api.MapPost("SaveSales", (LotterySales s, HttpContext c) =>
        {
            var me = Me(c);
            lock (st.Lock)
            {
                if (s.LotterySaleItems == null || s.LotterySaleItems.Count == 0)
                    return new SaleSaveResponse { msg = "La venta no tiene jugadas" };
                var items = new List<ItemDef>();
                foreach (var i in s.LotterySaleItems)
                {
                    var n = i.PlayedNumbers?.Trim() ?? "";
                    var extra = items.Where(x => x.LotteryId == i.LotteryLocalId && x.ModeId == i.LotteryModeId && x.Number == n).Sum(x => x.Amount);
                    var why = st.Validate(i.LotteryLocalId, i.LotteryModeId, n, i.PlayedAmount, extra);
                    if (why != null)
                        return new SaleSaveResponse { msg = $"{st.Lottery(i.LotteryLocalId)?.Abr ?? "Loteria"} {n}: {why}" };
                    items.Add(new ItemDef { LotteryId = i.LotteryLocalId, ModeId = i.LotteryModeId, Number = n, Amount = i.PlayedAmount });
                }
                if (items.Sum(x => x.Amount) != s.TotalAmount)
                    return new SaleSaveResponse { msg = "El total de la venta no cuadra con sus jugadas" };
                var t = st.Sell(me, items);
                return new SaleSaveResponse { status = true, msg = "Venta guardada", ticketReturn = Ticket(st, t, me) };
            }
        });

        api.MapPost("MonitoringTickets", (TicketQueryModel q) =>
        {
            lock (st.Lock)
            {
                IEnumerable<TicketDef> ts;
                if (!string.IsNullOrWhiteSpace(q.Ticket))
                    ts = st.D.Tickets.Where(t => t.Code == q.Ticket.Trim());
                else
                {
                    DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
                    if (!string.IsNullOrWhiteSpace(q.date))
                    {
                        if (!State.TryDay(q.date, out from) || !State.TryDay(string.IsNullOrWhiteSpace(q.dateEnd) ? q.date : q.dateEnd, out to))
                            return Bad("Fecha no valida");
                    }
                    ts = st.Tickets(q.UserFilter, from, to);
                }
                return Results.Ok(new TicketResponseModel { Sales = ts.OrderByDescending(t => t.Created).Select(t => Sale(st, t)).ToList() });
            }
        });

        api.MapPost("AnulatedTicket", (AnulateTicketModel m, HttpContext c) =>
        {
            lock (st.Lock)
            {
                var t = st.Ticket(m.Ticket);
                string? why =
                    t == null ? $"No se encontro el ticket {m.Ticket}" :
                    t.CancelReason != null ? $"El ticket {t.Code} ya esta anulado" :
                    t.Paid != null ? $"El ticket {t.Code} ya fue pagado" :
                    t.Seller != Me(c).Id ? $"El ticket {t.Code} es de otro vendedor" :
                    string.IsNullOrWhiteSpace(m.Reason) ? "Debe escribir el motivo de la anulacion" :
                    t.Created.Date != State.Now.Date ? "Solo se pueden anular tickets del dia" :
                    t.Items.Select(i => st.Lottery(i.LotteryId)!).FirstOrDefault(st.ClosedToday) is { } l ? $"La loteria {l.Name} ya cerro; el ticket no se puede anular" :
                    null;
                if (why != null) return new AnulateTicketResponse { msg = why };
                t!.CancelReason = m.Reason!.Trim();
                return new AnulateTicketResponse { success = true, msg = $"Ticket {t.Code} anulado", amount = t.Items.Sum(i => i.Amount) };
            }
        });

        api.MapPost("PayTicket", (AnulateTicketModel m, HttpContext c) =>
        {
            lock (st.Lock)
            {
                var t = st.Ticket(m.Ticket);
                var prize = t == null ? 0 : st.Prize(t);
                string? why =
                    t == null ? $"No se encontro el ticket {m.Ticket}" :
                    t.CancelReason != null ? $"El ticket {t.Code} esta anulado" :
                    t.Paid != null ? $"El ticket {t.Code} ya fue pagado el {t.Paid:dd/MM/yyyy HH:mm}" :
                    t.Items.Any(i => st.Result(i.LotteryId, t.Created.Date) == null) ? $"El ticket {t.Code} tiene sorteos sin resultado" :
                    prize <= 0 ? $"El ticket {t.Code} no tiene premio" :
                    null;
                if (why != null) return new AnulateTicketResponse { msg = why };
                t!.Paid = State.Now;
                st.D.Movements.Add(new Movement { Seller = Me(c).Id, Tipo = "Pago de premio", Nota = $"Ticket {t.Code}", Monto = prize, Fecha = t.Paid.Value });
                return new AnulateTicketResponse { success = true, msg = $"Ticket {t.Code} pagado: {st.Money(prize)}", amount = prize };
            }
        });

        api.MapPost("SendNotifications", (NotificationModel m) =>
        {
            lock (st.Lock)
            {
                var t = st.Ticket(m.Ticket);
                if (t == null) return new AnulateTicketResponse { msg = $"No se encontro el ticket {m.Ticket}" };
                return new AnulateTicketResponse { success = true, msg = $"Reimpresion {++t.Reprints} del ticket {t.Code} registrada" };
            }
        });

        api.MapPost("GetResults", (ResultModel m) =>
        {
            if (!State.TryDay(m.date, out var day)) return Bad("Fecha no valida");
            lock (st.Lock)
            {
                var list = st.D.Lotteries.Select(l => (l, r: st.Result(l.Id, day))).Where(x => x.r != null)
                    .Select(x => new ResultData
                    {
                        LotteryId = x.l.Id, LotteryName = x.l.Name, CloseHour = x.l.CloseHour,
                        Primera = x.r!.ElementAtOrDefault(0) ?? "", Segunda = x.r!.ElementAtOrDefault(1) ?? "", Tercera = x.r!.ElementAtOrDefault(2) ?? ""
                    }).ToList();
                return Results.Ok(new ResultResponse { Results = list });
            }
        });

        api.MapPost("GetCuadreResponse", (CuadreModel m, HttpContext c) =>
        {
            if (!State.TryDay(m.fecha_desde, out var from) || !State.TryDay(string.IsNullOrWhiteSpace(m.fecha_hasta) ? m.fecha_desde : m.fecha_hasta, out var to))
                return Bad("Fecha no valida");
            var me = Me(c);
            lock (st.Lock)
            {
                var ventas = st.Tickets(me.Id, from, to).Where(t => t.CancelReason == null).ToList();
                var det = ventas.SelectMany(t => t.Items.Select(i => (i, p: st.Prize(i, t.Created.Date))))
                    .GroupBy(x => x.i.LotteryId).OrderBy(g => g.Key)
                    .Select(g =>
                    {
                        var v = g.Sum(x => x.i.Amount);
                        var com = Math.Round(v * me.Commission / 100m, 2);
                        var p = g.Sum(x => x.p);
                        return new CuadreDetailView { LotteryName = st.Lottery(g.Key)?.Name ?? "", Ventas = v, Comision = com, Premios = p, Balance = v - com - p };
                    }).ToList();
                decimal Caja(DateTime a, DateTime z, string tipo) => st.Movements(me.Id, a, z).Where(x => x.Tipo == tipo).Sum(x => x.Monto);
                decimal Neto(DateTime a, DateTime z)
                {
                    var v = st.Tickets(me.Id, a, z).Where(t => t.CancelReason == null).Sum(t => t.Items.Sum(i => i.Amount));
                    return v - Math.Round(v * me.Commission / 100m, 2) - Caja(a, z, "Pago de premio");
                }
                var r = new CuadreResponse
                {
                    Detalles = det,
                    Ventas = det.Sum(d => d.Ventas),
                    Comision = det.Sum(d => d.Comision),
                    Premios = det.Sum(d => d.Premios),
                    PagosPremios = Caja(from, to, "Pago de premio"),
                    DeudaAnterior = Neto(DateTime.MinValue, from.AddDays(-1)) - Caja(DateTime.MinValue, from.AddDays(-1), "Retiro"),
                    PagosRealizados = Caja(from, to, "Retiro"),
                };
                r.Resultado = r.Ventas - r.Comision - r.Premios;
                r.SubTotal = r.Ventas - r.Comision - r.PagosPremios;
                r.Total = r.SubTotal + r.DeudaAnterior;
                r.Balance = r.Total - r.PagosRealizados;
                return Results.Ok(r);
            }
        });

        api.MapPost("GetSellerNumbers", (CuadreModel m, HttpContext c) =>
        {
            if (!State.TryDay(m.fecha_desde, out var from) || !State.TryDay(string.IsNullOrWhiteSpace(m.fecha_hasta) ? m.fecha_desde : m.fecha_hasta, out var to))
                return Bad("Fecha no valida");
            var me = Me(c);
            lock (st.Lock)
            {
                var hoy = st.D.Tickets.Where(t => t.CancelReason == null && t.Created.Date == State.Now.Date).SelectMany(t => t.Items).ToList();
                var vendidos = st.Tickets(me.Id, from, to).Where(t => t.CancelReason == null).SelectMany(t => t.Items)
                    .GroupBy(i => (i.LotteryId, i.ModeId, i.Number))
                    .Select(g =>
                    {
                        var lim = st.RestrictionFor(g.Key.LotteryId, g.Key.ModeId, g.Key.Number)?.Limit ?? 0;
                        var usado = hoy.Where(i => (i.LotteryId, i.ModeId, i.Number) == g.Key).Sum(i => i.Amount);
                        return new NumeroVendido
                        {
                            numero = g.Key.Number, loteria = st.Lottery(g.Key.LotteryId)?.Name ?? "", modo = st.Mode(g.Key.ModeId)?.Name ?? "",
                            jugadas = g.Count(), monto = g.Sum(i => i.Amount), limite = lim, disponible = lim > 0 ? Math.Max(0, lim - usado) : 0
                        };
                    }).OrderByDescending(n => n.monto).ToList();
                return Results.Ok(new SellerNumbersResponse
                {
                    Vendidos = vendidos,
                    Restringidos = st.D.Restrictions.Select(r => new NumeroRestringido
                    {
                        numero = r.Number, loteria = r.LotteryId == 0 ? "Todas" : st.Lottery(r.LotteryId)?.Name ?? "", limite = r.Limit
                    }).ToList(),
                    Retiros = st.Movements(me.Id, from, to).OrderBy(x => x.Fecha)
                        .Select(x => new MovimientoDeCaja { tipo = x.Tipo, fecha = x.Fecha, nota = x.Nota, monto = x.Monto }).ToList()
                });
            }
        });

        // El periodo abierto va del dia siguiente al ultimo cuadre hasta hoy, si hay ventas en el.
        api.MapPost("GetDateFromCuadre", (HttpContext c) =>
        {
            var desde = string.IsNullOrWhiteSpace(b.LastCuadre) ? DateTime.MinValue : State.Day(b.LastCuadre).AddDays(1);
            lock (st.Lock)
            {
                var ventas = st.Tickets(Me(c).Id, desde, State.Now.Date).Where(t => t.CancelReason == null).ToList();
                if (ventas.Count == 0) return Results.Ok(new Dictionary<string, object> { ["success"] = false, ["msg"] = "No hay periodo abierto" });
                if (desde == DateTime.MinValue) desde = ventas.Min(t => t.Created.Date);
                return Results.Ok(new Dictionary<string, object> { ["success"] = true, ["fecha_desde"] = desde.ToString("dd/MM/yyyy"), ["fecha_hasta"] = State.Now.ToString("dd/MM/yyyy") });
            }
        });
    }

    static LotteryListDto Dto(State st, LotteryDef l, bool jugadas) => new()
    {
        Id = l.Id, Name = l.Name, Abr = l.Abr, Code = l.Code, ColorInHex = l.Color, CloseHourOfDay = l.CloseHour, FromId = l.FromId,
        Jugadas = jugadas
            ? l.Modes.Select(st.Mode).OfType<ModeDef>().Select(m => new JugadaDelTipo { ModeId = m.Id, Name = m.Name, ModeCode = m.Code, PlayedDigits = m.Digits }).ToList()
            : null
    };

    static Mode ModeDto(ModeDef? m) => new() { ModeId = m?.Id ?? 0, Name = m?.Name ?? "", ModeCode = m?.Code ?? "" };

    static LotterySaleData Sale(State st, TicketDef t) => new()
    {
        Ticket = t.Code, CreatedBy = t.Seller, CreatedDate = t.Created, TotalAmount = t.Items.Sum(i => i.Amount),
        PrizeAmount = st.Prize(t), Status = st.Status(t),
        LotterySaleItems = t.Items.Select(i => new LotterySaleItemData
        {
            LotteryLocalId = i.LotteryId, LotteryModeId = i.ModeId, PlayedNumbers = i.Number, PlayedAmount = i.Amount,
            PrizeAmount = t.CancelReason == null ? st.Prize(i, t.Created.Date) : 0,
            Loteria = st.Lottery(i.LotteryId)?.Name, LotteryLocal = st.Lottery(i.LotteryId) is { } l ? Dto(st, l, false) : null,
            LotteryMode = ModeDto(st.Mode(i.ModeId))
        }).ToList()
    };

    static TicketReturn Ticket(State st, TicketDef t, Seller s)
    {
        var b = st.D.Banca;
        return new TicketReturn
        {
            Ticket = t.Code, Header1 = b.Name, Header2 = b.Address, Tel = b.Phone,
            Date = t.Created.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
            TicketItems = t.Items.Select(i =>
            {
                var l = st.Lottery(i.LotteryId)!;
                var m = st.Mode(i.ModeId)!;
                return new TicketItem { LotteryName = l.Name, LotteryCode = l.Code, LotteryModeId = m.Id, ModeCode = m.Code, ModeName = m.Name, PlayedNumbers = i.Number, PlayedAmount = i.Amount };
            }).ToList(),
            Footer1 = b.Slogan, Footer2 = b.Footers.ElementAtOrDefault(0), Footer3 = b.Footers.ElementAtOrDefault(1), Footer4 = $"Vendedor: {s.FullName}"
        };
    }
}
