/*
 * Code-behind for a view that edits two quantities of a material item, "required" and "issue",
 * each with a text entry and minus/plus buttons, and that also builds row templates in code for a
 * link-to-parent list and an attachment image list. Each entry's TextChanged handler first
 * restyles that entry's buttons and then rewrites the text to a cleaned non-negative number. The
 * buttons step the value by one and write it back to Text, which raises TextChanged again and so
 * refreshes the styles. The templates bind row content to each item and route taps to commands on
 * the view's BindingContext or on a named element. Resources are looked up in the view's
 * dictionary first, then in the application's.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using FFImageLoading.Forms;
using FSMobileApp.ViewModels;
using FSMobileApp.Views.Templates;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Multilingual = Plugin.Multilingual;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.ViewModels.Base;
using System.ComponentModel;
using Telerik.XamarinForms.Common;
using System.Linq;
using FFImageLoading.Cache;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	[DesignTimeVisible(false)]
    public partial class MaterialRequiredItemDetailsView : ContentView
    {
        /// <summary>
        /// Bindable so that a parent can bind the command that is run when an attachment image is
        /// tapped.
        /// </summary>
        public static readonly BindableProperty ImageTapCommandProperty =
        BindableProperty.Create("ImageTapCommand", typeof(ICommand), typeof(MaterialRequiredItemDetailsView), default(ICommand));

        public ICommand ImageTapCommand
        {
            get => (ICommand)GetValue(ImageTapCommandProperty);
            set => SetValue(ImageTapCommandProperty, value);
        }

        /// <summary>
        /// Upper limit for the plus buttons and their enabled styles. It matches the four-character
        /// cap in the text handlers, since 9999 is the largest four-digit value.
        /// </summary>
        private const int maxQuantityBound = 9999;

        /// <summary>
        /// The four style properties below raise PropertyChanged on every set, so that XAML
        /// bindings to them pick up each restyle made by the Set*BtnStyle methods.
        /// </summary>
        private Style decrementRequiredBtnStyle;
        public Style DecrementRequiredBtnStyle
        {
            get => decrementRequiredBtnStyle;
            set
            {
                decrementRequiredBtnStyle = value;
                OnPropertyChanged(nameof(DecrementRequiredBtnStyle));
            }
        }

        private Style incrementRequiredBtnStyle;
        public Style IncrementRequiredBtnStyle
        {
            get => incrementRequiredBtnStyle;
            set
            {
                incrementRequiredBtnStyle = value;
                OnPropertyChanged(nameof(IncrementRequiredBtnStyle));
            }
        }

        private Style decrementIssueBtnStyle;
        public Style DecrementIssueBtnStyle
        {
            get => decrementIssueBtnStyle;
            set
            {
                decrementIssueBtnStyle = value;
                OnPropertyChanged(nameof(DecrementIssueBtnStyle));
            }
        }

        private Style incrementIssueBtnStyle;
        public Style IncrementIssueBtnStyle
        {
            get => incrementIssueBtnStyle;
            set
            {
                incrementIssueBtnStyle = value;
                OnPropertyChanged(nameof(IncrementIssueBtnStyle));
            }
        }

        public MaterialRequiredItemDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every layout pass and pushes the new width to the delete popup and the inner
        /// grid, so both follow rotations and resizes.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            DeletePopupContainer.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
        }

        /// <summary>
        /// The button styles are updated before any early return, so they reflect the current text
        /// even when the text is not rewritten below.
        /// </summary>
        private void OnQuantityRequiredTextChanged(object sender, TextChangedEventArgs e)
        {
            SetDecrementRequiredBtnStyle();
            SetIncrementRequiredBtnStyle();

            // Either value is null when there is no previous or no new text, for example on the
            // first assignment. The text is then left as it is.
            if (e.NewTextValue == null || e.OldTextValue == null)
                return;

            // Empty text is left alone, so the user can clear the field. Cleaning only runs while
            // the binding context is a MaterialRequiredItemViewModel.
            if (!string.IsNullOrEmpty(e.NewTextValue) && this.BindingContext is MaterialRequiredItemViewModel)
            {
                decimal enteredValue = default;

                // Caps input at four characters by dropping the last one: "12345" parses from
                // "1234" and becomes "1234". The handler is detached while Text is set, so this
                // rewrite does not re-enter the handler.
                if (e.NewTextValue.Length > 4)
                {
                    QuantityReq.TextChanged -= OnQuantityRequiredTextChanged;
                    decimal.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1),
                        out enteredValue);
                    QuantityReq.Text = Convert.ToString(enteredValue);
                    QuantityReq.TextChanged += OnQuantityRequiredTextChanged;
                    return;
                }

                // Negative input is turned positive: "-5" parses to -5, and Abs writes "5".
                bool isDecimal = decimal.TryParse(e.NewTextValue, out decimal decimalValue);
                decimalValue = Math.Abs(decimalValue);

                // When the text does not parse, the last typed character is dropped: "3a" parses
                // from "3", giving "3". If that also fails, enteredValue stays 0.
                if (isDecimal is false && string.IsNullOrEmpty(e.NewTextValue) is false)
                {
                    decimal.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1),
                        out enteredValue);
                }

                // A trailing culture decimal separator is added back after formatting, so a user
                // can keep typing a fraction. "3." parses to 3, formats as "3", and the "." is
                // appended again to give "3.".
                string separator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                QuantityReq.Text = isDecimal
                    ? Convert.ToString(decimalValue) + (e.NewTextValue.EndsWith(separator) ? separator : string.Empty)
                    : Convert.ToString(enteredValue);
            }
        }

        /// <summary>
        /// Parses as an int, so text such as "2.5" gives 0 and nothing changes. Values above 0 drop
        /// by one, so the count never goes below zero.
        /// </summary>
        private void DecreaseRequiredQty(object sender, EventArgs e)
        {
            int lowerBond = 0;
            int.TryParse(QuantityReq.Text, out int result);

            if (result > lowerBond)
            {
                result--;
                QuantityReq.Text = Convert.ToString(result);
            }
        }

        /// <summary>
        /// Text that is not an int is treated as 0 and becomes "1". Values already at 9999 are left
        /// unchanged.
        /// </summary>
        private void IncreaseRequiredQty(object sender, EventArgs e)
        {
            int.TryParse(QuantityReq.Text, out int result);

            if (result < maxQuantityBound)
            {
                result++;
                QuantityReq.Text = Convert.ToString(result);
            }
        }

        /// <summary>
        /// Minus is enabled only when the parsed decimal is above zero. Unparsable or empty text
        /// parses to 0 and shows the disabled style.
        /// </summary>
        private void SetDecrementRequiredBtnStyle()
        {
            decimal.TryParse(QuantityReq.Text, out decimal quantity);
            bool enable = quantity > decimal.Zero;
            DecrementRequiredBtnStyle = enable
                ? (Style)Application.Current.Resources["DecrementBtnEnableStyle"]
                : (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
        }

        /// <summary>
        /// Plus is enabled below 9999. Both style keys must exist in the application resources, or
        /// the indexer lookup fails.
        /// </summary>
        private void SetIncrementRequiredBtnStyle()
        {
            decimal.TryParse(QuantityReq.Text, out decimal quantity);
            bool enable = quantity < maxQuantityBound;

            IncrementRequiredBtnStyle = !enable
                ? (Style)Application.Current.Resources["IncrementBtnDisableStyle"]
                : (Style)Application.Current.Resources["IncrementBtnEnableStyle"];
        }

        /// <summary>
        /// Same cleaning steps as the required-quantity handler, applied to the issue entry and its
        /// own buttons.
        /// </summary>
        private void OnQuantityIssueTextChanged(object sender, TextChangedEventArgs e)
        {
            SetDecrementIssueBtnStyle();
            SetIncrementIssueBtnStyle();

            if (e.NewTextValue == null || e.OldTextValue == null)
                return;

            if (!string.IsNullOrEmpty(e.NewTextValue) && this.BindingContext is MaterialRequiredItemViewModel)
            {
                decimal enteredValue = default;

                // Caps input at four characters, as for the required quantity. Detaching the
                // handler keeps this assignment from re-entering it.
                if (e.NewTextValue.Length > 4)
                {
                    QuantityIssue.TextChanged -= OnQuantityIssueTextChanged;
                    decimal.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1),
                        out enteredValue);
                    QuantityIssue.Text = Convert.ToString(enteredValue);
                    QuantityIssue.TextChanged += OnQuantityIssueTextChanged;
                    return;
                }

                bool isDecimal = decimal.TryParse(e.NewTextValue, out decimal decimalValue);
                decimalValue = Math.Abs(decimalValue);

                if (isDecimal is false && string.IsNullOrEmpty(e.NewTextValue) is false)
                {
                    decimal.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1),
                        out enteredValue);
                }

                string separator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                QuantityIssue.Text = isDecimal
                    ? Convert.ToString(decimalValue) + (e.NewTextValue.EndsWith(separator) ? separator : string.Empty)
                    : Convert.ToString(enteredValue);
            }
        }

        /// <summary>
        /// Steps the issue count down by one while it is above 0. Text that is not an int counts as
        /// 0.
        /// </summary>
        private void DecreaseIssueQty(object sender, EventArgs e)
        {
            int lowerBond = 0;
            int.TryParse(QuantityIssue.Text, out int result);

            if (result > lowerBond)
            {
                result--;
                QuantityIssue.Text = Convert.ToString(result);
            }
        }

        /// <summary>
        /// Steps the issue count up by one while it is below 9999.
        /// </summary>
        private void IncreaseIssueQty(object sender, EventArgs e)
        {
            int.TryParse(QuantityIssue.Text, out int result);

            if (result < maxQuantityBound)
            {
                result++;
                QuantityIssue.Text = Convert.ToString(result);
            }
        }

        /// <summary>
        /// Unlike the required-quantity version, this parses as an int, so "2.5" yields 0 and the
        /// minus button shows disabled.
        /// </summary>
        private void SetDecrementIssueBtnStyle()
        {
            int.TryParse(QuantityIssue.Text, out int quantity);
            bool enable = quantity > 0;
            DecrementIssueBtnStyle = enable
                ? (Style)Application.Current.Resources["DecrementBtnEnableStyle"]
                : (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
        }

        private void SetIncrementIssueBtnStyle()
        {
            int.TryParse(QuantityIssue.Text, out int quantity);
            bool enable = quantity < maxQuantityBound;

            IncrementIssueBtnStyle = !enable
                ? (Style)Application.Current.Resources["IncrementBtnDisableStyle"]
                : (Style)Application.Current.Resources["IncrementBtnEnableStyle"];
        }

		/// <summary>
		/// A new DataTemplate is built on every read of this property. Each cell it creates stacks
		/// the line-style row above the item-style row.
		/// </summary>
		private DataTemplate LinkToParentItemTemplate => new DataTemplate(CreateLinkToParentCell);

		private object CreateLinkToParentCell()
		{
			var layout = new StackLayout();
			layout.Children.Add(CreateLinkToParentLineGrid());
			layout.Children.Add(CreateLinkToParentItemGrid());
			return new ViewCell { View = layout };
		}

		/// <summary>
		/// Visibility is bound through source: this to the view's BindingContext, not to the row
		/// item, so one view-model flag shows or hides this layout in every row. The columns are
		/// radio, line counter and item number.
		/// </summary>
		private Grid CreateLinkToParentLineGrid()
		{
			var grid = new Grid
			{
				BackgroundColor = Color.White,
				HeightRequest = 40d
			};
			grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.OpenLinkToParentLine", source: this));
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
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

		/// <summary>
		/// Mirror of the line grid, with the item number in the wide column and the line counter in
		/// the half-width column. Its visibility follows OpenLinkToParentItem.
		/// </summary>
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

		/// <summary>
		/// Shows the unchecked radio icon in gray. The trigger switches it to the checked icon in
		/// blue while the row's IsRadioButtonSelected matches "True". The automation ID embeds
		/// LineCounter, so each row gets its own ID.
		/// </summary>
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
			label.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: automationIdFormat));
			Grid.SetRow(label, 0);

			// The trigger's binding has no source, so it resolves against the row item that is the
			// cell's context.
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

		/// <summary>
		/// Formats the counter with two digits: a LineCounter of 3 shows as "Line #03".
		/// </summary>
		private Label CreateLineCounterLabel(string automationIdFormat, int column)
		{
			var label = new Label
			{
				Style = (Style)GetStaticResource("DarkestGrayColor"),
				FontSize = (double)GetStaticResource("MediumSize"),
				VerticalTextAlignment = TextAlignment.Center
			};
			label.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: automationIdFormat));
			label.SetBinding(Label.TextProperty, new Binding("LineCounter", stringFormat: "Line #{0:D2}"));
			Grid.SetColumn(label, column);
			return label;
		}

		/// <summary>
		/// Item numbers are limited to two lines and cut off at the end with an ellipsis.
		/// </summary>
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

		/// <summary>
		/// A transparent box that spans all three columns. It is added after the labels, so it sits
		/// on top and takes taps anywhere in the row. The tap runs RadPopUpItemSelectionCommand
		/// from the view's BindingContext, and passes the row item itself, through the "." binding,
		/// as the parameter.
		/// </summary>
		private BoxView CreateSelectionBoxView(string automationIdFormat, string tapAutomationIdFormat)
		{
			var boxView = new BoxView { BackgroundColor = Color.Transparent };
			boxView.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: automationIdFormat));
			Grid.SetRow(boxView, 0);
			Grid.SetColumn(boxView, 0);
			Grid.SetColumnSpan(boxView, 3);

			var tapGesture = new TapGestureRecognizer();
			tapGesture.SetBinding(Element.AutomationIdProperty, new Binding("LineCounter", stringFormat: tapAutomationIdFormat));
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RadPopUpItemSelectionCommand", source: this));
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			boxView.GestureRecognizers.Add(tapGesture);
			return boxView;
		}

		/// <summary>
		/// Checks the view's own dictionary first, then indexes the application dictionary
		/// directly, so a key missing from both makes the lookup fail rather than return null.
		/// </summary>
		private object GetStaticResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Each attachment row is one 80-unit grid row holding a framed image with a transparent
		/// button laid over it.
		/// </summary>
		private DataTemplate CreateAttachmentItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid { RowSpacing = 0 };
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });

				var frame = new Frame
				{
					Padding = new Thickness(0, 5),
					Margin = new Thickness(0, 10, 0, 0),
					HasShadow = false,
					BorderColor = Color.Transparent,
					CornerRadius = 10f
				};

				// The two triggers set the border blue when IsSelected matches "true" and
				// transparent when it matches "false".
				var selectedTrigger = new DataTrigger(typeof(Frame))
				{
					Binding = new Binding("IsSelected"),
					Value = "true"
				};
				selectedTrigger.Setters.Add(new Setter
				{
					Property = Frame.BorderColorProperty,
					Value = GetResource("ShadowBlueColor")
				});
				frame.Triggers.Add(selectedTrigger);

				var unselectedTrigger = new DataTrigger(typeof(Frame))
				{
					Binding = new Binding("IsSelected"),
					Value = "false"
				};
				unselectedTrigger.Setters.Add(new Setter
				{
					Property = Frame.BorderColorProperty,
					Value = Color.Transparent
				});
				frame.Triggers.Add(unselectedTrigger);

				// Caches the image in all cache layers and shows "notfound.png" if the
				// AttachmentPath source fails to load.
				var image = new CachedImage
				{
					Aspect = Aspect.AspectFit,
					WidthRequest = 70,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					CacheType = CacheType.All,
					ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("notfound.png")
				};
				image.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentsList_AttachmentPath_{0}"));
				image.SetBinding(CachedImage.SourceProperty, new Binding("AttachmentPath"));

				frame.Content = image;
				grid.Children.Add(frame);

				// Added after the frame so it covers the image and takes the tap. It runs the
				// ImageTapCommand of the element named MaterialRequiredItemDetailsPage, with the
				// attachment item as the parameter.
				var button = new Button
				{
					BackgroundColor = Color.Transparent,
					Text = ""
				};
				button.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentsList_ImageTap_{0}"));
				button.SetBinding(Button.CommandProperty, new Binding("ImageTapCommand", source: MaterialRequiredItemDetailsPage));
				button.SetBinding(Button.CommandParameterProperty, new Binding("."));
				button.Visual = VisualMarker.Default;
				grid.Children.Add(button);

				return grid;
			});
		}

		/// <summary>
		/// Unlike GetStaticResource, this tolerates a missing Application.Current and returns null
		/// when the key is in neither dictionary. The trigger setter that uses it then gets a null
		/// value.
		/// </summary>
		private object GetResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
			{
				return value;
			}

			return null;
		}
    }
}
