// Part of the .NET MAUI stand-in: what the phone's screen, touch and system dialogs do for the
// program. The host (the text screen in Screen/, or a test) sets these; MAUI's own members call them.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting;

public static class DeviceHost
{
    /// <summary>Page.DisplayAlert: (page, title, message, accept, cancel) -> true when accept was chosen.</summary>
    public static Func<Page, string, string, string?, string, Task<bool>>? Alert { get; set; }

    /// <summary>Page.DisplayActionSheet: (page, title, cancel, destruction, buttons) -> the chosen text.</summary>
    public static Func<Page, string?, string?, string?, string[], Task<string?>>? ActionSheet { get; set; }

    /// <summary>A toast or other short message shown over the app.</summary>
    public static Action<string>? Toast { get; set; }

    /// <summary>Share.RequestAsync with a file: (title, full path of the file handed to the system).</summary>
    public static Func<string, string, Task>? ShareFile { get; set; }

    /// <summary>Share.RequestAsync with text: (title, text).</summary>
    public static Func<string, string, Task>? ShareText { get; set; }

    /// <summary>FilePicker/MediaPicker: (title) -> full path of the file the user picked, or null.</summary>
    public static Func<string?, Task<string?>>? PickFile { get; set; }

    /// <summary>Popups (CommunityToolkit) currently shown over the page, newest last.</summary>
    public static IList<VisualElement> Popups { get; } = new List<VisualElement>();

    /// <summary>Raised when something the screen shows may have changed.</summary>
    public static event Action? Changed;

    public static void NotifyChanged() => Changed?.Invoke();
}

/// <summary>A camera view (ZXing's CameraBarcodeReaderView): the host hands it a scanned code.</summary>
public interface ICameraDevice
{
    bool IsDetecting { get; }
    void Deliver(string code);
}
