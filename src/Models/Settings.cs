/*
 * One SQLite row of app settings: theme, logos, company data, printer choice, ticket texts, print
 * layout and copies, balance, last sync, and a license flag.
 */
using SQLite;

namespace LoteriasApp.Models;

public class Settings
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    /// <summary>
    /// Initializer defaults apply to an object created in code; rows read from the database get
    /// their stored values instead.
    /// </summary>
    public string Theme { get; set; } = "Sistema";
    // logos en base64
    public string? LogoImage { get; set; }
    public string? LogoBanca { get; set; }
    public int LogoWidth { get; set; } = 120;
    public int LogoHeight { get; set; } = 60;
    public bool ShowLogoInTickets { get; set; }
    public bool ShowLogoInReports { get; set; }
    public string? CompanyName { get; set; }
    public string? CompanyPhone { get; set; }
    public string? CompanyAddress { get; set; }
    public bool ShowCompanyInfo { get; set; }
    /// <summary>
    /// The printer is kept both by name and by address, which matches the two ways
    /// PrinterService.PrintAsync can look it up.
    /// </summary>
    public string? PrinterName { get; set; }
    public string? PrinterAddress { get; set; }
    public string? TicketHeader { get; set; }
    public string? TicketFooter { get; set; }
    public bool BrakePage { get; set; }
    public int BrakeSize { get; set; } = 600;
    public int PrintCopies { get; set; } = 1;
    public decimal CurrentBalance { get; set; }
    public DateTime LastSyncDate { get; set; }
    public bool LicenseIsActive { get; set; }
}
