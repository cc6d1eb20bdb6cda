/*
 * Builds in code the card template for one cash-movement list item. It is a framed two-column
 * grid: type, detail and an optional note are stacked on the left, and the amount, passed through
 * a money converter, sits on the right. Styles, colors and converters are looked up by key, first
 * in the page's resources and then in the application's.
 */
namespace LoteriasApp.Views;

using LoteriasApp.ViewModels;
using LoteriasApp.Models.Api;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MisNumerosPage : ContentPage
{
    public MisNumerosPage()
	{
		InitializeComponent();
	}

    private DataTemplate CreateMovimientoDeCajaTemplate()
    {
        // The factory runs once for each item created, so every row gets its own controls, and the
        // bindings resolve against that row's binding context.
        return new DataTemplate(() =>
        {
            var frame = new Frame
            {
                Style = (Style)GetResource("ListItemCardStyle"),
                Margin = new Thickness(0, 3)
            };

            // The star column takes the width left over after the auto column has sized itself to
            // the amount, so the text shrinks before the amount does.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 8
            };

            var textStack = new VerticalStackLayout
            {
                Spacing = 1
            };
            Grid.SetColumn(textStack, 0);

            var tipoLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
            tipoLabel.SetBinding(Label.TextProperty, "tipo");
            textStack.Children.Add(tipoLabel);

            var detalleLabel = new Label
            {
                FontSize = 11
            };
            detalleLabel.SetBinding(Label.TextProperty, new Binding("Detalle", BindingMode.OneWay));
            // In the light theme the first resource is used; in the dark theme the second one is.
            detalleLabel.SetAppTheme(Label.TextColorProperty, GetResource("LightTextSecondary"), GetResource("DarkTextSecondary"));
            textStack.Children.Add(detalleLabel);

            var notaLabel = new Label
            {
                FontSize = 11
            };
            notaLabel.SetBinding(Label.TextProperty, "nota");
            // Visibility comes from the resource converter applied to the same note value, so the
            // label can be hidden instead of leaving an empty line.
            notaLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("nota", converter: (IValueConverter)GetResource("IsNotNullOrEmptyConverter")));
            notaLabel.SetAppTheme(Label.TextColorProperty, GetResource("LightTextSecondary"), GetResource("DarkTextSecondary"));
            textStack.Children.Add(notaLabel);

            grid.Children.Add(textStack);

            var montoLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(montoLabel, 1);
            montoLabel.SetBinding(Label.TextProperty, new Binding("monto", converter: (IValueConverter)GetResource("MoneyConverter")));
            grid.Children.Add(montoLabel);

            frame.Content = grid;
            return frame;
        });
    }

    /// <summary>
    /// A page-level key wins over an application key with the same name. The result is null when
    /// neither has the key or there is no current application.
    /// </summary>
    private object GetResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }
}
