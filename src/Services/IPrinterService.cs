/*
 * Declares printer discovery, Bluetooth pairing, a test print that returns a success flag with a
 * log, and sending raw bytes to a named printer.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace LoteriasApp.Services
{
    public interface IPrinterService
    {
        Task<ObservableCollection<string>> GetAvailablePrintersAsync();
        Task<List<ImpresoraBluetooth>> BuscarImpresorasAsync(CancellationToken ct = default);
        Task<bool> EmparejarAsync(string direccion, CancellationToken ct = default);
        Task<(bool ok, string log)> ProbarImpresoraAsync(string printerName, CancellationToken ct = default);
        /// <summary>
        /// The printer address is optional and defaults to null.
        /// </summary>
        Task PrintAsync(byte[] content, string printerName, string printerAddress = null);
    }
}
