using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FSMobileApp.Extension;
using FSMobileApp.Services;
using FSMobileApp.Settings;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace FSMobileApp
{
    public partial class App : Xamarin.Forms.Application
    {
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::FSMobileApp.App));
        }

        /// <summary>
        /// Must run after the XAML resources are loaded; a missing YellowColor, BigSize or
        /// InverseBool key throws here.
        /// </summary>
        private Grid CreateInternetStatusTemplate()
        {
            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var noInternetLabel = new Label
            {
                BackgroundColor = (Color)Resources["YellowColor"],
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "NoInternetConnection" }).ProvideValue(null),
                FontSize = (double)Resources["BigSize"],
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 30d
            };
            // Looks up the templated parent's Parent binding context; InverseBool shows the banner
            // only while IsInternetAvailable is false.
            noInternetLabel.SetBinding(
                VisualElement.IsVisibleProperty,
                new TemplateBinding("Parent.BindingContext.IsInternetAvailable", converter: (IValueConverter)Resources["InverseBool"]));
            grid.Children.Add(noInternetLabel);

            var contentPresenter = new ContentPresenter();
            // Row 1 keeps the page content below the banner.
            Grid.SetRow(contentPresenter, 1);
            grid.Children.Add(contentPresenter);

            return grid;
        }
    }
}
