/*
 * Holds helpers shared by several test classes, plus the ticket history tests.
 * Preparar.ImpresoraAsync pairs a printer through a file in the printers folder and saves it in
 * the Settings row. It returns a reader for what is printed after that point. Dia formats a day
 * offset from the Dominican today. HistoryTests lists tickets by day, searches by code and
 * reprints one.
 */
using System.Text;
using LoteriasApp.Models;
using LoteriasApp.Services;

namespace LoteriasApp.Tests;

// La impresora del vendedor: emparejada cerca y guardada en la fila Settings (como la deja Configuracion).
static class Preparar
{
    public static async Task<Func<string>> ImpresoraAsync(AppFixture app)
    {
        var carpeta = Path.Combine(app.DataDir, "printers");
        Directory.CreateDirectory(carpeta);
        // One line holds the address and one reads "bonded", and the same address is saved into
        // Settings below.
        File.WriteAllLines(Path.Combine(carpeta, "PT-210.printer"), ["66:77:88:99:AA:01", "bonded"]);
        var db = DatabaseService.GetConnection();
        // Reuses the existing Settings row and keeps its other fields. A new row is created only
        // when the table is empty.
        var s = await db.Table<Settings>().FirstOrDefaultAsync() ?? new Settings();
        (s.PrinterName, s.PrinterAddress) = ("PT-210", "66:77:88:99:AA:01");
        await db.InsertOrReplaceAsync(s);

        var salida = Path.Combine(carpeta, "PT-210.out");
        // Records the output file's current size, for example 120 bytes from an earlier print, so
        // the returned reader skips those 120 bytes.
        long desde = File.Exists(salida) ? new FileInfo(salida).Length : 0;
        // Latin1 maps each byte to one char. If the output file does not exist yet, the reader
        // returns an empty string.
        return () => File.Exists(salida) ? Encoding.Latin1.GetString(File.ReadAllBytes(salida)[(int)desde..]) : "";
    }

    /// <summary>
    /// Dia(0) is today and Dia(-1) is yesterday, both in Dominican time. The fixed yyyy-MM-dd form
    /// is what the date commands are given.
    /// </summary>
    public static string Dia(int dias) => DominicanTime.Today.AddDays(dias).ToString("yyyy-MM-dd");
}

[Collection("app")]
public class HistoryTests(AppFixture app)
{
    // los tickets de un dia (el filtro y las fechas se ponen: la pagina guarda lo que dejo otra prueba)
    async Task<string> DiaAsync(int dias)
    {
        await app.Do("menu Historial de Tickets");
        await app.Do("type Buscar por codigo = ");
        await app.Do($"date DESDE = {Preparar.Dia(dias)}");
        await app.Do($"date HASTA = {Preparar.Dia(dias)}");
        // Tapping the search icon runs the query with the dates just set and returns the refreshed
        // screen.
        return await app.Do("tap icono");
    }

    [Fact]
    public async Task Lists_todays_tickets_finds_one_by_code_and_reprints_it()
    {
        await app.LoginAsync();
        var codigo = await SaleTests.SellAsync(app, 7, "31", 15);
        var impreso = await Preparar.ImpresoraAsync(app);

        var pantalla = await DiaAsync(0);
        Assert.Contains(codigo, pantalla);
        Assert.Contains("ACTIVO", pantalla);

        await app.Do($"type Buscar por codigo = {codigo}");
        pantalla = await app.Do("tap icono");
        // Searching by the code just sold narrows the list to that single ticket.
        Assert.Contains("1 tickets", pantalla);

        pantalla = await app.Do("tap Reimprimir");
        Assert.Contains($"Reimpresion 1 del ticket {codigo} registrada", pantalla);
        Assert.Contains("REIMPRESION", impreso());
        Assert.Contains($"Ticket: {codigo}", impreso());
    }

    [Fact]
    public async Task Cancelled_tickets_do_not_add_up_and_an_unknown_code_is_reported()
    {
        await app.LoginAsync();
        var pantalla = await DiaAsync(-1);
        // ayer: 1000001 (60), 1000002 (100) y 1000003 anulado (20)
        Assert.Contains("ANULADO", pantalla);
        // Three tickets are listed, but only 60 + 100 = 160 is counted, because the cancelled 20
        // is left out of the sold total.
        Assert.Contains("3 tickets · Vendido RD$160.00", pantalla);

        await app.Do("type Buscar por codigo = 9999999");
        pantalla = await app.Do("tap icono");
        Assert.Contains("No se encontro el ticket 9999999", pantalla);
        // An unknown code clears the list instead of leaving yesterday's tickets on screen.
        Assert.DoesNotContain("1000001", pantalla);
    }
}
