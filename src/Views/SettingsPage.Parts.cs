namespace LoteriasApp.Views;

public partial class SettingsPage
{
    private object LoadDataTemplate() => new ci().LoadDataTemplate();
}
