// Part of the .NET MAUI stand-in: Essentials (main thread, app/device info, permissions, storage, files, share, connectivity, dispatcher).
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.ApplicationModel
{
    /// <summary>There is one logical UI thread here: the caller's. Work runs inline.</summary>
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => action();
        public static Task InvokeOnMainThreadAsync(Action action) { action(); return Task.CompletedTask; }
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
    }

    public interface IAppInfo
    {
        string VersionString { get; }
    }

    public static class AppInfo
    {
        public static IAppInfo Current { get; } = new AppInfoImpl();

        sealed class AppInfoImpl : IAppInfo
        {
            static Assembly App => Microsoft.Maui.Controls.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly()!;
            public Version Version => App.GetName().Version ?? new Version(1, 0);
            /// <summary>
            /// The version comes from the app assembly: its informational version with anything
            /// after a '+' dropped, so 2.1.0+abc gives 2.1.0, or else the assembly version's first
            /// three parts. MAUI on Android reads the installed package's version name instead.
            /// </summary>
            public string VersionString => App.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? Version.ToString(3);
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

    /// <summary>Permissions: this machine's "user" grants what the app asks for.</summary>
    public static partial class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();
            /// <summary>
            /// Every permission reports Granted at once, and RequiredPermissions is never read.
            /// MAUI on Android checks the manifest and asks the system at run time.
            /// </summary>
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class Camera : BasePlatformPermission { }
    }
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string? Title { get; set; }
        public ShareFile? File { get; set; }
    }

    public interface IShare
    {
        Task RequestAsync(ShareFileRequest request);
    }

    /// <summary>Share hands the file or text to the host (the system's share sheet).</summary>
    public static class Share
    {
        public static IShare Default { get; } = new ShareImpl();

        sealed class ShareImpl : IShare
        {
            /// <summary>
            /// With no host handler set, the request completes and nothing is shared, where MAUI
            /// would open the system share sheet.
            /// </summary>
            public Task RequestAsync(ShareFileRequest request)
                => DeviceHost.ShareFile?.Invoke(request.Title ?? "", request.File!.FullPath) ?? Task.CompletedTask;
        }
    }
}

namespace Microsoft.Maui.ApplicationModel.Communication
{
    public enum PhoneNumberKind { Mobile }
}

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        /// <summary>LOTTOKING_APP_DATA, else a LottoKing folder under the user's local data folder.</summary>
        public static string AppDataDirectory
        {
            get
            {
                // MAUI returns the app's private files folder. Here the folder comes from the
                // environment or the user's local data folder, and it is created on every read.
                var dir = Environment.GetEnvironmentVariable("LOTTOKING_APP_DATA") is { Length: > 0 } env ? env
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "LottoKing");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// MAUI keeps its cache folder apart from app data. Here it is a cache subfolder inside
        /// AppDataDirectory.
        /// </summary>
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }

    /// <summary>A string-to-string store kept as JSON in one file of the app data folder.</summary>
    sealed class JsonStore
    {
        readonly string _file;
        readonly object _lock = new();
        public JsonStore(string file) => _file = file;
        string Path => System.IO.Path.Combine(FileSystem.AppDataDirectory, _file);

        Dictionary<string, string> Load() => File.Exists(Path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) ?? new() : new();

        public string? Get(string key) { lock (_lock) return Load().TryGetValue(key, out var v) ? v : null; }
        public void Set(string key, string value) { lock (_lock) { var d = Load(); d[key] = value; Save(d); } }
        public bool Remove(string key) { lock (_lock) { var d = Load(); var r = d.Remove(key); Save(d); return r; } }
        public void Clear() { lock (_lock) Save(new()); }
        void Save(Dictionary<string, string> d) => File.WriteAllText(Path, JsonSerializer.Serialize(d));
    }

    public interface IPreferences
    {
        void Clear(string? sharedName = null);
        void Set<T>(string key, T value, string? sharedName = null);
        T Get<T>(string key, T defaultValue, string? sharedName = null);
    }

    public static class Preferences
    {
        public static IPreferences Default { get; } = new PreferencesImpl();

        public static void Clear() => Default.Clear();
        public static string? Get(string key, string? defaultValue) => Default.Get(key, defaultValue);
        public static int Get(string key, int defaultValue) => Default.Get(key, defaultValue);
        public static void Set(string key, string? value) => Default.Set(key, value);
        public static void Set(string key, bool value) => Default.Set(key, value);
        public static void Set(string key, int value) => Default.Set(key, value);

        sealed class PreferencesImpl : IPreferences
        {
            readonly JsonStore _store = new("preferences.json");
            /// <summary>
            /// sharedName is ignored in Clear, Set and Get, so every name uses the one
            /// preferences.json. MAUI keeps a separate store for each shared name.
            /// </summary>
            public void Clear(string? sharedName = null) => _store.Clear();

            public void Set<T>(string key, T value, string? sharedName = null)
            {
                if (value == null) { _store.Remove(key); return; }
                _store.Set(key, Convert.ToString(value, CultureInfo.InvariantCulture)!);
            }

            public T Get<T>(string key, T defaultValue, string? sharedName = null)
            {
                var raw = _store.Get(key);
                if (raw == null) return defaultValue;
                try
                {
                    var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                    return (T)Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
                }
                catch (FormatException) { return defaultValue; }
            }
        }
    }

    public interface ISecureStorage
    {
        Task<string?> GetAsync(string key);
        Task SetAsync(string key, string value);
        bool Remove(string key);
    }

    public static class SecureStorage
    {
        public static ISecureStorage Default { get; } = new SecureStorageImpl();
        public static Task<string?> GetAsync(string key) => Default.GetAsync(key);
        public static Task SetAsync(string key, string value) => Default.SetAsync(key, value);
        public static bool Remove(string key) => Default.Remove(key);

        sealed class SecureStorageImpl : ISecureStorage
        {
            /// <summary>
            /// Values go into securestorage.json as plain JSON, read and written the same way as
            /// preferences. MAUI encrypts them with a key held in the Android keystore.
            /// </summary>
            readonly JsonStore _store = new("securestorage.json");
            public Task<string?> GetAsync(string key) => Task.FromResult(_store.Get(key));
            public Task SetAsync(string key, string value) { _store.Set(key, value); return Task.CompletedTask; }
            public bool Remove(string key) => _store.Remove(key);
        }
    }

    public class FilePickerFileType
    {
        public static FilePickerFileType Images { get; } = new();
    }

    public class PickOptions
    {
        public string? PickerTitle { get; set; }
        public FilePickerFileType? FileTypes { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public interface IFilePicker
    {
        Task<FileResult?> PickAsync(PickOptions? options = null);
    }

    /// <summary>The host plays the user choosing a file.</summary>
    public static class FilePicker
    {
        public static IFilePicker Default { get; } = new FilePickerImpl();

        sealed class FilePickerImpl : IFilePicker
        {
            public async Task<FileResult?> PickAsync(PickOptions? options = null)
            {
                // With no host handler the result is null, as if the user had cancelled. The file
                // types in the options are ignored.
                var path = DeviceHost.PickFile == null ? null : await DeviceHost.PickFile(options?.PickerTitle);
                return path == null ? null : new FileResult(path);
            }
        }
    }
}

namespace Microsoft.Maui.Devices
{
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs { }

    public interface IDeviceDisplay
    {
        DisplayInfo MainDisplayInfo { get; }
        event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }

    /// <summary>A 1080x2400 phone screen at density 2.75 (a common Android phone).</summary>
    public static class DeviceDisplay
    {
        public static IDeviceDisplay Current { get; } = new DeviceDisplayImpl();
        public static DisplayInfo MainDisplayInfo => Current.MainDisplayInfo;

        sealed class DeviceDisplayImpl : IDeviceDisplay
        {
            public DisplayInfo MainDisplayInfo { get; } = new(1080, 2400, 2.75);
            /// <summary>
            /// Handlers are dropped, so MainDisplayInfoChanged is never raised. MAUI raises it when
            /// the display changes, such as on rotation.
            /// </summary>
            public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
        }
    }

    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new("Android");
        public override string ToString() => Name;
    }

    public interface IDeviceInfo
    {
        string Model { get; }
        string Manufacturer { get; }
        string VersionString { get; }
        DevicePlatform Platform { get; }
    }

    public static class DeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImpl();

        sealed class DeviceInfoImpl : IDeviceInfo
        {
            /// <summary>
            /// These are fixed values on whatever machine this runs. MAUI reads them from the
            /// device.
            /// </summary>
            public string Model => "LottoKing stand-in";
            public string Manufacturer => "LottoKing";
            public string VersionString => "14";
            public DevicePlatform Platform => DevicePlatform.Android;
        }
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public interface IConnectivity { NetworkAccess NetworkAccess { get; } }

    public static class Connectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImpl();
        public static NetworkAccess NetworkAccess => Current.NetworkAccess;
        /// <summary>
        /// This is always Internet, whatever the machine's network state. MAUI reports the real
        /// connection.
        /// </summary>
        sealed class ConnectivityImpl : IConnectivity { public NetworkAccess NetworkAccess => NetworkAccess.Internet; }
    }
}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        bool IsRunning { get; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    public interface IDispatcher
    {
        IDispatcherTimer CreateTimer();
    }

    /// <summary>The app's one UI thread is the caller's: timers tick on the caller's SynchronizationContext when there is one.</summary>
    public sealed class Dispatcher : IDispatcher
    {
        public static IDispatcher Main { get; } = new Dispatcher();
        public IDispatcherTimer CreateTimer() => new DispatcherTimer();

        sealed class DispatcherTimer : IDispatcherTimer
        {
            Timer? _timer;
            SynchronizationContext? _ctx;
            public TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(100);
            public bool IsRunning => _timer != null;
            public event EventHandler? Tick;

            public void Start()
            {
                if (_timer != null) return;
                _ctx = SynchronizationContext.Current;
                _timer = new Timer(_ => OnTick(), null, Interval, Interval);
            }

            void OnTick()
            {
                if (_ctx != null) _ctx.Post(_ => Tick?.Invoke(this, EventArgs.Empty), null);
                else Tick?.Invoke(this, EventArgs.Empty);
            }

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
