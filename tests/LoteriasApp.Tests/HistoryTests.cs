using System.Text;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;
using Microsoft.Extensions.DependencyInjection;

namespace LoteriasApp.Tests;

// Lo que varias pruebas preparan como lo haria el vendedor: una venta por la API y la impresora elegida.
static class Preparar
{
    public const string Impresora = "PT-210";

    public static async Task<string> VenderAsync(AppFixture app, string numero, decimal monto, int loteria = 7, int modo = 1)
    {
        var sesion = app.Services.GetRequiredService<IAuthSessionService>();
        var r = await app.Services.GetRequiredService<IVendorApiService>().SaveLotterySaleAsync(new LotterySales
        {
            UserId = await sesion.GetUserIdAsync(),
            OwnerId = await sesion.GetOwnerIdAsync(),
            TotalAmount = monto,
            LotterySaleItems = { new LotterySaleItem { LotteryLocalId = loteria, LotteryModeId = modo, PlayedNumbers = numero, PlayedAmount = monto } }
        });
        Assert.True(r!.status, r.msg);
        return r.ticketReturn!.Ticket;
    }

    // una impresora emparejada cerca, elegida y guardada en Configuracion; devuelve lo que le llegue desde ahora
    public static async Task<Func<string>> ImpresoraAsync(AppFixture app)
    {
        var carpeta = Path.Combine(app.DataDir, "printers");
        Directory.CreateDirectory(carpeta);
        File.WriteAllText(Path.Combine(carpeta, Impresora + ".printer"), "00:11:22:33:44:55\nbonded\n");
        var salida = Path.Combine(carpeta, Impresora + ".out");
        long desde = File.Exists(salida) ? new FileInfo(salida).Length : 0;

        await app.Do("menu Configuracion");
        await app.Do("tap icono");
        await app.Do($"pick Seleccione impresora = {Impresora}");
        var pantalla = await app.Do("tap Guardar");
        while (pantalla.Contains("** ")) pantalla = await app.Do("answer 1");
        return () => File.Exists(salida) ? Encoding.Latin1.GetString(File.ReadAllBytes(salida).Skip((int)desde).ToArray()) : "";
    }

    public static string Dia(int dias) => DateTime.Today.AddDays(dias).ToString("yyyy-MM-dd");
}

[Collection("app")]
public class HistoryTests(AppFixture app)
{
    [Fact]
    public async Task Lista_los_de_hoy_busca_por_codigo_y_reimprime()
    {
        await app.LoginAsync();
        var codigo = await Preparar.VenderAsync(app, "31", 15);
        var impreso = await Preparar.ImpresoraAsync(app);

        var pantalla = await app.Do("menu Historial de Tickets");
        Assert.Contains(codigo, pantalla);
        Assert.Contains("ACTIVO", pantalla);

        await app.Do($"type Buscar por codigo = {codigo}");
        pantalla = await app.Do("tap icono");
        Assert.Contains("1 tickets", pantalla);

        pantalla = await app.Do("tap Reimprimir");
        Assert.Contains($"Reimpresion 1 del ticket {codigo} registrada", pantalla);
        Assert.Contains("REIMPRESION", impreso());
        Assert.Contains($"Ticket: {codigo}", impreso());
    }

    [Fact]
    public async Task Anulados_no_suman_y_un_codigo_que_no_existe_se_avisa()
    {
        await app.LoginAsync();
        await app.Do("menu Historial de Tickets");
        await app.Do("type Buscar por codigo = ");
        await app.Do($"date DESDE = {Preparar.Dia(-1)}");
        await app.Do($"date HASTA = {Preparar.Dia(-1)}");
        var pantalla = await app.Do("tap icono");
        // ayer: 1000001 (60), 1000002 (100) y 1000003 anulado (20)
        Assert.Contains("ANULADO", pantalla);
        Assert.Contains("3 tickets · Vendido RD$160.00", pantalla);

        await app.Do("type Buscar por codigo = 9999999");
        pantalla = await app.Do("tap icono");
        Assert.Contains("No se encontro el ticket 9999999", pantalla);
        Assert.DoesNotContain("1000001", pantalla);
    }
}
