/*
 * Builds the numbers screen in code. It has three section buttons, a status area with the error,
 * summary and spinner, and three lists stacked in one grid cell inside a RefreshView. Each list's
 * visibility and each button's colour follow the same flag, so only the selected section shows.
 */
using LoteriasApp.ViewModels;

namespace LoteriasApp.Views;

public partial class MisNumerosPage : ContentPage
{
	private void InitializeComponent()
	{
		Title = "Numeros";

		var secciones = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)),
			ColumnSpacing = 6
		};
		Grid.SetRow(secciones, 0);
		secciones.Children.Add(CrearBotonSeccion("Vendidos", 0, "VerVendidosCommand", "VeVendidos"));
		secciones.Children.Add(CrearBotonSeccion("Restringidos", 1, "VerRestringidosCommand", "VeRestringidos"));
		secciones.Children.Add(CrearBotonSeccion("Retiros", 2, "VerRetirosCommand", "VeRetiros"));

		var estado = new VerticalStackLayout { Spacing = 4 };
		Grid.SetRow(estado, 1);

		var error = new Label { FontSize = 13 };
		error.SetBinding(Label.TextProperty, "ErrorMessage");
		error.SetBinding(VisualElement.IsVisibleProperty, "HasError");
		error.SetValue(Label.TextColorProperty, Recurso("Danger"));
		estado.Children.Add(error);

		var resumen = new Label { FontSize = 12 };
		resumen.SetBinding(Label.TextProperty, "ResumenVendidos");
		resumen.SetBinding(VisualElement.IsVisibleProperty, "VeVendidos");
		resumen.SetAppTheme(Label.TextColorProperty, Recurso("LightTextSecondary"), Recurso("DarkTextSecondary"));
		estado.Children.Add(resumen);

		var cargando = new ActivityIndicator { HeightRequest = 26 };
		cargando.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
		cargando.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
		cargando.SetValue(ActivityIndicator.ColorProperty, Recurso("Primary"));
		estado.Children.Add(cargando);

		var listas = new Grid();
		listas.Children.Add(CrearLista("Vendidos", "VeVendidos", "Sin numeros vendidos hoy",
			new DataTemplate(new VendidoTemplate { root = this }.LoadDataTemplate)));
		listas.Children.Add(CrearLista("Restringidos", "VeRestringidos", "La banca no tiene numeros topados ni bloqueados",
			new DataTemplate(new RestringidoTemplate { root = this }.LoadDataTemplate)));
		listas.Children.Add(CrearLista("Retiros", "VeRetiros", "Sin movimientos de efectivo",
			new DataTemplate(new RetiroTemplate { root = this }.LoadDataTemplate)));

		var refresco = new RefreshView { Content = listas };
		Grid.SetRow(refresco, 2);
		refresco.SetBinding(RefreshView.CommandProperty, "CargarCommand");
		refresco.SetBinding(RefreshView.IsRefreshingProperty, "IsLoading");

		var raiz = new Grid
		{
			RowDefinitions = new RowDefinitionCollection(
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star)),
			Padding = new Thickness(10, 8),
			RowSpacing = 8
		};
		raiz.Children.Add(secciones);
		raiz.Children.Add(estado);
		raiz.Children.Add(refresco);

		Content = raiz;
	}

	/// <summary>
	/// The background colour comes from converting the section's visibility flag with
	/// SeccionColorConverter.
	/// </summary>
	private static Button CrearBotonSeccion(string texto, int columna, string comando, string visible)
	{
		var boton = new Button
		{
			Text = texto,
			FontSize = 13,
			HeightRequest = 40,
			CornerRadius = 10,
			TextColor = Colors.White
		};
		Grid.SetColumn(boton, columna);
		boton.SetBinding(Button.CommandProperty, comando);
		boton.SetBinding(VisualElement.BackgroundColorProperty,
			new Binding(visible, converter: (IValueConverter)Recurso("SeccionColorConverter")));
		return boton;
	}

	private static CollectionView CrearLista(string elementos, string visible, string textoVacio, DataTemplate plantilla)
	{
		var vacio = new Label
		{
			Text = textoVacio,
			HorizontalOptions = LayoutOptions.Center,
			Margin = new Thickness(0, 30)
		};
		vacio.SetAppTheme(Label.TextColorProperty, Recurso("Gray500"), Recurso("Gray500"));

		var lista = new CollectionView
		{
			EmptyView = vacio,
			ItemTemplate = plantilla
		};
		lista.SetBinding(ItemsView.ItemsSourceProperty, elementos);
		lista.SetBinding(VisualElement.IsVisibleProperty, visible);
		return lista;
	}

	/// <summary>
	/// Resources are read from the application's dictionary only, not the page's.
	/// </summary>
	private static object Recurso(string clave) => Application.Current!.Resources[clave];
}
