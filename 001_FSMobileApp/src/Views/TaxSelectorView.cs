/*
 * Builds the tax selector page in code: it registers a few named elements, stores them in fields,
 * then assembles a custom navigation bar and a main layout and hands both to BaseView through
 * NavBarContentProperty and MainContentProperty. Almost all displayed state comes from bindings
 * against the page's BindingContext, such as ShowBackTitle, ShowCancel, TaxGroupDetails and
 * MockTicketTotalTaxSelector. The main layout holds a three-column list of taxes and carries an
 * attached RadPopup that shows one tax group's codes. Two helpers supply styles and colors,
 * looking in page resources before application resources, and turn translation keys into text.
 */
#pragma warning disable 1591

using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views {
	public partial class TaxSelectorView : global::FSMobileApp.Views.BaseView
	{
		/// <summary>
		/// Creates every element up front, then configures and nests them. The popup,
		/// GridInnerLayout, collectionView and TaxSelector fields are assigned only here.
		/// </summary>
		private void InitializeComponent ()
		{
			// Reuses a name scope already attached to the page, or creates one. SetNameScope runs
			// in both cases, so the names registered below always land in the scope attached to
			// this page.
			INameScope nameScope = NameScope.GetNameScope (this);
			if (nameScope == null)
				nameScope = new NameScope ();
			NameScope.SetNameScope (this, nameScope);

			// Navigation bar
			var navBarGrid = new Grid ();
			var backStack = new StackLayout ();
			var backTap = new TapGestureRecognizer ();
			var backIconLabel = new Label ();
			var backTitleLabel = new Label ();
			var cancelLabel = new Label ();
			var cancelTap = new TapGestureRecognizer ();
			var titleLabel = new Label ();
			var doneLabel = new Label ();
			var saveTap = new TapGestureRecognizer ();

			// Main content
			var mainLayout = new StackLayout ();
			var taxGroupPopup = new RadPopup ();
			var popupBorder = new RadBorder ();
			var innerLayoutGrid = new Grid ();
			var popupFrame = new Frame ();
			var popupGrid = new Grid ();
			var headerStack = new StackLayout ();
			var groupTitleLabel = new Label ();
			var groupNameLabel = new Label ();
			var columnHeaderGrid = new Grid ();
			var taxNameLabel = new Label ();
			var percentLabel = new Label ();
			var amountLabel = new Label ();
			var taxCodesLayout = new StackLayout ();
			var doneButtonStack = new StackLayout ();
			var doneButton = new Button ();
			var taxList = new CollectionView ();
			var taxListLayout = new GridItemsLayout (ItemsLayoutOrientation.Vertical);

			// Registering names lets lookups by name find these elements. StyleId is only filled
			// in when nothing has set it yet, so an existing value is kept.
			nameScope.RegisterName ("TaxSelector", this);
			if (StyleId == null)
				StyleId = "TaxSelector";
			nameScope.RegisterName ("popup", taxGroupPopup);
			nameScope.RegisterName ("GridInnerLayout", innerLayoutGrid);
			if (innerLayoutGrid.StyleId == null)
				innerLayoutGrid.StyleId = "GridInnerLayout";
			nameScope.RegisterName ("collectionView", taxList);
			if (taxList.StyleId == null)
				taxList.StyleId = "collectionView";
			TaxSelector = this;
			popup = taxGroupPopup;
			GridInnerLayout = innerLayoutGrid;
			collectionView = taxList;

			// Apart from the popup's done button, the bindings below name no source, so they
			// resolve against whatever BindingContext this flag leads to.
			SetValue (ViewModelLocator.AutoWireViewModelProperty, true);
			// Hides the platform navigation bar, because navBarGrid is supplied as the bar
			// instead.
			SetValue (NavigationPage.HasNavigationBarProperty, false);

			navBarGrid.RowSpacing = 0.0;
			navBarGrid.ColumnSpacing = 0.0;
			navBarGrid.Padding = new Thickness (0.0);
			// Star widths 1.4 : 8.4 : 0.8 split the bar roughly 13% / 79% / 7.5%. On a
			// 360-unit-wide bar that gives about 47.5, 285.3 and 27.2 units, since spacing and
			// padding are zero.
			navBarGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1.4, GridUnitType.Star) });
			navBarGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (8.4, GridUnitType.Star) });
			navBarGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.8, GridUnitType.Star) });

			backStack.AutomationId = "TaxSelectorView_BackStack";
			// Back and Cancel both occupy column 0. Which of them is shown depends only on the
			// ShowBackTitle and ShowCancel flags.
			Grid.SetColumn (backStack, 0);
			backStack.Spacing = 5.0;
			backStack.Orientation = StackOrientation.Horizontal;
			backStack.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ShowBackTitle"));
			backTap.AutomationId = "TaxSelectorView_BackPressed";
			backTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BackPressedCommand"));
			backTap.NumberOfTapsRequired = 1;
			backStack.GestureRecognizers.Add (backTap);

			backIconLabel.AutomationId = "TaxSelectorView_BackIcon";
			backIconLabel.Text = MaterialIcon.Back;
			backIconLabel.Style = (Style)FindStaticResource ("MaterialIconLabelStyle");
			backStack.Children.Add (backIconLabel);

			backTitleLabel.AutomationId = "TaxSelectorView_BackTitle";
			backTitleLabel.SetBinding (Label.TextProperty, new Binding ("NavBackTitle"));
			backTitleLabel.HorizontalOptions = LayoutOptions.Start;
			backTitleLabel.Style = (Style)FindStaticResource ("NavTitleLabelStyle");
			backTitleLabel.VerticalTextAlignment = TextAlignment.Center;
			backTitleLabel.HorizontalTextAlignment = TextAlignment.Start;
			backStack.Children.Add (backTitleLabel);
			navBarGrid.Children.Add (backStack);

			cancelLabel.AutomationId = "TaxSelectorView_CancelNavTitle";
			Grid.SetColumn (cancelLabel, 0);
			cancelLabel.Text = TranslateText ("CancelNavTitle");
			cancelLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ShowCancel"));
			cancelLabel.Style = (Style)FindStaticResource ("NavTitleLabelStyle");
			cancelLabel.TextDecorations = TextDecorations.Underline;
			cancelLabel.HorizontalTextAlignment = TextAlignment.Start;
			cancelLabel.VerticalTextAlignment = TextAlignment.Center;
			cancelTap.AutomationId = "TaxSelectorView_CancelCommand";
			cancelTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("CancelCommand"));
			cancelLabel.GestureRecognizers.Add (cancelTap);
			navBarGrid.Children.Add (cancelLabel);

			titleLabel.AutomationId = "TaxSelectorView_TaxTitle";
			Grid.SetColumn (titleLabel, 1);
			titleLabel.Text = TranslateText ("TaxTitle");
			titleLabel.Style = (Style)FindStaticResource ("NavTitleLabelStyle");
			titleLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
			navBarGrid.Children.Add (titleLabel);

			doneLabel.AutomationId = "TaxSelectorView_DoneTitle";
			Grid.SetColumn (doneLabel, 2);
			doneLabel.Text = TranslateText ("DoneLowerTitle");
			// Done is bound to ShowCancel, the same flag as Cancel, so the two appear and
			// disappear together.
			doneLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ShowCancel"));
			doneLabel.Style = (Style)FindStaticResource ("NavTitleLabelStyle");
			doneLabel.TextDecorations = TextDecorations.Underline;
			doneLabel.HorizontalTextAlignment = TextAlignment.End;
			doneLabel.VerticalTextAlignment = TextAlignment.Center;
			saveTap.AutomationId = "TaxSelectorView_SaveCommand";
			saveTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("SaveCommand"));
			doneLabel.GestureRecognizers.Add (saveTap);
			navBarGrid.Children.Add (doneLabel);

			SetValue (BaseView.NavBarContentProperty, navBarGrid);

			mainLayout.Margin = new Thickness (15.0);

			// Open state follows TaxGroupDetails.IsOpenPopup. The popup appears when that flag on
			// the bound TaxGroupDetails object becomes true and is placed centered over its owner.
			taxGroupPopup.SetValue (PopupBase.IsModalProperty, false);
			taxGroupPopup.OutsideBackgroundColor = (Color)FindStaticResource ("ModalColor");
			taxGroupPopup.SetBinding (PopupBase.IsOpenProperty, new Binding ("TaxGroupDetails.IsOpenPopup"));
			taxGroupPopup.SetValue (PopupBase.PlacementProperty, PlacementMode.Center);

			// Fixed 350-unit width with 8-unit rounded corners on a white background forms the
			// visible card. The grid and frame inside it are layered on top.
			popupBorder.WidthRequest = 350.0;
			popupBorder.SetValue (RadBorder.CornerRadiusProperty, new Thickness (8.0));
			popupBorder.BackgroundColor = Color.White;

			innerLayoutGrid.BackgroundColor = Color.Transparent;

			popupFrame.HasShadow = true;
			popupFrame.Padding = new Thickness (10.0);

			popupGrid.RowSpacing = 10.0;
			popupGrid.ColumnSpacing = 10.0;
			popupGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			popupGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			popupGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			Grid.SetRow (headerStack, 0);
			Grid.SetColumn (headerStack, 0);
			headerStack.Padding = new Thickness (10.0);
			headerStack.Orientation = StackOrientation.Vertical;

			groupTitleLabel.AutomationId = "TaxSelectorView_TaxGroupDetails";
			groupTitleLabel.Text = TranslateText ("TaxGroupDetails");
			// The string "Bold" is converted to a Font, so the label gets bold styling at the
			// default size.
			groupTitleLabel.SetValue (Label.FontProperty, new FontTypeConverter ().ConvertFromInvariantString ("Bold"));
			groupTitleLabel.TextColor = (Color)FindStaticResource ("BlackColor");
			groupTitleLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
			headerStack.Children.Add (groupTitleLabel);

			groupNameLabel.AutomationId = "TaxSelectorView_TaxGroupDetails_Name";
			groupNameLabel.SetBinding (Label.TextProperty, new Binding ("TaxGroupDetails.Name"));
			groupNameLabel.Margin = new Thickness (0.0, 10.0, 0.0, 5.0);
			groupNameLabel.MaxLines = 1;
			groupNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
			groupNameLabel.TextColor = (Color)FindStaticResource ("LightSkyBlueColor");
			groupNameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
			groupNameLabel.SetValue (Label.FontProperty, new FontTypeConverter ().ConvertFromInvariantString ("Bold"));
			headerStack.Children.Add (groupNameLabel);
			popupGrid.Children.Add (headerStack);

			columnHeaderGrid.Padding = new Thickness (10.0, 0.0);
			Grid.SetRow (columnHeaderGrid, 1);
			columnHeaderGrid.RowSpacing = 0.0;
			columnHeaderGrid.ColumnSpacing = 25.0;
			columnHeaderGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			// Star widths 4 : 2 : 2 give the name half and percent and amount a quarter each,
			// after two 25-unit column gaps. For example, 300 units of width leaves 250, split
			// into 125, 62.5 and 62.5.
			columnHeaderGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (4, GridUnitType.Star) });
			columnHeaderGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
			columnHeaderGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });

			taxNameLabel.AutomationId = "TaxSelectorView_TaxNameTitle";
			Grid.SetRow (taxNameLabel, 0);
			Grid.SetColumn (taxNameLabel, 0);
			taxNameLabel.Text = TranslateText ("TaxNameTitle");
			taxNameLabel.TextColor = (Color)FindStaticResource ("GrayColor");
			taxNameLabel.FontSize = (double)FindStaticResource ("LittleSize");
			columnHeaderGrid.Children.Add (taxNameLabel);

			percentLabel.AutomationId = "TaxSelectorView_PercentTitle";
			Grid.SetRow (percentLabel, 0);
			Grid.SetColumn (percentLabel, 1);
			percentLabel.Text = TranslateText ("PercentTitle");
			percentLabel.TextColor = (Color)FindStaticResource ("GrayColor");
			percentLabel.FontSize = (double)FindStaticResource ("LittleSize");
			columnHeaderGrid.Children.Add (percentLabel);

			amountLabel.AutomationId = "TaxSelectorView_AmountTitle";
			Grid.SetRow (amountLabel, 0);
			Grid.SetColumn (amountLabel, 2);
			amountLabel.Text = TranslateText ("AmountTitle");
			amountLabel.TextColor = (Color)FindStaticResource ("GrayColor");
			amountLabel.FontSize = (double)FindStaticResource ("LittleSize");
			columnHeaderGrid.Children.Add (amountLabel);
			popupGrid.Children.Add (columnHeaderGrid);

			taxCodesLayout.AutomationId = "TaxSelectorView_TaxCodes";
			AutomationProperties.SetIsInAccessibleTree (taxCodesLayout, true);
			Grid.SetRow (taxCodesLayout, 2);
			// One row is produced per entry in TaxGroupDetails.TaxCodes, using
			// CreateTaxCodeItemTemplate. An empty collection leaves only the headers and the done
			// button visible.
			taxCodesLayout.SetBinding (BindableLayout.ItemsSourceProperty, new Binding ("TaxGroupDetails.TaxCodes"));
			taxCodesLayout.Orientation = StackOrientation.Vertical;
			BindableLayout.SetItemTemplate (taxCodesLayout, CreateTaxCodeItemTemplate ());
			popupGrid.Children.Add (taxCodesLayout);

			Grid.SetRow (doneButtonStack, 3);
			Grid.SetColumn (doneButtonStack, 0);
			doneButtonStack.HorizontalOptions = LayoutOptions.FillAndExpand;

			doneButton.AutomationId = "TaxSelectorView_PopUpDoneButton";
			doneButton.WidthRequest = 100.0;
			doneButton.BackgroundColor = (Color)FindStaticResource ("BlueColor");
			doneButton.Text = TranslateText ("DoneTitle");
			doneButton.TextColor = (Color)FindStaticResource ("WhiteColor");
			doneButton.HeightRequest = 50.0;
			doneButton.HorizontalOptions = LayoutOptions.End;
			doneButton.Visual = VisualMarker.Default;
			// The command path goes through this page's BindingContext via an explicit source, so
			// it resolves against the page's view model whatever context the popup content
			// inherits. The parameter binding has no source and reads TaxGroupDetails from the
			// button's own context.
			doneButton.SetBinding (Button.CommandProperty, new Binding ("BindingContext.PopUpCommand", source: this));
			doneButton.SetBinding (Button.CommandParameterProperty, new Binding ("TaxGroupDetails"));
			doneButtonStack.Children.Add (doneButton);
			popupGrid.Children.Add (doneButtonStack);

			// Nesting order is popupGrid inside the frame, then the transparent innerLayoutGrid,
			// the border, and the popup itself. The popup is attached to mainLayout through
			// RadPopup.PopupProperty rather than added as a child, so it never takes space in the
			// stack.
			popupFrame.Content = popupGrid;
			innerLayoutGrid.Children.Add (popupFrame);
			popupBorder.SetValue (ContentView.ContentProperty, innerLayoutGrid);
			taxGroupPopup.SetValue (PopupBase.ContentProperty, popupBorder);
			mainLayout.SetValue (RadPopup.PopupProperty, taxGroupPopup);

			taxList.AutomationId = "TaxSelectorView_TaxList";
			AutomationProperties.SetIsInAccessibleTree (taxList, true);
			taxList.VerticalOptions = LayoutOptions.FillAndExpand;
			// Items come from MockTicketTotalTaxSelector and are laid out by the GridItemsLayout
			// with Span 3. For example, seven items fill three rows of 3, 3 and 1, and each cell
			// is rendered by CreateTaxItemTemplate.
			taxList.SetBinding (ItemsView.ItemsSourceProperty, new Binding ("MockTicketTotalTaxSelector"));
			taxListLayout.Span = 3;
			taxList.ItemsLayout = taxListLayout;
			taxList.ItemTemplate = CreateTaxItemTemplate ();
			mainLayout.Children.Add (taxList);

			// The main content is handed over last, after the list and the popup attachment are in
			// place.
			SetValue (BaseView.MainContentProperty, mainLayout);
		}

		/// <summary>
		/// Looks the key up in this page's own Resources first and falls back to
		/// Application.Current.Resources. The fallback indexer throws KeyNotFoundException when the
		/// key is absent there. Callers cast the result directly, so a value of the wrong type
		/// raises InvalidCastException at the call site.
		/// </summary>
		private object FindStaticResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out object value))
				return value;
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Wraps the key in a new TranslateExtension and calls ProvideValue with no service
		/// provider. The returned object is cast to string, so a non-string result would throw,
		/// while a null result passes through as null.
		/// </summary>
		private static string TranslateText (string key)
		{
			return (string)new TranslateExtension { Text = key }.ProvideValue (null);
		}
	}
}
#pragma warning restore 1591
