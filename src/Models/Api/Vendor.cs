/*
 * Vendor and lottery catalog shapes: a lottery with its code, color, close hour and allowed play
 * types, plus the mode types used in tickets and combinations.
 */
namespace LoteriasApp.Models.Api;

public class VendorModel
{
    public int OwnerId { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class CombinationVendorModel
{
    public int OwnerId { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class LotteryListDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Abr { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    /// <summary>
    /// Kept when the payload omits the color, since the initializer runs before the deserializer
    /// sets properties; it matches the green used by SeccionColorConverter.
    /// </summary>
    public string ColorInHex { get; set; } = "#388E3C";
    // hora de cierre del dia, "HH:mm"
    public string CloseHourOfDay { get; set; } = string.Empty;
    public int FromId { get; set; }
    public List<JugadaDelTipo>? Jugadas { get; set; }
}

public class JugadaDelTipo
{
    public int ModeId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ModeCode { get; set; } = string.Empty;
    public int PlayedDigits { get; set; }
}

public class Mode
{
    public int ModeId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ModeCode { get; set; } = string.Empty;
}

public class ModeComb : Mode
{
    /// <summary>
    /// Adds only the Available flag to Mode.
    /// </summary>
    public bool Available { get; set; }
}
