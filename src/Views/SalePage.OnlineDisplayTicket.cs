using LoteriasApp.Services;
using Microsoft.Maui.Graphics;
using ZXing.Net.Maui;

namespace LoteriasApp.Views;

public partial class SalePage : ContentPage
{
    private sealed partial class OnlineDisplayTicket
    {
        public string Label { get; set; }         // Texto libre (ej: "Pote Número Extra Premium")
        public int Number { get; set; }
        public int Amount { get; set; }
        public string Modality { get; set; }      // Ej: "Triplestar(50%)"
        public string Prize2 { get; set; }        // Ej: "C:5$"
        public string Prize3 { get; set; }        // Ej: "T:50$"
        public string LotteryName { get; set; }  // Nombre de la lotería
        public TimeSpan RecordTime { get; set; }  // Hora de la jugada (hh:mm tt)
        public DateTime RecordDate { get; set; }  // Fecha de la jugada
        public string Result { get; set; }        // "Ganador", "Perdedor", "Pendiente"
        public string Reference { get; set; }     // Referencia de jugadas
        public string Zone { get; set; }
        public int BetReceiptId { get; set; }
        public string Serial { get; set; }        // Serial del ticket
        /// <summary>
        /// Members on dynamic elements are resolved only at runtime, so a misspelled member throws
        /// there instead of failing to compile.
        /// </summary>
        public List<dynamic> BetsWithResults { get; set; }

        public string TotalLabel { get; set; }  // Etiqueta para el Total del ticket, e.g. "COMPRAR"
        public bool Returnable { get; set; }

        /// <summary>
        /// The constructor sets nothing, so every string and the list stay null until assigned;
        /// readers must handle null, not just empty text.
        /// </summary>
        public OnlineDisplayTicket()
        {
        }
    }
}
