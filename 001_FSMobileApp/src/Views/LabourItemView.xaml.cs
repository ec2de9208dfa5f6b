/*
 * Code-behind for a labour item page that slides a picker panel in and out when its view model
 * sends a "PickerDailog" message, keeps several child views at the page width, and sends the
 * hardware back button to the view model. The constructor subscribes to the message and parks the
 * picker 300 units below its resting place. Each message then runs PickerDailogVisible, which
 * switches four elements through VisiblePickerElement and animates the container.
 * AgreementRowTemplate builds each agreement row in code, looking up styles and the tap command's
 * source through the chain of parent objects it is given.
 */
using System;
using FSMobileApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Services;
using Plugin.Multilingual;
using Telerik.XamarinForms.DataControls.ListView;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabourItemView : BaseView
    {
        public LabourItemView()
        {
            InitializeComponent();

            // The display width is in physical pixels, so this is only a first guess until
            // OnSizeAllocated sets the width in layout units.
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            AgreementContent.WidthRequest = mainDisplayInfo.Width;

            // Dropping any earlier subscription by this page first leaves at most one handler for
            // the message.
            MessagingCenter.Unsubscribe<LabourItemViewModel, bool>(this, "PickerDailog");

            MessagingCenter.Subscribe<LabourItemViewModel, bool>(this, "PickerDailog", (sender, arg) =>
            {
                PickerDailogVisible(arg);
            },null);
            // The container starts 300 units down, the same offset the hide animation uses, so the
            // first show slides in from below.
            PickerContainer.TranslationY = 300;
        }


        private void PickerDailogVisible(bool flag)
        {
            if (flag)
            {
                // Elements are made visible before the slide so the upward movement can be seen.
                VisiblePickerElement(flag);
                PickerContainer.TranslateTo(0, 0, 300, Easing.SinIn);
            }
            else
            {
                // TranslateTo is not awaited, so the elements below are hidden as soon as the
                // slide-down starts.
                PickerContainer.TranslateTo(0, 300, 300, Easing.SinOut);
                VisiblePickerElement(flag);
            }
        }

        /// <summary>
        /// The dialog, the overlay, the overlay's close element and the container always change
        /// visibility together.
        /// </summary>
        private void VisiblePickerElement(bool flag)
        {
            PickerDailog.IsVisible = flag;
            PickerOverlay.IsVisible = flag;
            PickerOverlayClose.IsVisible = flag;
            PickerContainer.IsVisible = flag;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs on every layout pass, for example after rotation, so these views follow the
            // current page width.
            AgreementDetail.ChangeWidth = width;
            LongTextPopup.ChangeWidth = width;

            AgreementContent.WidthRequest = width;
        }
        /// <summary>
        /// Returning true tells Xamarin.Forms the press is handled, so the page is not popped by
        /// default and the view model decides where to go.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            return true;
        }
        public async System.Threading.Tasks.Task BackToWorkOrder()
        {
            // When the binding context is not a LabourItemViewModel, nothing happens.
            var viewModel = BindingContext as LabourItemViewModel;
            if (viewModel != null)
            {
                await viewModel.BackToHomePressed();
            }
        }


        private sealed partial class AgreementRowTemplate
        {
            internal object[] parentValues;
            internal LabourItemView root;
            internal object LoadDataTemplate()
            {
                Grid displayGrid = new Grid { Padding = new Thickness(10.0) };
                displayGrid.SetBinding(VisualElement.BackgroundColorProperty, "BGColor");
                // Star widths 6:1:3 give the ID, discount and price columns 60%, 10% and 30% of
                // the width left after padding.
                displayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                displayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                displayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                displayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                Label agreementIdLabel = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Start };
                agreementIdLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "LabourItemView_AgreementID_{0}"));
                agreementIdLabel.SetBinding(Label.TextProperty, "AgreementID");
                agreementIdLabel.Style = (Style)FindResource("OtherLocListRowStyle");
                agreementIdLabel.TextColor = (Color)FindResource("BlueColor");
                agreementIdLabel.TextDecorations = TextDecorations.Underline;

                TapGestureRecognizer tgr = new TapGestureRecognizer();
                tgr.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "LabourItemView_AgreementHandShakeItemCommand_{0}"));
                // The command comes from the page-level view model, not from the row item, and the
                // row item itself is passed as the parameter.
                tgr.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AgreementHandShakeItemCommand", source: FindParentView()));
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tgr.NumberOfTapsRequired = 1;
                agreementIdLabel.GestureRecognizers.Add(tgr);
                displayGrid.Children.Add(agreementIdLabel);

                Label discountLabel = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                discountLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "LabourItemView_Discount_{0}"));
                // A discount of 15 is shown as "15%".
                discountLabel.SetBinding(Label.TextProperty, new Binding("Discount", stringFormat: "{0}%"));
                Grid.SetColumn(discountLabel, 1);
                discountLabel.Style = (Style)FindResource("OtherLocListRowStyle");
                displayGrid.Children.Add(discountLabel);

                Label sellingPriceLabel = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                sellingPriceLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "LabourItemView_SellingPrice_{0}"));
                // The "C" format shows the price in the currency format of the current culture.
                sellingPriceLabel.SetBinding(Label.TextProperty, new Binding("SellingPrice", stringFormat: "{0:C}"));
                Grid.SetColumn(sellingPriceLabel, 2);
                sellingPriceLabel.Style = (Style)FindResource("OtherLocListRowStyle");
                displayGrid.Children.Add(sellingPriceLabel);

                return displayGrid;
            }

            /// <summary>
            /// Returns the element named "LabourItemParentView" from the first LabourItemView in
            /// the parent chain, or null when there is none.
            /// </summary>
            private object FindParentView()
            {
                foreach (object parent in parentValues)
                {
                    if (parent is LabourItemView view)
                        return view.FindByName<object>("LabourItemParentView");
                }
                return null;
            }

            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    // Parents are searched in array order, so a key defined on an earlier element
                    // wins over the same key further along.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                // Application-wide resources are the fallback when no parent defines the key.
                return Application.Current.Resources[key];
            }
        }
    }
}
