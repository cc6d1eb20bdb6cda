// Stand-in for the Android host types the app's Bluetooth code uses: Manifest permissions, the application Context and its broadcasts.
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}

namespace Android.OS
{
    public interface IParcelable { }
}

namespace Android.Content
{
    public class Intent
    {
        public Intent(string action) => Action = action;
        public string? Action { get; }
        internal IParcelable? Extra;
        /// <summary>
        /// The name is ignored, so any key returns the single extra, unlike Android, which returns
        /// null for a missing key.
        /// </summary>
        public IParcelable? GetParcelableExtra(string? name) => Extra;
    }

    public class IntentFilter
    {
        internal readonly List<string> Actions = [];
        public IntentFilter(string action) => Actions.Add(action);
        public void AddAction(string? action) => Actions.Add(action!);
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context? context, Intent? intent);
    }

    public class Context
    {
        readonly List<(BroadcastReceiver r, IntentFilter f)> receivers = [];

        public Intent? RegisterReceiver(BroadcastReceiver? receiver, IntentFilter? filter)
        {
            lock (receivers) receivers.Add((receiver!, filter!));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver? receiver)
        {
            lock (receivers) receivers.RemoveAll(x => x.r == receiver);
        }

        /// <summary>
        /// Receivers run synchronously on the sender's thread, unlike Android, which delivers
        /// broadcasts asynchronously on the main thread.
        /// </summary>
        public void SendBroadcast(Intent? intent)
        {
            List<(BroadcastReceiver r, IntentFilter f)> now;
            lock (receivers) now = [.. receivers];
            foreach (var (r, f) in now)
                if (f.Actions.Contains(intent!.Action!)) r.OnReceive(this, intent);
        }
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();
    }
}

// Namespaces RequestPermissions.cs imports but takes nothing from.
namespace Android.Content.PM { internal static class None { } }
namespace AndroidX.Core.App { internal static class None { } }
namespace AndroidX.Core.Content { internal static class None { } }
