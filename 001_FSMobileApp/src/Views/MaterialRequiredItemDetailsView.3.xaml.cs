using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Common;

namespace FSMobileApp.Views
{
	[DesignTimeVisible(false)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MaterialRequiredItemDetailsView : ContentView
	{
		public MaterialRequiredItemDetailsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A new DataTemplate is built each time this property is read.
		/// </summary>
		private DataTemplate LinkToParentItemTemplate => new DataTemplate(CreateLinkToParentCell);

		private object CreateLinkToParentCell()
		{
			var layout = new StackLayout();
			layout.Children.Add(CreateLinkToParentLineGrid());
			layout.Children.Add(CreateLinkToParentItemGrid());
			return new ViewCell { View = layout };
		}

		private Grid CreateLinkToParentLineGrid()
		{
			var grid = new Grid
			{
				BackgroundColor = Color.White,
				HeightRequest = 40d
			};
			// The binding goes through this view's BindingContext because the cell's own context
			// is the row item. Both grids are always built, and these flags decide which one
			// shows.
			grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.OpenLinkToParentLine", source: this));
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			// The item number always gets the full star column and the line counter the half one.
			// The two grids swap column order but keep that width split.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			grid.Children.Add(CreateRadioLabel("OpenLinkToParentLine_ItemRadio_{0}"));
			grid.Children.Add(CreateLineCounterLabel("OpenLinkToParentLine_LineCounter_{0}", 1));
			grid.Children.Add(CreateItemNumberLabel("OpenLinkToParentLine_ItemNumber_{0}", 2));
			grid.Children.Add(CreateSelectionBoxView(
				"OpenLinkToParentLine_RadPopUpItemBoxView_{0}",
				"OpenLinkToParentLine_RadPopUpItemSelectionCommand_{0}"));
			return grid;
		}

		private Grid CreateLinkToParentItemGrid()
		{
			var grid = new Grid
			{
				BackgroundColor = Color.White,
				HeightRequest = 40d
			};
			grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.OpenLinkToParentItem", source: this));
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

			grid.Children.Add(CreateRadioLabel("OpenLinkToParentItem_RadioUncheckIcon_{0}"));
			grid.Children.Add(CreateItemNumberLabel("OpenLinkToParentItem_ItemNumber_{0}", 1));
			grid.Children.Add(CreateLineCounterLabel("OpenLinkToParentItem_LineCounterText_{0}", 2));
			grid.Children.Add(CreateSelectionBoxView(
				"OpenLinkToParentItem_RadPopUpItemBoxview_{0}",
				"OpenLinkToParentItem_RadPopUpItemSelectionCommand_{0}"));
			return grid;
		}

		private Label CreateRadioLabel(string automationIdFormat)
		{
			var label = new Label
			{
				Style = (Style)GetStaticResource("MaterialIconLabelStyle"),
				Text = MaterialIcon.RadioUnChecked,
				TextColor = (Color)GetStaticResource("GrayColor"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			// Every part of a row gets an AutomationId from LineCounter with its own prefix, so UI
			// tests can find row 3's radio as "..._3".
			label.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: automationIdFormat));
			Grid.SetRow(label, 0);

			var selectedTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding("IsRadioButtonSelected", BindingMode.TwoWay),
				Value = "True"
			};
			selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("BlueColor") });
			selectedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = MaterialIcon.RadioChecked });
			label.Triggers.Add(selectedTrigger);
			return label;
		}

		private Label CreateLineCounterLabel(string automationIdFormat, int column)
		{
			var label = new Label
			{
				Style = (Style)GetStaticResource("DarkestGrayColor"),
				FontSize = (double)GetStaticResource("MediumSize"),
				VerticalTextAlignment = TextAlignment.Center
			};
			label.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: automationIdFormat));
			// "D2" pads to two digits, so 3 shows as "Line #03". It needs an integer LineCounter.
			label.SetBinding(Label.TextProperty, new Binding("LineCounter", stringFormat: "Line #{0:D2}"));
			Grid.SetColumn(label, column);
			return label;
		}

		private Label CreateItemNumberLabel(string automationIdFormat, int column)
		{
			var label = new Label
			{
				TextColor = (Color)GetStaticResource("GrayColor"),
				FontSize = (double)GetStaticResource("MidMediumSize"),
				LineBreakMode = LineBreakMode.TailTruncation,
				MaxLines = 2,
				VerticalTextAlignment = TextAlignment.Center
			};
			label.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: automationIdFormat));
			label.SetBinding(Label.TextProperty, new Binding("ItemNumber"));
			Grid.SetColumn(label, column);
			return label;
		}

		private BoxView CreateSelectionBoxView(string automationIdFormat, string tapAutomationIdFormat)
		{
			// Transparent and spanning all three columns, this box covers the whole row. It is
			// added last, so it sits above the labels and takes taps anywhere on the row.
			var boxView = new BoxView { BackgroundColor = Color.Transparent };
			boxView.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: automationIdFormat));
			Grid.SetRow(boxView, 0);
			Grid.SetColumn(boxView, 0);
			Grid.SetColumnSpan(boxView, 3);

			var tapGesture = new TapGestureRecognizer();
			tapGesture.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: tapAutomationIdFormat));
			// The source is this view, not the row, so the command comes from the screen's view
			// model while the parameter still comes from the row.
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RadPopUpItemSelectionCommand", source: this));
			// "." passes the row item itself as the command parameter, so the command gets the
			// tapped material line.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			boxView.GestureRecognizers.Add(tapGesture);
			return boxView;
		}

		private object GetStaticResource(string key)
		{
			// Only this view's own Resources are checked before the application's. The application
			// indexer throws if the key is in neither.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
