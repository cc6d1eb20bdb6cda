// Runs the LottoKing API replacement: dotnet run --project stubs/LotteryApi -- --urls http://127.0.0.1:5080
var i = Array.IndexOf(args, "--urls");
var urls = i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080";
var app = LotteryApi.ApiServer.Start(urls);
Console.WriteLine("LottoKing API en " + string.Join(", ", app.Urls));
app.WaitForShutdown();
