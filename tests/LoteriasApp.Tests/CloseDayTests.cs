using System.Globalization;

namespace LoteriasApp.Tests;

[Collection("app")]
public class CloseDayTests(AppFixture app)
{
    [Fact]
    public async Task Opens_on_the_open_period_and_consults_another_range()
    {
        await app.LoginAsync();
        // el ultimo cuadre fue hace tres dias: el periodo abierto va de anteayer a hoy
        var pantalla = await app.Do("menu Cierre del Dia");
        // Both edges of the open period come preselected in the date pickers.
        Assert.Contains($"<fecha: {Preparar.Dia(-2)}>", pantalla);
        Assert.Contains($"<fecha: {Preparar.Dia(0)}>", pantalla);
        Assert.Contains($"{DominicanTime.Today.AddDays(-2):dd/MM/yyyy} - {DominicanTime.Today:dd/MM/yyyy}", pantalla);
        Assert.Contains("Detalle por Loteria", pantalla);

        // Start and end are both yesterday, so the totals cover a single day.
        await app.Do($"date INICIO = {Preparar.Dia(-1)}");
        await app.Do($"date FIN = {Preparar.Dia(-1)}");
        pantalla = await app.Do("tap Consultar");
        Assert.Contains($"{DominicanTime.Today.AddDays(-1):dd/MM/yyyy}", pantalla);
        Assert.Contains("RD$160.00", pantalla);
        // una fila por loteria, de la plantilla de CloseDayPage.xaml
        Assert.Matches(@"Loteka\s+100\s+10\s+\d+\s+-?\d+", pantalla);
        Assert.Matches(@"Nacional\s+50\s+5", pantalla);

        // un telefono que escribe las fechas con puntos igual manda el rango con barras
        var antes = CultureInfo.DefaultThreadCurrentCulture;
        // DefaultThreadCurrentCulture applies to every new thread in the process. The finally
        // block restores it so other tests in the collection keep their culture.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try
        {
            pantalla = await app.Do("tap Consultar");
            Assert.DoesNotContain("No se pudo cargar el cuadre", pantalla);
            // The date is formatted with the invariant culture, so the test doesn't depend on the
            // culture it just set.
            Assert.Contains(DominicanTime.Today.AddDays(-1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), pantalla);
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = antes;
        }
    }
}
