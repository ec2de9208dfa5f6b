/*
 * Telerik RadEntry that, on focus, waits a moment and then puts the cursor after the last
 * character, so the text abc leaves it at 3; empty or null text is left alone.
 */
using System;
using System.Threading.Tasks;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class MaterialRadEntry : RadEntry
    {
        public MaterialRadEntry()
        {
            this.Focused += async (sender, e) =>
            {
                if (!string.IsNullOrEmpty(this.Text))
                {
                    await Task.Delay(1);
                    this.CursorPosition = this.Text.Length;
                }
            };
        }
    }
}
