using System;
using System.IO;
using System.Reflection;
using FSMobileApp.ViewModels;
using Syncfusion.XForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailView : WorkOrderBaseView
    {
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

            // Each stream is opened once here and reused on every click. GetManifestResourceStream
            // returns null if a resource name does not match exactly, spaces included.
            var assembly = typeof(EmailView).GetTypeInfo().Assembly;
            boogalooFontStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Boogaloo.ttf");
            handleeFontStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Handlee.ttf");
            kaushanFontStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Kaushan Script.ttf");
            pinyonFontStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Pinyon Script.ttf");
            openSansStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.OpenSans.ttf");
            robotoStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Roboto.ttf");
            montserratStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.Montserrat.otf");
            timesNewRomanStream = assembly.GetManifestResourceStream("FSMobileApp.Fonts.TimesNewRoman.ttf");

            // Without this Unsubscribe, a view that is built again could receive each
            // "PickerDailog" message twice.
            MessagingCenter.Unsubscribe<EmailViewModel, bool>(this, "PickerDailog");

            MessagingCenter.Subscribe<EmailViewModel, bool>(this, "PickerDailog", (sender, arg) =>
            {
                PickerDailogVisible(arg);
            });

            // This starts the picker 250 units down, the same hidden offset used in
            // PickerDailogVisible; change both together.
            PickerContainer.TranslationY = 250;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The picker is hidden every time the screen appears, whatever state it was left in.
            PickerDailogVisible(false);
        }

        void SfRichTextEditor_FontButtonClicked(System.Object sender, Syncfusion.XForms.RichTextEditor.FontButtonClickedEventArgs e)
        {
            // This handler runs on every font button click; the key checks stop a font name from
            // being added twice.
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
            if (flag)
            {
                // The elements are made visible before sliding up so the upward slide can be seen.
                VisiblePickerElement(flag);
                PickerContainer.TranslateTo(0, 0, 300, Easing.SinIn);
            }
            else
            {
                // TranslateTo is not awaited, so the elements are hidden as soon as the slide
                // starts. The container still ends at 250, ready for the next slide up.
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
            PickerDailog.IsVisible = flag;
            PickerOverlay.IsVisible = flag;
            PickerOverlayClose.IsVisible = flag;
            PickerContainer.IsVisible = flag;
        }
    }
}
