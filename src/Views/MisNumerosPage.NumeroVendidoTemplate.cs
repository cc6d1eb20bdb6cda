/*
 * Builds in code the card that displays a sold-number item: a two-column grid with title, detail
 * and an optional limit line stacked on the left, and the amount on the right. Styles, colors and
 * the money converter are looked up by key through FindTemplateResource, which checks the page's
 * resources first and then the application's. The template only sets bindings, so every value
 * shown comes from the BindingContext of each card.
 */
using LoteriasApp.Models.Api;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LoteriasApp.Views
{
    public partial class MisNumerosPage : ContentPage
    {
        private DataTemplate CreateNumeroVendidoTemplate()
        {
            // The factory runs each time the template is applied, so every card gets its own
            // frame, grid and labels.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Style = FindTemplateResource("ListItemCardStyle") as Style,
                    Margin = new Thickness(0, 3)
                };

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto)),
                    ColumnSpacing = 8
                };

                var detailsStack = new VerticalStackLayout
                {
                    Spacing = 1
                };
                // Column 0 is Star, so the details take whatever width remains after the Auto
                // column has sized itself to the amount text.
                Grid.SetColumn(detailsStack, 0);

                var titleLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(NumeroVendido.Titulo)));
                detailsStack.Children.Add(titleLabel);

                var detailLabel = new Label
                {
                    FontSize = 11
                };
                detailLabel.SetBinding(Label.TextProperty, new Binding(nameof(NumeroVendido.Detalle)));
                detailLabel.SetAppThemeColor(Label.TextColorProperty,
                    FindTemplateResource("LightTextSecondary") as Color,
                    FindTemplateResource("DarkTextSecondary") as Color);
                detailsStack.Children.Add(detailLabel);

                var limitLabel = new Label
                {
                    FontSize = 11,
                    TextColor = FindTemplateResource("Warning") as Color
                };
                // The limit line follows TieneLimite, so it is hidden whenever that value is
                // false.
                limitLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(NumeroVendido.TieneLimite)));
                // Unlike the title and detail bindings, this path is a literal string, so renaming
                // the property is not caught at compile time; the converter receives "Disponible:
                // {0}" as its parameter.
                limitLabel.SetBinding(Label.TextProperty, new Binding("disponible",
                    converter: FindTemplateResource("MoneyConverter") as IValueConverter,
                    converterParameter: "Disponible: {0}"));
                detailsStack.Children.Add(limitLabel);

                grid.Children.Add(detailsStack);

                var amountLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(amountLabel, 1);
                amountLabel.SetBinding(Label.TextProperty, new Binding("monto",
                    converter: FindTemplateResource("MoneyConverter") as IValueConverter));
                // The light theme uses SuccessDark and the dark theme uses PrimaryLight.
                amountLabel.SetAppThemeColor(Label.TextColorProperty,
                    FindTemplateResource("SuccessDark") as Color,
                    FindTemplateResource("PrimaryLight") as Color);
                grid.Children.Add(amountLabel);

                frame.Content = grid;
                return frame;
            });
        }

        /// <summary>
        /// Callers cast the result with "as", so a missing key or a resource of the wrong type
        /// becomes a null style, color or converter instead of throwing.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
