/*
 * Builds in code the view for one printer entry on the settings page: a rounded card whose binding
 * context is the entry itself. Tapping the card runs EmparejarCommand, found on the nearest
 * ancestor of type SettingsViewModel, and passes the entry as the parameter. A two-column grid
 * holds the bound Nombre and Direccion on the left and two status labels on the right, which
 * Emparejada shows or hides. Colors and the converter are read from application resources through
 * GetResource.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LoteriasApp.Services;
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views {
    
    
    /// <summary>
    /// SettingsPage
    /// </summary>
    public partial class SettingsPage : global::Microsoft.Maui.Controls.ContentPage {
        /// <summary>
        /// Each call creates a new helper and a new view tree, so no elements are shared between
        /// calls.
        /// </summary>
        private object LoadDataTemplate() => new ImpresoraTemplate().LoadDataTemplate();

        private sealed partial class ImpresoraTemplate {
            internal object LoadDataTemplate() {
                var frame = new Frame
                {
                    Padding = new Thickness(10, 8),
                    Margin = new Thickness(0, 3),
                    CornerRadius = 10f,
                    HasShadow = false
                };
                // The color follows the app theme and switches between the light and dark resource
                // when the theme changes, instead of being fixed when the card is created.
                frame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    GetResource<Color>("LightInputBackground"),
                    GetResource<Color>("DarkInputBackground"));

                var tap = new TapGestureRecognizer();
                // The card's binding context is the entry, so the command is found by walking up
                // to an ancestor whose binding context is a SettingsViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("EmparejarCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SettingsViewModel))));
                // Binding to "." passes the entry object itself to the command.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                frame.GestureRecognizers.Add(tap);

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto))
                };

                var datos = new VerticalStackLayout();
                Grid.SetColumn(datos, 0);

                var nombre = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                nombre.SetBinding(Label.TextProperty, new Binding(nameof(ImpresoraBluetooth.Nombre)));
                datos.Children.Add(nombre);

                var direccion = new Label
                {
                    FontSize = 11
                };
                direccion.SetBinding(Label.TextProperty, new Binding(nameof(ImpresoraBluetooth.Direccion)));
                direccion.SetAppThemeColor(Label.TextColorProperty,
                    GetResource<Color>("LightTextSecondary"),
                    GetResource<Color>("DarkTextSecondary"));
                datos.Children.Add(direccion);

                grid.Children.Add(datos);

                var emparejada = new Label
                {
                    Text = "Emparejada",
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = GetResource<Color>("Success")
                };
                Grid.SetColumn(emparejada, 1);
                // Both status labels sit in column 1. This one shows when Emparejada is true, and
                // the next one is bound through the resource named InverseBoolConverter.
                emparejada.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ImpresoraBluetooth.Emparejada)));
                grid.Children.Add(emparejada);

                var emparejar = new Label
                {
                    Text = "Tocar para emparejar",
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = GetResource<Color>("Primary")
                };
                Grid.SetColumn(emparejar, 1);
                emparejar.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(nameof(ImpresoraBluetooth.Emparejada),
                        converter: GetResource<IValueConverter>("InverseBoolConverter")));
                grid.Children.Add(emparejar);

                frame.Content = grid;
                return frame;
            }

            /// <summary>
            /// Returns null when there is no current application, the key is missing, or the stored
            /// value is not a T. Callers therefore get null instead of an exception.
            /// </summary>
            private static T GetResource<T>(string key) where T : class {
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
                    return value as T;
                return null;
            }
        }
    }
}
