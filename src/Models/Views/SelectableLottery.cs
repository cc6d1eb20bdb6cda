/*
 * A lottery shown for selection. The CommunityToolkit generator turns _isSelected into an
 * IsSelected property that raises change notification, while the other properties raise none.
 * DisplayColor falls back to gray when ColorHex is empty or not a color.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LoteriasApp.Models.Api;

namespace LoteriasApp.Models.Views;

public partial class SelectableLottery : ObservableObject
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Abbreviation { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string ColorHex { get; set; } = string.Empty;
    public string CloseHour { get; set; } = string.Empty;
    public int FromId { get; set; }
    public List<JugadaDelTipo> Jugadas { get; set; } = new();

    [ObservableProperty]
    private bool _isSelected;

    public Color DisplayColor => Color.TryParse(ColorHex, out var color) ? color : Colors.Gray;
}
