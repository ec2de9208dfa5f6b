/*
 * Builds a work order's email screen. At construction it opens eight embedded font files as
 * streams and hands them to the rich text editor when its font button is clicked. It also builds
 * the attachment list's row template in code and slides a picker dialog in or out when
 * EmailViewModel sends a "PickerDailog" message carrying a bool. Each row's open and remove
 * commands come from the binding context of the element named "InvoiceEmailView", not from the
 * attachment item. The picker is hidden every time the page appears.
 */
using System;
using System.IO;
using System.Reflection;
using FSMobileApp.ViewModels;
using Syncfusion.XForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Models;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels.Base;
using System.Collections.Generic;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailView : WorkOrderBaseView
    {
        /// <summary>
        /// Each stream is opened once per view instance and kept, so every font button click hands
        /// the editor these same stream objects.
        /// </summary>
        private Stream boogalooFontStream;
        private Stream handleeFontStream;
        private Stream kaushanFontStream;
        private Stream pinyonFontStream;
        private Stream openSansStream;
        private Stream robotoStream;
        private Stream montserratStream;
        private Stream timesNewRomanStream;

        public EmailView()
        {
            InitializeComponent();

            //Hide the More Button, by default
            MoreButton.IsVisible = false;

            var assembly = typeof(EmailView).GetTypeInfo().Assembly;
            // Each name must match the resource's full manifest name. GetManifestResourceStream
            // returns null when nothing matches, and that null would then be given to the editor.
            boogalooFontStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Boogaloo.ttf");
            handleeFontStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Handlee.ttf");
            kaushanFontStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Kaushan Script.ttf");
            pinyonFontStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Pinyon Script.ttf");
            openSansStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.OpenSans.ttf");
            robotoStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Roboto.ttf");
            montserratStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Montserrat.otf");
            timesNewRomanStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.TimesNewRoman.ttf");

            // Removing any earlier subscription by this instance first means at most one handler
            // runs per message.
            MessagingCenter.Unsubscribe<EmailViewModel, bool>(this, "PickerDailog");

            // The bool payload picks the direction: true slides the picker in, false slides it
            // out.
            MessagingCenter.Subscribe<EmailViewModel, bool>(this, "PickerDailog", (sender, arg) =>
            {
                PickerDailogVisible(arg);
            });

            // The picker starts 250 units down, the same offset the hide animation uses, so the
            // first show slides it up from there.
            PickerContainer.TranslationY = 250;

            // The view model is assigned as BindingContext only at the end, after the item
            // template is in place.
            var vm = ViewModelLocator.Resolve<EmailViewModel>();

            // The list calls this factory once for each row it creates, so every row gets its own
            // controls and bindings.
            AttachmentList.ItemTemplate = new DataTemplate(() =>
            {
                var frameStyle = Application.Current.Resources["ContainerFrameStyle"] as Style;
                var container = new Frame { Style = frameStyle };
                var containerGrid = new Grid
                {
                    Padding = new Thickness(5, 0, 0, 5)
                };
                container.Style = frameStyle;
                container.HasShadow = true;
                container.Visual = VisualMarker.Material;
                container.Padding = new Thickness(0);

                // Row controls bind through this element's BindingContext to reach commands that
                // are not on the attachment item itself.
                var commandSource = this.FindByName<Element>("InvoiceEmailView");

                // Grid
                var iconGrid = new Grid();
                // There is one row 50 units tall. The star column holds the icon and name, and the
                // auto column holds the close icon.
                iconGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Attachment Icon/Image/Text
                var imageLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 5),
                    Spacing = 8,
                };

                var attachmentIcon = new Image
                {
                    HeightRequest = 25,
                    WidthRequest = 25,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center
                };
                // The item's AutomationIndex is formatted into a per-row id. For example, index 3
                // gives "AttachmentList_ImagePath_3".
                attachmentIcon.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentList_ImagePath_{0}"));
                attachmentIcon.SetBinding(Image.SourceProperty, new Binding("ImagePath"));

                imageLayout.Children.Add(attachmentIcon);

                var attachmentText = new Label
                {
                    Style = Application.Current.Resources["HeadingLabelStyle"] as Style,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0),
                    MaxLines = 2,
                };
                attachmentText.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentList_Name_{0}"));
                attachmentText.SetBinding(Label.TextProperty, new Binding("Name"));
                imageLayout.Children.Add(attachmentText);
                iconGrid.Children.Add(imageLayout);

                // Open attachment
                var openAttachmentButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    Visual = VisualMarker.Default,
                };
                // The transparent button sits in column 0 with the icon and name. It is added
                // after them, so it lies on top and takes taps on that area.
                openAttachmentButton.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentList_OpenAttachmentButton_{0}"));
                openAttachmentButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenAttachmentCommand", source: commandSource));
                // "." passes the whole attachment item as the parameter, so the command knows
                // which attachment to open.
                openAttachmentButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                iconGrid.Children.Add(openAttachmentButton);

                // Close Icon
                var removeAttachmentIcon = new Label
                {
                    Text = MaterialIcon.Close,
                    Style = Application.Current.Resources["HomeIconStyle"] as Style,
                    TextColor = (Color)Application.Current.Resources["DarkestGrayColor"],
                    FontSize = (double)Application.Current.Resources["MaterialIconSize"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    WidthRequest = 40,
                    HorizontalOptions = LayoutOptions.End,
                };
                removeAttachmentIcon.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentList_CloseIcon_{0}"));
                // Column 1 is Auto-sized, so the 40-unit WidthRequest sets how wide the close area
                // is.
                Grid.SetColumn(removeAttachmentIcon, 1);
                // When CanDelete is false the close icon is hidden, and its tap recognizer can't
                // be reached.
                removeAttachmentIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanDelete"));

                var removeAttachmentTap = new TapGestureRecognizer();
                removeAttachmentTap.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentList_RemoveAttachment_{0}"));
                // The tap runs RemoveAttachmentCommand on the shared command source and passes the
                // row's item, as the open button does.
                removeAttachmentTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveAttachmentCommand", source: commandSource));
                removeAttachmentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                removeAttachmentIcon.GestureRecognizers.Add(removeAttachmentTap);

                iconGrid.Children.Add(removeAttachmentIcon);

                container.Content = iconGrid;
                containerGrid.Children.Add(container);

                return containerGrid;
            });

            // Row bindings resolve against each attachment item, while page-level bindings use
            // this view model.
            BindingContext = vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The picker is hidden every time the page shows, whatever state it was left in.
            PickerDailogVisible(false);
        }

        /// <summary>
        /// Each font is added only when its display name is not already in the collection, so
        /// repeated clicks don't add a name twice. The display names, such as "Open Sans", differ
        /// from the resource file names.
        /// </summary>
        void SfRichTextEditor_FontButtonClicked(System.Object sender, Syncfusion.XForms.RichTextEditor.FontButtonClickedEventArgs e)
        {
            if (!e.FontStreamCollection.ContainsKey("Boogaloo"))
            {
                e.FontStreamCollection.Add("Boogaloo", boogalooFontStream);
            }

            if (!e.FontStreamCollection.ContainsKey("Handlee"))
            {
                e.FontStreamCollection.Add("Handlee", handleeFontStream);
            }

            if (!e.FontStreamCollection.ContainsKey("Kaushan Script"))
            {
                e.FontStreamCollection.Add("Kaushan Script", kaushanFontStream);
            }

            if (!e.FontStreamCollection.ContainsKey("Pinyon Script"))
            {
                e.FontStreamCollection.Add("Pinyon Script", pinyonFontStream);
            }

            if (!e.FontStreamCollection.ContainsKey("Open Sans"))
            {
                e.FontStreamCollection.Add("Open Sans", openSansStream);
            }

            if (!e.FontStreamCollection.ContainsKey("Roboto"))
            {
                e.FontStreamCollection.Add("Roboto", robotoStream);
            }

            if (!e.FontStreamCollection.ContainsKey("Montserrat"))
            {
                e.FontStreamCollection.Add("Montserrat", montserratStream);
            }
            // The order of these checks sets the order in which the fonts go into the collection.
            if (!e.FontStreamCollection.ContainsKey("Times New Roman"))
            {
                e.FontStreamCollection.Add("Times New Roman", timesNewRomanStream);
            }
        }

        /// <summary>
        /// Picker Dailog Visible Enable and Disable based on the flag
        /// </summary>
        /// <param name="flag"></param>
        private void PickerDailogVisible(bool flag)
        {
            // To show, the elements are made visible first so the slide from 250 to 0 over 300 ms
            // can be seen. To hide, the slide starts and visibility is switched off right away,
            // because TranslateTo is not awaited.
            if (flag)
            {
                VisiblePickerElement(flag);
                PickerContainer.TranslateTo(0, 0, 300, Easing.SinIn);
            }
            else
            {
                PickerContainer.TranslateTo(0, 250, 300, Easing.SinOut);
                VisiblePickerElement(flag);
            }
        }

        /// <summary>
        /// Visible Children Elements of Picker controll
        /// </summary>
        /// <param name="flag"></param>
        private void VisiblePickerElement(bool flag)
        {
            // All four picker parts switch together, so the overlay and its close layer are
            // visible only while the dialog is.
            PickerDailog.IsVisible = flag;
            PickerOverlay.IsVisible = flag;
            PickerOverlayClose.IsVisible = flag;
            PickerContainer.IsVisible = flag;
        }
    }
}
