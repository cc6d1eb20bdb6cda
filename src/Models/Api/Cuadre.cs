/*
 * Request and response shapes for the balance summary over a date range and for the seller's
 * numbers report. The report holds sold numbers with their limits, restricted numbers, and cash
 * withdrawals. The display properties on the row classes are computed on each read from the stored
 * fields.
 */
namespace LoteriasApp.Models.Api;

public class CuadreModel
{
    // "dd/MM/yyyy"
    public string fecha_desde { get; set; } = string.Empty;
    public string fecha_hasta { get; set; } = string.Empty;
}

/// <summary>
/// Like the other IApiFailure types here, it carries an Error string next to its data.
/// </summary>
public class CuadreResponse : IApiFailure
{
    public decimal Ventas { get; set; }
    public decimal Comision { get; set; }
    public decimal Premios { get; set; }
    public decimal Resultado { get; set; }
    public decimal PagosPremios { get; set; }
    public decimal SubTotal { get; set; }
    public decimal DeudaAnterior { get; set; }
    public decimal PagosRealizados { get; set; }
    public decimal Balance { get; set; }
    public decimal Total { get; set; }
    public List<ViewModels.CuadreDetailView> Detalles { get; set; } = new();
    public string Error { get; set; } = string.Empty;
}

public class SellerNumbersResponse : IApiFailure
{
    public List<NumeroVendido> Vendidos { get; set; } = new();
    public List<NumeroRestringido> Restringidos { get; set; } = new();
    public List<MovimientoDeCaja> Retiros { get; set; } = new();
    public string Error { get; set; } = string.Empty;
}

public class NumeroVendido
{
    public string numero { get; set; } = string.Empty;
    public string loteria { get; set; } = string.Empty;
    public string modo { get; set; } = string.Empty;
    public int jugadas { get; set; }
    public decimal monto { get; set; }
    // 0 = sin tope
    public decimal limite { get; set; }
    public decimal disponible { get; set; }

    /// <summary>
    /// Trimmed so that an empty modo leaves no trailing space. Detalle reads "1 jugada" for one
    /// play and "3 jugadas" for three.
    /// </summary>
    public string Titulo => $"{numero} {modo}".Trim();
    public string Detalle => $"{loteria} · {jugadas} jugada{(jugadas == 1 ? "" : "s")}";
    public bool TieneLimite => limite > 0;
}

public class NumeroRestringido
{
    public string numero { get; set; } = string.Empty;
    public string loteria { get; set; } = string.Empty;
    // 0 = bloqueado
    public decimal limite { get; set; }

    public string Titulo => numero;
    /// <summary>
    /// Any limite that is not above zero, negative included, shows as blocked. A limite of 500
    /// shows as tope 500.00 in the current culture's number format.
    /// </summary>
    public string Detalle => limite > 0 ? $"{loteria} · tope {limite:N2}" : $"{loteria} · bloqueado";
}

public class MovimientoDeCaja
{
    public string tipo { get; set; } = string.Empty;
    public DateTime fecha { get; set; }
    public string? nota { get; set; }
    public decimal monto { get; set; }

    /// <summary>
    /// Uses a twelve-hour clock with an AM/PM marker, formatted with the current culture.
    /// </summary>
    public string Detalle => fecha.ToString("dd/MM/yyyy hh:mm tt");
}
