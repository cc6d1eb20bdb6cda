// Part of the .NET MAUI stand-in: MauiApp, MauiAppBuilder (services, fonts) and UseMauiApp.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string? alias = null);
    }

    sealed class FontCollection : List<(string File, string? Alias)>, IFontCollection
    {
        /// <summary>
        /// Fonts are only recorded by file and alias. MAUI registers them so that controls can use
        /// them by alias.
        /// </summary>
        public IFontCollection AddFont(string filename, string? alias = null) { Add((filename, alias)); return this; }
    }

    public sealed class MauiAppBuilder
    {
        internal MauiAppBuilder() { }
        public IServiceCollection Services { get; } = new ServiceCollection();
        internal FontCollection Fonts { get; } = new();
        public MauiApp Build() => new(Services.BuildServiceProvider());
    }

    public sealed class MauiApp : IDisposable
    {
        internal MauiApp(IServiceProvider services) => Services = services;
        public IServiceProvider Services { get; }
        /// <summary>
        /// useDefaults is ignored, and no default services are added as MAUI does.
        /// </summary>
        public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();
        public void Dispose() => (Services as IDisposable)?.Dispose();
    }

    public static class FontsMauiAppBuilderExtensions
    {
        public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection>? configureDelegate)
        {
            configureDelegate?.Invoke(builder.Fonts);
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>Registers the app type; the host gets it as IApplication from the built services.</summary>
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
        {
            builder.Services.AddSingleton<TApp>();
            builder.Services.AddSingleton<IApplication>(sp => sp.GetRequiredService<TApp>());
            return builder;
        }
    }
}
