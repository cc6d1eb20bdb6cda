/*
 * Defines two MAUI permission types, each asking for a single Android runtime permission:
 * Bluetooth connect and Bluetooth scan. Callers can check or request them through the MAUI
 * Permissions API.
 */
using Android;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;

namespace LoteriasApp.Platforms.Android;

public class BluetoothConnectPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
{
    /// <summary>
    /// The true flag marks the permission as one granted at run time, so MAUI prompts the user for
    /// it.
    /// </summary>
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
        [(Manifest.Permission.BluetoothConnect, true)];
}

public class BluetoothScanPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
{
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
        [(Manifest.Permission.BluetoothScan, true)];
}
