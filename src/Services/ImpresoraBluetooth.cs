/*
 * Holds a Bluetooth device's name, address and flags for listing, and Etiqueta shows the name with
 * a marker when the device is paired.
 */
namespace LoteriasApp.Services;

public class ImpresoraBluetooth
{
    public string Nombre { get; set; }
    public string Direccion { get; set; }
    public bool Emparejada { get; set; }
    public bool PareceImpresora { get; set; }

    public string Etiqueta
    {
        get
        {
            if (Emparejada)
                return Nombre + "  (emparejada)";
            else
                return Nombre;
        }
    }
}
