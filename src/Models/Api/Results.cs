/*
 * Request and response shapes for draw results by date. Each result keeps its three prizes as text
 * and derives numeric draws from them.
 */
namespace LoteriasApp.Models.Api;

public class ResultModel
{
    // "dd/MM/yyyy"
    public string date { get; set; } = string.Empty;
}

public class ResultResponse : IApiFailure
{
    public List<ResultData> Results { get; set; } = new();
    public string Error { get; set; } = string.Empty;
}

public class ResultData
{
    public int LotteryId { get; set; }
    public string LotteryName { get; set; } = string.Empty;
    public string CloseHour { get; set; } = string.Empty;
    public string Primera { get; set; } = string.Empty;
    public string Segunda { get; set; } = string.Empty;
    public string Tercera { get; set; } = string.Empty;

    /// <summary>
    /// Built anew on each read. Unparsable entries are skipped but keep their place: Primera "07",
    /// Segunda "" and Tercera "33" give 7 at position 1 (lucky) and 33 at position 3.
    /// </summary>
    public List<DrawNumber> Draws => new[] { Primera, Segunda, Tercera }
        .Select((n, i) => (ok: int.TryParse(n, out var v), v, pos: i + 1))
        .Where(x => x.ok)
        .Select(x => new DrawNumber { Number = x.v, Position = x.pos, IsLucky = x.pos == 1 })
        .ToList();
}

public class DrawNumber
{
    public int Number { get; set; }
    public int Position { get; set; }
    public bool IsLucky { get; set; }
}
