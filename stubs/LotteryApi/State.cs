// Stands in for the LottoKing API server's data: the banca, its sellers, lotteries, results and tickets (from data.json, kept in memory).
using System.Globalization;
using System.Text.Json;

namespace LotteryApi;

public class Banca
{
    public string Code { get; set; } = "";
    public int OwnerId { get; set; }
    public string Name { get; set; } = "";
    public string? Slogan { get; set; }
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string CurrencySymbol { get; set; } = "RD$";
    public string? LastCuadre { get; set; }
    public List<string> Footers { get; set; } = new();
}

public class Seller
{
    public string Id { get; set; } = "";
    public string UserName { get; set; } = "";
    public string FullName { get; set; } = "";
    public string Pin { get; set; } = "";
    public int Commission { get; set; }
}

public class ModeDef
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public int Digits { get; set; }
    public bool ExactOrder { get; set; }
    // clave: posiciones acertadas ("1", "12", "123"...); valor: veces el monto
    public Dictionary<string, decimal> Payouts { get; set; } = new();
}

public class LotteryDef
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Abr { get; set; } = "";
    public string Code { get; set; } = "";
    public string Color { get; set; } = "";
    public string CloseHour { get; set; } = "23:59";
    public int FromId { get; set; }
    public List<int> Modes { get; set; } = new();
    public TimeSpan Close => TimeSpan.ParseExact(CloseHour, @"hh\:mm", CultureInfo.InvariantCulture);
}

public class Restriction
{
    public int LotteryId { get; set; }
    public int ModeId { get; set; }
    public string Number { get; set; } = "";
    // 0 = bloqueado; si no, tope del dia
    public decimal Limit { get; set; }
}

public class ResultDef { public string Day { get; set; } = ""; public int LotteryId { get; set; } public string[] Numbers { get; set; } = []; }

public class ItemDef { public int LotteryId { get; set; } public int ModeId { get; set; } public string Number { get; set; } = ""; public decimal Amount { get; set; } }

public class TicketDef
{
    public string Code { get; set; } = "";
    public string Day { get; set; } = "";
    public string Time { get; set; } = "";
    public string Seller { get; set; } = "";
    public List<ItemDef> Items { get; set; } = new();
    public string? CancelReason { get; set; }
    public DateTime? Paid { get; set; }
    public int Reprints;
    public DateTime Created;
}

public class Movement
{
    public string Day { get; set; } = "";
    public string Time { get; set; } = "";
    public string Seller { get; set; } = "";
    public string Tipo { get; set; } = "";
    public string? Nota { get; set; }
    public decimal Monto { get; set; }
    public DateTime Fecha;
}

public class DataFile
{
    public Banca Banca { get; set; } = new();
    public List<Seller> Sellers { get; set; } = new();
    public List<ModeDef> Modes { get; set; } = new();
    public List<LotteryDef> Lotteries { get; set; } = new();
    public List<Restriction> Restrictions { get; set; } = new();
    public List<ResultDef> Results { get; set; } = new();
    public List<TicketDef> Tickets { get; set; } = new();
    public List<Movement> Movements { get; set; } = new();
}

// Estado en memoria; todo cambio pasa por el candado.
public class State
{
    public readonly object Lock = new();
    public readonly DataFile D;
    public readonly Dictionary<string, (Seller seller, DateTime expira)> Tokens = new();
    int _next;

    public static DateTime Now => LoteriasApp.DominicanTime.Now;

    public State(string file)
    {
        D = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(file), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        // fechas del archivo: "today", "today-1"... o "dd/MM/yyyy"
        foreach (var r in D.Results) r.Day = Day(r.Day).ToString("dd/MM/yyyy");
        foreach (var t in D.Tickets) t.Created = Day(t.Day).Add(TimeSpan.Parse(t.Time, CultureInfo.InvariantCulture));
        foreach (var m in D.Movements) m.Fecha = Day(m.Day).Add(TimeSpan.Parse(m.Time, CultureInfo.InvariantCulture));
        _next = D.Tickets.Select(t => long.TryParse(t.Code, out var c) ? (int)c : 0).DefaultIfEmpty(1000000).Max();
    }

    public static DateTime Day(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return Now.Date;
        s = s.Trim();
        if (s.StartsWith("today")) return Now.Date.AddDays(s.Length > 5 ? int.Parse(s[5..], CultureInfo.InvariantCulture) : 0);
        return DateTime.ParseExact(s, new[] { "dd/MM/yyyy", "yyyy-MM-dd", "d/M/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    public static bool TryDay(string? s, out DateTime d)
    {
        try { d = Day(s); return true; } catch (FormatException) { d = default; return false; }
    }

    public string Money(decimal v) => D.Banca.CurrencySymbol + v.ToString("N2", CultureInfo.InvariantCulture);

    public LotteryDef? Lottery(int id) => D.Lotteries.FirstOrDefault(l => l.Id == id);
    public ModeDef? Mode(int id) => D.Modes.FirstOrDefault(m => m.Id == id);

    public bool ClosedToday(LotteryDef l) => Now.TimeOfDay >= l.Close;

    // El sorteo de ese dia ya paso (solo entonces hay resultado publicado).
    public bool DrawDone(LotteryDef l, DateTime day) => day < Now.Date || (day == Now.Date && ClosedToday(l));

    public string[]? Result(int lotteryId, DateTime day)
    {
        var l = Lottery(lotteryId);
        if (l == null || !DrawDone(l, day)) return null;
        var key = day.ToString("dd/MM/yyyy");
        return D.Results.FirstOrDefault(r => r.LotteryId == lotteryId && r.Day == key)?.Numbers;
    }

    public static List<string> Pairs(string n) => Enumerable.Range(0, n.Length / 2).Select(i => n.Substring(i * 2, 2)).ToList();

    // Premio de una jugada: posiciones acertadas del resultado -> pago del modo por esas posiciones.
    public decimal Prize(ItemDef item, DateTime day)
    {
        var res = Result(item.LotteryId, day);
        var mode = Mode(item.ModeId);
        if (res == null || mode == null) return 0;
        var pairs = Pairs(item.Number);
        if (pairs.Count == 1)
            return item.Amount * res.Select((r, i) => r == pairs[0] && mode.Payouts.TryGetValue((i + 1).ToString(), out var p) ? p : 0).Sum();
        var used = new bool[res.Length];
        var pos = new List<int>();
        for (int j = 0; j < pairs.Count; j++)
        {
            int i = mode.ExactOrder
                ? (j < res.Length && res[j] == pairs[j] ? j : -1)
                : Enumerable.Range(0, res.Length).FirstOrDefault(k => !used[k] && res[k] == pairs[j], -1);
            if (i < 0) continue;
            used[i] = true;
            pos.Add(i + 1);
        }
        var key = string.Concat(pos.OrderBy(p => p));
        return key.Length > 0 && mode.Payouts.TryGetValue(key, out var pago) ? item.Amount * pago : 0;
    }

    public decimal Prize(TicketDef t) => t.CancelReason != null ? 0 : t.Items.Sum(i => Prize(i, t.Created.Date));

    // Valores de LoteriasApp.Models.Enums.TicketStatus: Active 0, Closed 1, Winner 2, Loser 3, Paid 4, Cancelled 5.
    public int Status(TicketDef t)
    {
        if (t.CancelReason != null) return 5;
        if (t.Paid != null) return 4;
        if (Prize(t) > 0) return 2;
        if (t.Items.All(i => Result(i.LotteryId, t.Created.Date) != null)) return 3;
        return t.Items.All(i => DrawDone(Lottery(i.LotteryId)!, t.Created.Date)) ? 1 : 0;
    }

    decimal SoldToday(int lotteryId, int modeId, string number) => D.Tickets
        .Where(t => t.CancelReason == null && t.Created.Date == Now.Date)
        .SelectMany(t => t.Items)
        .Where(i => i.LotteryId == lotteryId && i.ModeId == modeId && i.Number == number)
        .Sum(i => i.Amount);

    public Restriction? RestrictionFor(int lotteryId, int modeId, string number) => D.Restrictions
        .FirstOrDefault(r => (r.LotteryId == 0 || r.LotteryId == lotteryId) && (r.ModeId == 0 || r.ModeId == modeId) && r.Number == number);

    // null = jugada valida; si no, el motivo que ve el vendedor. "extra" = lo que ya lleva el mismo ticket.
    public string? Validate(int lotteryId, int modeId, string? number, decimal amount, decimal extra = 0)
    {
        var l = Lottery(lotteryId);
        if (l == null) return "Loteria no encontrada";
        var m = Mode(modeId);
        if (m == null || !l.Modes.Contains(modeId)) return "Esta loteria no tiene esa jugada";
        number ??= "";
        if (number.Length == 0 || !number.All(char.IsAsciiDigit)) return "El numero solo lleva digitos";
        if (number.Length != m.Digits) return $"La jugada {m.Name} lleva {m.Digits} digitos";
        var pairs = Pairs(number);
        if (pairs.Distinct().Count() != pairs.Count) return $"Los numeros de un {m.Name} no se pueden repetir";
        if (amount <= 0) return "El monto debe ser mayor que cero";
        if (ClosedToday(l)) return $"La loteria ya cerro (cierra a las {l.CloseHour})";
        var r = RestrictionFor(lotteryId, modeId, number);
        if (r == null) return null;
        if (r.Limit <= 0) return $"El numero {number} esta restringido";
        var libre = r.Limit - SoldToday(lotteryId, modeId, number) - extra;
        return amount > libre ? $"El numero {number} solo tiene {Money(Math.Max(0, libre))} disponible" : null;
    }

    public TicketDef Sell(Seller s, List<ItemDef> items)
    {
        var t = new TicketDef { Code = (++_next).ToString(CultureInfo.InvariantCulture), Seller = s.Id, Created = Now, Items = items };
        D.Tickets.Add(t);
        return t;
    }

    public TicketDef? Ticket(string? code) => D.Tickets.FirstOrDefault(t => t.Code == code?.Trim());

    public IEnumerable<TicketDef> Tickets(string? seller, DateTime from, DateTime to) => D.Tickets
        .Where(t => (string.IsNullOrEmpty(seller) || t.Seller == seller) && t.Created.Date >= from && t.Created.Date <= to);

    public IEnumerable<Movement> Movements(string seller, DateTime from, DateTime to) => D.Movements
        .Where(m => m.Seller == seller && m.Fecha.Date >= from && m.Fecha.Date <= to);
}
