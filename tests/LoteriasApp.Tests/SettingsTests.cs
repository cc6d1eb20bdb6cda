/*
 * Covers the Configuracion page. One test sets the theme, company data, header and logo, then
 * checks them in the database row, in a fresh view model and in the shared preview PDF. The other
 * test finds, pairs, tests, saves and removes a file-backed printer. Fila reads the stored
 * settings row, and PdfText extracts the text the preview produced.
 */
using LoteriasApp.Models;
using LoteriasApp.Services;
using LoteriasApp.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace LoteriasApp.Tests;

[Collection("app")]
public class SettingsTests(AppFixture app)
{
    /// <summary>
    /// Written to disk as the chosen logo. The saved row must hold exactly this string.
    /// </summary>
    const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

    /// <summary>
    /// FirstAsync throws when the table has no row.
    /// </summary>
    static Task<Settings> Fila() => DatabaseService.GetConnection().Table<Settings>().FirstAsync();

    [Fact]
    public async Task The_seller_sets_company_data_texts_theme_and_logo_keeps_them_and_the_preview_shows_them()
    {
        await app.LoginAsync();
        await app.Do("menu Configuracion");
        await app.Do("pick Seleccione Tema = Oscuro");
        await app.Do("type Nombre de la Empresa = Banca El Trebol");
        await app.Do("type Teléfono = 809-555-0199");
        await app.Do("type Dirección = Calle Sol 8");
        var check = await app.Do("show");
        // The checkbox toggles, so it is only tapped when shown unchecked. The test then passes
        // whatever state an earlier test left.
        if (check.Contains("[ ]   Mostrar Info de Empresa")) await app.Do("check Mostrar Info de Empresa");
        await app.Do("type Encabezado para tickets = Sorteos garantizados");

        var logo = Path.Combine(app.DataDir, "mi-logo.png");
        File.WriteAllBytes(logo, Convert.FromBase64String(Png));
        Assert.Contains("elegir archivo", await app.Do("tap Seleccionar Logo"));
        // After a file is picked, an image line must appear just above the Seleccionar Logo
        // button.
        Assert.Matches(@"\(imagen [^\n]*\)\n\s*\[Seleccionar Logo\]", await app.Do("file " + logo));
        Assert.Contains("Configuración guardada", await app.Do("tap Guardar"));
        Assert.Equal(AppTheme.Dark, Application.Current!.UserAppTheme);

        var s = await Fila();
        Assert.Equal(("Banca El Trebol", "809-555-0199", "Calle Sol 8", "Sorteos garantizados", "Oscuro", true),
            (s.CompanyName, s.CompanyPhone, s.CompanyAddress, s.TicketHeader, s.Theme, s.ShowCompanyInfo));
        Assert.Equal(Png, s.LogoImage);

        var reabierta = app.Services.GetRequiredService<SettingsViewModel>();
        // The new view model loads its data asynchronously, so this polls up to 50 times at 100
        // ms, about five seconds, before asserting.
        for (int i = 0; i < 50 && reabierta.CompanyName != "Banca El Trebol"; i++) await Task.Delay(100);
        Assert.Equal(("Banca El Trebol", "Sorteos garantizados", "Oscuro", true), (reabierta.CompanyName, reabierta.TicketHeader, reabierta.SelectedTheme, reabierta.HasLogo));

        Assert.Contains("compartido: Vista Previa", await app.Do("tap Vista Previa"));
        // The preview is the most recent shared file, so Last picks it.
        var texto = PdfText(app.Screen.Shared.Last());
        Assert.Contains("Banca El Trebol", texto);
        Assert.Contains("Calle Sol 8", texto);
        Assert.Contains("Sorteos garantizados", texto);
        // Restores the Sistema theme so that later tests do not run with the dark theme.
        await app.Do("pick Seleccione Tema = Sistema");
        await app.Do("tap Guardar");
    }

    [Fact]
    public async Task The_seller_finds_pairs_tests_and_selects_a_printer()
    {
        var carpeta = Path.Combine(app.DataDir, "printers");
        Directory.CreateDirectory(carpeta);
        // This file has only the address line and no second line. The page lists it as one still
        // to be paired.
        File.WriteAllLines(Path.Combine(carpeta, "Termica 80.printer"), ["00:11:22:33:44:80"]);
        await app.LoginAsync();
        await app.Do("menu Configuracion");
        // Removing any printer left by earlier tests first makes Probar report that none is
        // selected.
        await app.Do("tap Quitar");
        Assert.Contains("Seleccione una impresora primero", await app.Do("tap Probar"));

        var screen = await app.Do("tap Buscar y emparejar");
        Assert.Contains("Termica 80", screen);
        Assert.Contains("Tocar para emparejar", screen);
        Assert.Contains("Emparejada con Termica 80", await app.Do("tap 00:11:22:33:44:80"));

        Assert.Contains("Prueba enviada a Termica 80", await app.Do("tap Probar"));
        // A non-empty .out file shows that the test print really reached the device file.
        Assert.True(new FileInfo(Path.Combine(carpeta, "Termica 80.out")).Length > 0);
        await app.Do("tap Guardar");
        var s = await Fila();
        Assert.Equal(("Termica 80", "00:11:22:33:44:80"), (s.PrinterName, s.PrinterAddress));
        await app.Do("tap Quitar");
        // After Quitar the name is stored as an empty string and the address as null.
        Assert.Equal(("", null), ((await Fila()).PrinterName, (await Fila()).PrinterAddress));
    }

    /// <summary>
    /// Joins the text of every page with newlines, so the asserts can look for a string on any
    /// page.
    /// </summary>
    static string PdfText(string pdf)
    {
        using var doc = UglyToad.PdfPig.PdfDocument.Open(pdf);
        return string.Join("\n", doc.GetPages().Select(p => p.Text));
    }
}
