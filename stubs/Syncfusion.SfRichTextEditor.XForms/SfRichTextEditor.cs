// Stand-in for the Syncfusion rich text editor package (assembly Syncfusion.SfRichTextEditor.XForms),
// written from this app's calls: EmailView's code-behind handles SfRichTextEditor_FontButtonClicked
// (object, FontButtonClickedEventArgs) and adds its fonts to e.FontStreamCollection; EmailViewModel
// treats the e-mail body as the editor's HTML ("<p><br></p>" when empty), hence HtmlText.
// A plain Xamarin.Forms view with no toolbar, so FontButtonClicked is never raised here.
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.XForms.RichTextEditor
{
    public class SfRichTextEditor : View
    {
        public static readonly BindableProperty HtmlTextProperty =
            BindableProperty.Create(nameof(HtmlText), typeof(string), typeof(SfRichTextEditor), null, BindingMode.TwoWay);

        public string HtmlText { get => (string)GetValue(HtmlTextProperty); set => SetValue(HtmlTextProperty, value); }

#pragma warning disable CS0067 // kept for the XAML handler; no font button here raises it
        public event EventHandler<FontButtonClickedEventArgs> FontButtonClicked;
#pragma warning restore CS0067
    }

    public class FontButtonClickedEventArgs : EventArgs
    {
        /// <summary>Font name to font file stream, filled by the handler.</summary>
        public Dictionary<string, Stream> FontStreamCollection { get; } = new Dictionary<string, Stream>();
    }
}
