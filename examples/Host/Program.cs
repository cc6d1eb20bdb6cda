// The Android host's part, on a console: builds the app, opens its window and hands the screen and keyboard to the text screen.
using LoteriasApp;
using Microsoft.Maui.Hosting;

var app = MauiProgram.CreateMauiApp();
var screen = TextScreen.Start(app);
await screen.RunAsync(Console.In, Console.Out);
