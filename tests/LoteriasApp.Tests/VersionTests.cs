/*
 * Opens the Version page and checks its heading and the running app's version string, prefixed
 * with v.
 */
namespace LoteriasApp.Tests;

[Collection("app")]
public class VersionTests(AppFixture app)
{
    [Fact]
    public async Task The_version_page_shows_the_app_version()
    {
        await app.LoginAsync();
        var screen = await app.Do("menu Version");
        Assert.Contains("== Acerca de ==", screen);
        Assert.Contains("v" + Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString, screen);
    }
}
