/*
 * Exposes MAUI's AppInfo version string prefixed with "v" for display.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LoteriasApp.ViewModels;

public partial class VersionViewModel : ObservableObject
{
    public string VersionApp => "v" + AppInfo.Current.VersionString;
}
