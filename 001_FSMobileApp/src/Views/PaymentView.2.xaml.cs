using System;
using FFImageLoading.Forms;
using FSMobileApp.Constants;
using FSMobileApp.Helpers;
using FSMobileApp.Models.ErpApi;
using FSMobileApp.Services;
using FSMobileApp.Services.Interfaces;
using FSMobileApp.Views.ModalViews;
using Plugin.FilePicker;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IDialogService = FSMobileApp.Services.Interfaces.IDialogService;

namespace FSMobileApp.Views
{
    public partial class PaymentView : WorkOrderBaseView
    {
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

            // The test id reads Index from PaymentsView, not the binding context, so Index 2 gives
            // "PaymentView_PaymentMethodStack_2".
            stack.SetBinding(Element.AutomationIdProperty,
                new Binding("Index", stringFormat: "PaymentView_PaymentMethodStack_{0}", source: PaymentsView));
            // With no source set, PaymentMethods resolves against the inherited BindingContext,
            // and the strip stays empty until that context supplies it.
            stack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("PaymentMethods"));
            BindableLayout.SetItemTemplate(stack, new DataTemplate(CreatePaymentMethodItem));

            return stack;
        }
    }
}
