/*
 * Request and reply shapes for sign-in: a user name and password body, a code and PIN body, a
 * device description body, and the vendor details returned for a device code. LoginApiService
 * serializes these with default options, so the lowercase property names go out exactly as
 * written.
 */
namespace LoteriasApp.Models.Api;

public class LoginModel
{
    public string userName { get; set; }
    public string password { get; set; }

    public LoginModel(string userName, string password)
    {
        this.userName = userName;
        this.password = password;
    }
}

public class LoginModelNew
{
    public string code { get; set; }
    public string pin { get; set; }

    public LoginModelNew(string code, string pin)
    {
        this.code = code;
        this.pin = pin;
    }
}

public class DeviceData
{
    public string code { get; set; }
    public string platform { get; set; }
    public string version { get; set; }
    public string manufacturer { get; set; }
    public string model { get; set; }
    public double screenHeight { get; set; }
    public double screenWidth { get; set; }
    public double scale { get; set; }
}

/// <summary>
/// LoginApiService returns an instance with default values (OwnerId 0, Name null) when the reply is
/// not a success status, and fills msg only when the call throws.
/// </summary>
public class VendorValidationResponse
{
    public int OwnerId { get; set; }
    public string? Name { get; set; }
    public int Level { get; set; }
    public string? Slogan { get; set; }
    public string? Direccion { get; set; }
    public string? Telefono { get; set; }
    public string? Atencion { get; set; }
    public string? Responsable { get; set; }
    public string? CurrencySymbol { get; set; }
    public decimal? GoodTo { get; set; }
    public decimal? BadTo { get; set; }
    public int CountPlays { get; set; }
    public string? msg { get; set; }
}
