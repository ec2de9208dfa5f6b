/*
 * Hosts a card payment page. It loads a web form from an embedded HTML resource and gives that web
 * view to the PaymentViewModel. It also switches the amount entry between a currency display and a
 * plain number for editing. Each time the code writes the entry text itself, it first detaches the
 * TextChanged handler, so only user typing runs the amount validation. The payment method tiles
 * are built in code as a bindable horizontal stack. Each tile restyles itself through data
 * triggers on its IsSelected value.
 */
using System;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Models;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FFImageLoading.Forms;
using FSMobileApp.Helpers;
using FSMobileApp.Services;
using Plugin.FilePicker;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using IDialogService = FSMobileApp.Services.Dialog.IDialogService;

namespace FSMobileApp.Views
{
    public partial class PaymentView : WorkOrderBaseView
    {
		/// <summary>
		/// FormatPrice compares its argument against this constant. On a match it uses
		/// Convert.ToString, so this pattern itself is never passed to String.Format.
		/// </summary>
		private const string NormalFormat = "{0:N}";
		/// <summary>
		/// Culture-dependent currency pattern: under en-US, 12.5 becomes "$12.50".
		/// </summary>
		private const string PriceFormat = "{0:C}";

		public PaymentView()
        {
            InitializeComponent();

			((PaymentViewModel)this.BindingContext).IsBusy = true;
			this.MoreButton.IsVisible = false;

			// The web view gets its content before the view model receives a reference to it.
			wvCardConnectIFrame.Source = LoadHTMLFileFromResource();

			if (this.BindingContext is PaymentViewModel customerPaymentViewModel)
			{
				// Lets the view model work with the hosted card form through this web view.
				customerPaymentViewModel.WebView = wvCardConnectIFrame;
			}

			// Removing each handler before adding it keeps exactly one subscription per event.
			amountEntry.Focused -= OnAmountFocused;
			amountEntry.Focused += OnAmountFocused;
			amountEntry.Unfocused -= OnAmountUnFocused;
			amountEntry.Unfocused += OnAmountUnFocused;

		}



        protected override async void OnAppearing()
		{

			base.OnAppearing();

			// Both pickers go back to their first item every time the page appears.
			yearsPicker.SelectedIndex = 0;
			monthPicker.SelectedIndex = 0;

			//Handling Android Initial Amount Issue
			await Task.Delay(Device.RuntimePlatform == Device.iOS ? 500 : 1500);

			// Applies the currency display only after the delay, then clears the busy flag.
			FormatPrice(PriceFormat);

			((PaymentViewModel)this.BindingContext).IsBusy = false;

		}

		/// <summary>
		/// Writes PaidDetail.Amount into the entry. NormalFormat gives the plain number (12.5 shows
		/// "12.5", and a null amount falls back to 0). Any other pattern goes through
		/// String.Format. If PaidDetail is null, the text is left unchanged.
		/// </summary>
		private void FormatPrice(string formatType)
		{
			if (this.BindingContext is PaymentViewModel customerPaymentViewModel)
			{
				// Detached so the programmatic write below does not run the validation handler.
				amountEntry.TextChanged -= Handle_AmountTextChanged;

				if (customerPaymentViewModel?.PaidDetail != null)
				{

					string formattedAmount = formatType == PaymentView.NormalFormat ?
					Convert.ToString(customerPaymentViewModel.PaidDetail?.Amount ?? 0) :
					String.Format(formatType, customerPaymentViewModel.PaidDetail?.Amount);
					amountEntry.Text = formattedAmount;

				}

				// Reattached on every path, including when PaidDetail is null.
				amountEntry.TextChanged += Handle_AmountTextChanged;
			}

		}

		/// <summary>
		/// Reads the embedded file "FSMobileApp.Raw.IFrame.html" and replaces every
		/// [CARDCONNECTURL] token with the configured URL. If the resource name does not match, the
		/// stream is null and the StreamReader constructor throws ArgumentNullException.
		/// </summary>
		private HtmlWebViewSource LoadHTMLFileFromResource()
		{
			HtmlWebViewSource source = new HtmlWebViewSource();

			using (StreamReader htmlStream = new StreamReader(typeof(PaymentView).GetTypeInfo().Assembly.GetManifestResourceStream("FSMobileApp.Raw.IFrame.html")))
			{
				string html = htmlStream.ReadToEnd();

				html = html.Replace("[CARDCONNECTURL]", GlobalSetting.Instance.CardConnectURL);

				source.Html = html;
			};

			return source;
		}

		/// <summary>
		/// Runs on each edit. It detaches itself while it works, so its own text changes do not
		/// call it again.
		/// </summary>
		void Handle_AmountTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{

			amountEntry.TextChanged -= Handle_AmountTextChanged;

			if (String.IsNullOrEmpty(amountEntry?.Text))
			{

				if (this.BindingContext is PaymentViewModel customerPaymentViewModel)
				{
					if (customerPaymentViewModel?.PaidDetail?.Amount != 0)
					{
						amountEntry.Text = "";
					}

				}

				// Reattaching before the early return keeps later typing validated.
				amountEntry.TextChanged += Handle_AmountTextChanged;

				return;

			}

			// Applies an upper value of 1,000,000 and at most two decimal places to the typed
			// text.
			amountEntry.ToValidateMaxLength(Convert.ToDecimal(1000000), maxDecimalPoints: 2);

			amountEntry.TextChanged += Handle_AmountTextChanged;

		}

		/// <summary>
		/// If the amount is zero, focusing clears the box so the user starts from empty rather than
		/// "$0.00". Otherwise the currency text turns into a plain editable number, for example
		/// "$1,234.50" becomes "1234.5".
		/// </summary>
		void OnAmountFocused(object sender, FocusEventArgs e)
		{

			if (this.BindingContext is PaymentViewModel customerPaymentViewModel)
			{
				if (customerPaymentViewModel?.PaidDetail?.Amount == 0)
				{

					amountEntry.TextChanged -= Handle_AmountTextChanged;
					amountEntry.Text = "";
					amountEntry.TextChanged += Handle_AmountTextChanged;

					// Returning here skips the plain-number formatting.
					return;
				}
			}

			this.FormatPrice(PaymentView.NormalFormat);

		}

		/// <summary>
		/// If the user leaves the box empty, the amount is reset to 0, so the currency display
		/// below shows zero instead of the previous value.
		/// </summary>
		void OnAmountUnFocused(object sender, FocusEventArgs e)
		{
			if (amountEntry != null)
			{
				if (String.IsNullOrEmpty(amountEntry?.Text))
				{
					if (this.BindingContext is PaymentViewModel customerPaymentViewModel)
					{
						if (customerPaymentViewModel?.PaidDetail?.Amount != 0)
						{
							customerPaymentViewModel.PaidDetail.Amount = 0;
						}
					}
				}
			}

			// Reformats as currency in every case, for example an amount of 0 shows "$0.00" under
			// en-US.
			this.FormatPrice(PaymentView.PriceFormat);
		}

		protected override bool OnBackButtonPressed()
		{
			this.BackToWorkOrder();
			// Returning true consumes the hardware back press. BackToWorkOrder is not awaited, so
			// this returns before the navigation completes.
			return true;
		}
		/// <summary>
		/// Does nothing if the binding context is not a PaymentViewModel.
		/// </summary>
		public async Task BackToWorkOrder()
		{
			if (this.BindingContext is PaymentViewModel model)
			{
				await model.BackToHomePressed();
			}
		}

        private View CreatePaymentMethodsStack()
        {
            var stack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(20, 0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // The AutomationId comes from the Index property of PaymentsView, formatted into the
            // stack's id.
            stack.SetBinding(Element.AutomationIdProperty,
                new Binding("Index", stringFormat: "PaymentView_PaymentMethodStack_{0}", source: PaymentsView));
            // Binds to PaymentMethods on the inherited binding context. Each item then becomes a
            // tile through CreatePaymentMethodItem.
            stack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("PaymentMethods"));
            BindableLayout.SetItemTemplate(stack, new DataTemplate(CreatePaymentMethodItem));

            return stack;
        }

        /// <summary>
        /// One payment method tile: its icon and name in a frame, the amount already paid by that
        /// method while it is selected, and a tick under the selected tile. The tile is as wide as
        /// the view model's PaymentTypeWidth and a tap selects its method.
        /// </summary>
        private object CreatePaymentMethodItem()
        {
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Visual = VisualMarker.Default,
                Margin = new Thickness(0)
            };
            // The item's own binding context is the payment method, so values kept on the page's
            // view model are reached through the page as binding source.
            grid.SetBinding(VisualElement.WidthRequestProperty, new Binding("BindingContext.PaymentTypeWidth", source: this));
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // Nothing is placed in this fixed 20-unit row, so it only reserves space below the
            // tiles.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            var selectTap = new TapGestureRecognizer();
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectPaymentCommand", source: this));
            // "." passes the tapped payment method itself as the command parameter.
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            selectTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PaymentView_PaymentMethod_SelectPaymentCommand_{0}"));
            grid.GestureRecognizers.Add(selectTap);

            var tileStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Visual = VisualMarker.Default,
                Padding = new Thickness(10, 10, 10, 0)
            };
            Grid.SetRow(tileStack, 0);

            var frame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Visual = VisualMarker.Material,
                HeightRequest = 120,
                Padding = new Thickness(0, 10),
                Margin = new Thickness(0, 4)
            };
            // One trigger for each IsSelected value swaps between the selected and unselected
            // frame styles.
            frame.Triggers.Add(CreateSelectionTrigger(typeof(Frame), "true", VisualElement.StyleProperty, Application.Current.Resources["SelectedFrameStyle"]));
            frame.Triggers.Add(CreateSelectionTrigger(typeof(Frame), "false", VisualElement.StyleProperty, Application.Current.Resources["UnselectedFrameStyle"]));

            var creditCardLayout = new StackLayout
            {
                Visual = VisualMarker.Default,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };

            // Starts with the unselected icon style, and the triggers below replace it once
            // IsSelected is bound.
            var iconLabel = new Label { Style = (Style)Application.Current.Resources["UnselectedIconStyle"] };
            iconLabel.SetBinding(Label.TextProperty, new Binding("PaymentIcon"));
            iconLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PaymentView_PaymentMethod_PaymentIcon_{0}"));
            iconLabel.Triggers.Add(CreateSelectionTrigger(typeof(Label), "true", VisualElement.StyleProperty, Application.Current.Resources["SelectedIconStyle"]));
            iconLabel.Triggers.Add(CreateSelectionTrigger(typeof(Label), "false", VisualElement.StyleProperty, Application.Current.Resources["UnselectedIconStyle"]));
            creditCardLayout.Children.Add(iconLabel);

            var nameLabel = new Label
            {
                Style = (Style)Application.Current.Resources["ActionTextStyle"],
                Margin = new Thickness(0, 5, 0, 0)
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("PaymentName"));
            nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PaymentView_PaymentMethod_PaymentName_{0}"));
            creditCardLayout.Children.Add(nameLabel);

            var previouslyPaidLabel = new Label
            {
                Style = (Style)Application.Current.Resources["ActionTextStyle"],
                TextColor = (Color)Application.Current.Resources["BlueColor"]
            };
            // Every tile binds to the same page-level total, but only the selected tile shows it.
            previouslyPaidLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.TotalPaidBasedOnType", BindingMode.OneWay, stringFormat: "Previously Paid: {0:C}", source: this));
            previouslyPaidLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
            previouslyPaidLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PaymentView_PaymentMethod_TotalPaidBasedOnType_{0}"));
            creditCardLayout.Children.Add(previouslyPaidLabel);

            frame.Content = creditCardLayout;
            tileStack.Children.Add(frame);
            grid.Children.Add(tileStack);

            var completeLabel = new Label
            {
                Text = MaterialIcon.Complete,
                Style = (Style)Application.Current.Resources["SelectedIconStyle"],
                TextColor = (Color)Application.Current.Resources["BlueColor"],
                VerticalOptions = LayoutOptions.End,
                TranslationY = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };
            // Shares row 0 with the frame and sits at its bottom edge. The white background lets
            // the tick stand out over the frame's border.
            Grid.SetRow(completeLabel, 0);
            completeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
            completeLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PaymentView_PaymentMethod_Complete_{0}"));
            grid.Children.Add(completeLabel);

            return grid;
        }

        /// <summary>
        /// Builds a trigger that applies one setter when the item's IsSelected binding matches the
        /// given value.
        /// </summary>
        private static DataTrigger CreateSelectionTrigger(Type targetType, string isSelected, BindableProperty property, object value)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("IsSelected"),
                Value = isSelected
            };
            trigger.Setters.Add(new Setter { Property = property, Value = value });
            return trigger;
        }
	}
}
