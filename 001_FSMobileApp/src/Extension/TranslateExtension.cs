using System;
using Plugin.Multilingual;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Extension
{
    /// <summary>
    /// XAML markup extension for localized text: both {i18n:Translate Key} and
    /// {i18n:Translate Text=Key} set Text. Code also calls ProvideValue(null) directly and casts
    /// the result to string, so the service provider is never read.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// The AppResources key.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The AppResources string for the key in the current culture (CrossMultilingual). A null
        /// key gives an empty string; a key the resources lack gives the key itself.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;
            return AppResources.ResourceManager.GetString(Text, CrossMultilingual.Current.CurrentCultureInfo) ?? Text;
        }
    }
}
