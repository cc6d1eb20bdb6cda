/*
 * Returns whether camera access is granted. It prompts the user only when the current status is
 * not already Granted, and a denied prompt returns false.
 */
using Microsoft.Maui.ApplicationModel;

namespace LoteriasApp.Services;

public static class PermissionHelper
{
    public static async Task<bool> EnsureCameraAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<Permissions.Camera>();
        }

        return status == PermissionStatus.Granted;
    }
}
