/*
 * Three template holders, each needing its root page set before LoadDataTemplate runs. Two
 * delegate to the page's factories for sold numbers and cash movements. The third builds a
 * restricted-number card in code, with a bold title and a small detail line bound to
 * NumeroRestringido, styled by the page's ListItemCardStyle.
 */
using LoteriasApp.Models.Api;

namespace LoteriasApp.Views;

public partial class MisNumerosPage
{
    private sealed class VendidoTemplate
    {
        public MisNumerosPage root = null!;
        public object LoadDataTemplate() => root.CreateNumeroVendidoTemplate().CreateContent();
    }

    private sealed class RetiroTemplate
    {
        public MisNumerosPage root = null!;
        public object LoadDataTemplate() => root.CreateMovimientoDeCajaTemplate().CreateContent();
    }

    private sealed class RestringidoTemplate
    {
        public MisNumerosPage root = null!;

        public object LoadDataTemplate()
        {
            var numero = new Label { FontAttributes = FontAttributes.Bold, FontSize = 15 };
            numero.SetBinding(Label.TextProperty, nameof(NumeroRestringido.Titulo));
            var detalle = new Label { FontSize = 11 };
            detalle.SetBinding(Label.TextProperty, nameof(NumeroRestringido.Detalle));
            // If GetResource gives anything but a Style, the as-cast yields null and the card is
            // left unstyled.
            return new Frame
            {
                Style = root.GetResource("ListItemCardStyle") as Style,
                Margin = new Thickness(0, 3),
                Content = new VerticalStackLayout { Spacing = 1, Children = { numero, detalle } }
            };
        }
    }
}
