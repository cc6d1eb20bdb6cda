/*
 * Finds, pairs, tests and prints to Bluetooth printers on Android. Each public operation goes
 * through AdaptadorAsync for permission and adapter checks. Searching merges bonded devices with
 * those reported during discovery into one dictionary keyed by address. Sending opens an RFCOMM
 * socket to the chosen device and writes the bytes; ProbarImpresoraAsync and PrintAsync both use
 * EnviarAsync and differ in whether the step log is returned.
 */
using System.Collections.ObjectModel;
using Android.Bluetooth;
using Android.Content;
using Java.Util;
using LoteriasApp.Platforms.Android;

namespace LoteriasApp.Services;

/// <summary>
/// Impresoras térmicas por Bluetooth clásico (SPP), con el API de Android.
/// </summary>
public class PrinterService : IPrinterService
{
    /// <summary>
    /// The service UUID passed when opening the RFCOMM socket in EnviarAsync.
    /// </summary>
    private static readonly UUID Spp = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

    /// <summary>Pedazos de nombre que suelen traer las térmicas.</summary>
    private static readonly string[] PistasDeImpresora = { "print", "impres", "pos", "pt-", "mtp", "rpp", "thermal" };

    /// <summary>
    /// Connect permission is always requested, and scan permission only when buscar is true. A
    /// denial throws UnauthorizedAccessException, and a missing or disabled adapter throws
    /// InvalidOperationException.
    /// </summary>
    private static async Task<BluetoothAdapter> AdaptadorAsync(bool buscar = false)
    {
        if (await Permissions.RequestAsync<BluetoothConnectPermission>() != PermissionStatus.Granted
            || buscar && await Permissions.RequestAsync<BluetoothScanPermission>() != PermissionStatus.Granted)
            throw new UnauthorizedAccessException("Falta el permiso de Bluetooth (BLUETOOTH_CONNECT / BLUETOOTH_SCAN)");

        var adaptador = BluetoothAdapter.DefaultAdapter;
        if (adaptador == null || !adaptador.IsEnabled)
            throw new InvalidOperationException("El Bluetooth está apagado");
        return adaptador;
    }

    /// <summary>
    /// Lists only bonded devices, by name, and drops those without one. Denied permission or
    /// Bluetooth turned off gives an empty list instead of an exception.
    /// </summary>
    public async Task<ObservableCollection<string>> GetAvailablePrintersAsync()
    {
        try
        {
            var adaptador = await AdaptadorAsync();
            return new ObservableCollection<string>((adaptador.BondedDevices ?? []).Select(d => d.Name).Where(n => !string.IsNullOrEmpty(n))!);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or InvalidOperationException)
        {
            return new ObservableCollection<string>();
        }
    }

    public async Task<List<ImpresoraBluetooth>> BuscarImpresorasAsync(CancellationToken ct = default)
    {
        var adaptador = await AdaptadorAsync(buscar: true);
        // Keyed by address, so a device seen both as bonded and during discovery, or reported
        // twice, keeps only its latest entry.
        var encontradas = new Dictionary<string, ImpresoraBluetooth>();
        foreach (var d in adaptador.BondedDevices ?? [])
            Agregar(encontradas, d);

        var fin = new TaskCompletionSource();
        var receptor = new Receptor(encontradas, fin);
        var filtro = new IntentFilter(BluetoothDevice.ActionFound);
        filtro.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
        global::Android.App.Application.Context.RegisterReceiver(receptor, filtro);
        try
        {
            adaptador.StartDiscovery();
            // Ends at the discovery-finished broadcast or after 12 seconds. Cancelling ct only
            // ends the delay early, since WhenAny does not throw, and the devices found so far are
            // returned.
            await Task.WhenAny(fin.Task, Task.Delay(TimeSpan.FromSeconds(12), ct));
        }
        finally
        {
            // Runs even on failure, so discovery does not keep running and the receiver does not
            // stay registered.
            adaptador.CancelDiscovery();
            global::Android.App.Application.Context.UnregisterReceiver(receptor);
        }

        // Takes the same lock as Agregar, which the receiver calls from its callbacks. Devices
        // whose names look like printers sort first, then the rest by name.
        lock (encontradas)
            return encontradas.Values.OrderByDescending(i => i.PareceImpresora).ThenBy(i => i.Nombre).ToList();
    }

    private sealed class Receptor(Dictionary<string, ImpresoraBluetooth> encontradas, TaskCompletionSource fin) : BroadcastReceiver
    {
        public override void OnReceive(Context? context, Intent? intent)
        {
            if (intent?.Action == BluetoothAdapter.ActionDiscoveryFinished)
                fin.TrySetResult();
            else if (intent?.GetParcelableExtra(BluetoothDevice.ExtraDevice) is BluetoothDevice d)
                Agregar(encontradas, d);
        }
    }

    private static void Agregar(Dictionary<string, ImpresoraBluetooth> encontradas, BluetoothDevice d)
    {
        // A device without an address is ignored, and one without a name is listed by its address.
        // PareceImpresora is a case-insensitive substring test, so a name like "Printer 58"
        // matches "print".
        if (string.IsNullOrEmpty(d.Address)) return;
        var nombre = string.IsNullOrEmpty(d.Name) ? d.Address : d.Name;
        lock (encontradas)
            encontradas[d.Address] = new ImpresoraBluetooth
            {
                Nombre = nombre,
                Direccion = d.Address,
                Emparejada = d.BondState == Bond.Bonded,
                PareceImpresora = PistasDeImpresora.Any(p => nombre.Contains(p, StringComparison.OrdinalIgnoreCase))
            };
    }

    public async Task<bool> EmparejarAsync(string direccion, CancellationToken ct = default)
    {
        var adaptador = await AdaptadorAsync(buscar: true);
        adaptador.CancelDiscovery();
        var equipo = adaptador.GetRemoteDevice(direccion);
        if (equipo == null) return false;
        // A device that is already bonded counts as success; if CreateBond returns false, the
        // method ends at once with false.
        if (equipo.BondState == Bond.Bonded) return true;
        if (!equipo.CreateBond()) return false;

        // El emparejamiento termina aparte; se espera hasta 15 segundos.
        for (var i = 0; i < 30 && equipo.BondState != Bond.Bonded; i++)
            await Task.Delay(500, ct);
        // Returns false if bonding has not finished by the end of the wait; cancelling ct during
        // the wait throws from Task.Delay instead.
        return equipo.BondState == Bond.Bonded;
    }

    public async Task<(bool ok, string log)> ProbarImpresoraAsync(string printerName, CancellationToken ct = default)
    {
        var pasos = new List<string>();
        try
        {
            var e = new ESCPOS_NET.Emitters.EPSON();
            var prueba = ESCPOS_NET.Utilities.ByteSplicer.Combine(
                e.Initialize(),
                e.CenterAlign(),
                e.PrintLine("LottoKing"),
                e.PrintLine("Prueba de impresora"),
                e.PrintLine(printerName),
                e.PrintLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm")),
                e.LeftAlign(),
                e.FullCutAfterFeed(3));
            // Sent by name only, so the printer must be bonded under exactly that name.
            await EnviarAsync(prueba, printerName, null, pasos, ct);
            return (true, string.Join(". ", pasos));
        }
        catch (Exception ex)
        {
            // Any failure, including the adapter and lookup exceptions, becomes false, with the
            // steps reached so far plus the error message.
            pasos.Add(ex.Message);
            return (false, string.Join(". ", pasos));
        }
    }

    /// <summary>
    /// Returns no step log, and the send cannot be cancelled.
    /// </summary>
    public Task PrintAsync(byte[] content, string printerName, string printerAddress = null) =>
        EnviarAsync(content, printerName, printerAddress, new List<string>(), CancellationToken.None);

    private static async Task EnviarAsync(byte[] datos, string nombre, string? direccion, List<string> pasos, CancellationToken ct)
    {
        var adaptador = await AdaptadorAsync();
        // An address takes precedence over the name. By name, only bonded devices with an exactly
        // equal name qualify, and the first one found is used.
        var equipo = !string.IsNullOrEmpty(direccion)
            ? adaptador.GetRemoteDevice(direccion)
            : adaptador.BondedDevices?.FirstOrDefault(d => d.Name == nombre);
        if (equipo == null)
            throw new InvalidOperationException($"La impresora {nombre} no está emparejada");

        pasos.Add($"Conectando a {equipo.Name ?? nombre} ({equipo.Address})");
        // The socket is disposed when the method leaves, which closes the connection after the
        // flush or on any exception.
        using var socket = equipo.CreateRfcommSocketToServiceRecord(Spp)
            ?? throw new IOException("No se pudo abrir el canal con la impresora");
        await socket.ConnectAsync();
        await socket.OutputStream!.WriteAsync(datos, ct);
        await socket.OutputStream.FlushAsync(ct);
        pasos.Add($"Enviados {datos.Length} bytes");
    }
}
