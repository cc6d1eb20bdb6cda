// Stand-in for Android's Bluetooth API (Android.Bluetooth) over the printer device stand-in: the folder $LOTTOKING_PRINTERS
// (else <temp>/printers) holds one "<Name>.printer" file per nearby printer (line 1: its MAC address; line 2: "bonded" once paired);
// what an RFCOMM socket receives is appended to "<Name>.out" beside it.
using Android.App;
using Android.Content;
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    /// <summary>
    /// Android also defines Bonding (11); here no bond is ever in progress.
    /// </summary>
    public enum Bond { None = 10, Bonded = 12 }

    public class BluetoothAdapter
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public static BluetoothAdapter? DefaultAdapter { get; } = new();
        bool discovering;

        internal static string Folder => Environment.GetEnvironmentVariable("LOTTOKING_PRINTERS") is { Length: > 0 } f
            ? f : Path.Combine(Path.GetTempPath(), "printers");

        static IEnumerable<BluetoothDevice> Nearby() => Directory.Exists(Folder)
            ? Directory.GetFiles(Folder, "*.printer").Order().Select(f => new BluetoothDevice(f)) : [];

        /// <summary>
        /// Always true here, while Android reports the adapter's actual on or off state.
        /// </summary>
        public bool IsEnabled => true;
        public ICollection<BluetoothDevice>? BondedDevices => Nearby().Where(d => d.BondState == Bond.Bonded).ToList();

        /// <summary>
        /// No address format check is made. An unknown or malformed address gives a device without
        /// a printer file, where Android throws on an invalid address.
        /// </summary>
        public BluetoothDevice? GetRemoteDevice(string? address) =>
            Nearby().FirstOrDefault(d => string.Equals(d.Address, address, StringComparison.OrdinalIgnoreCase))
            ?? new BluetoothDevice("", address);

        // Reports each device in range to the app's receivers (BluetoothDevice.ActionFound), then ActionDiscoveryFinished.
        public bool StartDiscovery()
        {
            discovering = true;
            Task.Run(() =>
            {
                foreach (var d in Nearby())
                    if (discovering) Application.Context.SendBroadcast(new Intent(BluetoothDevice.ActionFound) { Extra = d });
                discovering = false;
                Application.Context.SendBroadcast(new Intent(ActionDiscoveryFinished));
            });
            return true;
        }

        public bool CancelDiscovery() { discovering = false; return true; }
    }

    public class BluetoothDevice : IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        internal readonly string File;
        readonly string? address;
        internal BluetoothDevice(string file, string? address = null) { File = file; this.address = address; }

        string[] Lines => System.IO.File.Exists(File) ? System.IO.File.ReadAllLines(File) : [];
        public string? Name => System.IO.File.Exists(File) ? Path.GetFileNameWithoutExtension(File) : null;
        public string? Address => Lines.FirstOrDefault()?.Trim() ?? address;
        public Bond BondState => Lines.Skip(1).Any(l => l.Trim() == "bonded") ? Bond.Bonded : Bond.None;

        /// <summary>
        /// Bonding finishes at once, with no pairing prompt or bond-state broadcast, while Android
        /// starts it asynchronously.
        /// </summary>
        public bool CreateBond()
        {
            if (!System.IO.File.Exists(File)) return false;
            if (BondState != Bond.Bonded) System.IO.File.WriteAllLines(File, [Address!, "bonded"]);
            return true;
        }

        public BluetoothSocket? CreateRfcommSocketToServiceRecord(UUID? uuid) => new(this, uuid);
    }

    public class BluetoothSocket : IDisposable
    {
        internal const string Spp = "00001101-0000-1000-8000-00805f9b34fb";
        readonly BluetoothDevice device;
        readonly UUID? uuid;
        public Stream? OutputStream { get; private set; }

        internal BluetoothSocket(BluetoothDevice device, UUID? uuid) { this.device = device; this.uuid = uuid; }

        public void Connect()
        {
            if (!File.Exists(device.File)) throw new IOException("read failed, socket might closed or timeout");
            if (!string.Equals(uuid?.ToString(), Spp, StringComparison.OrdinalIgnoreCase)) throw new IOException("Service discovery failed");
            OutputStream = new FileStream(Path.ChangeExtension(device.File, ".out"), FileMode.Append, FileAccess.Write, FileShare.Read);
        }

        public Task ConnectAsync() => Task.Run(Connect);

        public void Close()
        {
            OutputStream?.Dispose();
            OutputStream = null;
        }

        public void Dispose() => Close();
    }
}

namespace Java.Util
{
    public sealed class UUID
    {
        readonly Guid value;
        UUID(Guid value) => this.value = value;
        public static UUID FromString(string name) => new(Guid.Parse(name));
        public override string ToString() => value.ToString();
    }
}
