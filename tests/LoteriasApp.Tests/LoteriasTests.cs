/*
 * The first test drives the lotteries page through screen commands. The others build
 * LoteriasViewModel directly over fake API services, so the test chooses the data and the
 * failures. Fake<T> answers every interface call by method name through the function given to
 * Make. A handler returns a ready Task for the calls under test and null for the rest.
 */
using System.Globalization;
using System.Reflection;
using LoteriasApp.Models.Api;
using LoteriasApp.Services.Api;
using LoteriasApp.ViewModels;

namespace LoteriasApp.Tests;

[Collection("app")]
public class LoteriasTests(AppFixture app)
{
    [Fact]
    public async Task The_seller_sees_the_lotteries_filters_them_and_sees_a_days_results()
    {
        await app.LoginAsync();
        var screen = await app.Do("menu Loterias y Resultados");
        Assert.Contains("La Primera", screen);
        Assert.Contains("Anguila Madrugada  —  CERRADO", screen); // cierra a las 00:00: siempre cerrada hoy
        Assert.Contains("[Actualizar]", screen);

        screen = await app.Do("type Buscar loteria = LOTE");
        Assert.Contains("19:50", screen);
        Assert.DoesNotContain("20:50", screen); // Nacional: la lista muestra la hora de cierre tal cual

        // Invariant culture keeps the date as yyyy-MM-dd whatever the thread culture is.
        var ayer = DominicanTime.Today.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        screen = await app.Do($"date 1 = {ayer}");
        Assert.Contains("King Lottery Noche   55   08   62", screen);
        // A date with no draws must show the empty-results message.
        screen = await app.Do("date 1 = 2001-01-01");
        Assert.Contains("Sin resultados para esta fecha", screen);
        // Clears the filter, since the page keeps it for later tests on the shared app.
        await app.Do("type Buscar loteria = ");
    }

    /// <summary>
    /// Both fakes share one handler, so a single switch on the method name serves the vendor and
    /// ticket services.
    /// </summary>
    static LoteriasViewModel Vm(Func<string, object?> on) =>
        new(Fake<IVendorApiService>.Make(on), Fake<ITicketApiService>.Make(on));

    static LotteryListDto L(int id, string name, string close) => new() { Id = id, Name = name, CloseHourOfDay = close };

    [Fact]
    public async Task Closed_games_follow_the_Dominican_close_hour_and_pending_draws_come_next()
    {
        var vm = Vm(m => m switch
        {
            "GetLotteriesDetailsAsync" => Task.FromResult<List<LotteryListDto>?>(new()
            {
                L(1, "Anguila Madrugada", "00:00"), L(2, "Loteka Temprano", "00:00"), L(3, "King Noche", "23:59"), L(4, "Sin Hora", "")
            }),
            "GetResultsAsync" => Task.FromResult<ResultResponse?>(new()
            {
                Results = { new ResultData { LotteryId = 1, LotteryName = "Anguila Madrugada", CloseHour = "00:00", Primera = "21", Segunda = "45", Tercera = "87" } }
            }),
            _ => null
        });
        await vm.FetchResultsAsync();

        // The two games closing at 00:00 are closed. King Noche at 23:59 and Sin Hora, which has
        // no hour, are not in this list.
        Assert.Equal(new[] { "Anguila Madrugada", "Loteka Temprano" }, vm.ClosedGames.Select(g => g.Name));
        // The first entry is the Anguila draw with results, and the second is the next draw
        // without results.
        var (hecho, pendiente) = (vm.ActiveDrawResults[0], vm.ActiveDrawResults[1]);
        // The Primera, Segunda and Tercera texts "21", "45" and "87" become the three draw
        // numbers, in that order.
        Assert.Equal(new[] { 21, 45, 87 }, hecho.Result.Draws.Select(d => d.Number));
        Assert.False(hecho.IsPending || hecho.IsUpNext);
        Assert.True(pendiente.IsPending && pendiente.IsUpNext);
        // The 00:00 close hour is shown in 12-hour form as 12:00 AM, and the same text appears
        // among the quick times.
        Assert.Equal("12:00 AM", pendiente.DisplayTime);
        Assert.Contains("12:00 AM", vm.QuickHotTimes);
        // Only Anguila has a result in the response, so the history holds a single entry.
        Assert.Equal("Anguila Madrugada", Assert.Single(vm.DrawHistory).LotteryName);

        // The search ignores case, so "king" matches King Noche.
        vm.SearchText = "king";
        Assert.Equal("King Noche", Assert.Single(vm.FilteredLotteries).Name);
    }

    [Fact]
    public async Task A_server_refusal_shows_its_message()
    {
        var vm = Vm(m => m switch
        {
            "GetLotteriesDetailsAsync" => Task.FromException<List<LotteryListDto>?>(new InvalidOperationException("La sesion vencio")),
            "GetResultsAsync" => Task.FromResult<ResultResponse?>(new() { Error = "Fecha no valida" }),
            _ => null
        });
        // The faulted lotteries task must surface as HasError with its exception message. A
        // results response carrying Error must set ResultsError to that text.
        await vm.LoadDataCommand.ExecuteAsync(null);
        Assert.True(vm.HasError);
        Assert.Equal("La sesion vencio", vm.ErrorMessage);
        Assert.Equal("Fecha no valida", vm.ResultsError);
    }

    public class Fake<T> : DispatchProxy where T : class
    {
        Func<string, object?> _on = _ => null;
        /// <summary>
        /// Every call on the proxy lands here. The method name alone picks the answer, and the
        /// arguments are ignored.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => _on(method!.Name);

        public static T Make(Func<string, object?> on)
        {
            // Create returns an object that is both T and Fake<T>, and casting through object
            // reaches its handler field.
            var proxy = Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy)._on = on;
            return proxy;
        }
    }
}
