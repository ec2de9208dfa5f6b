/*
 * Renders the Forms CustomTimePicker as a borderless, zero-margin EditText that cannot be typed
 * into and that opens a 24-hour TimePickerDialog when clicked or focused. The dialog reports the
 * chosen time through the three-argument OnTimeSet, which writes it back into the element's Time
 * and shows it as hh:mm. Any element property change calls the two-argument overload to refresh
 * the text from the current Time.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using FSMobileApp.Droid.Renderer;
using FSMobileApp.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomTimePicker), typeof(CustomTimePickerRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class CustomTimePickerRenderer : ViewRenderer<Xamarin.Forms.TimePicker, EditText>, TimePickerDialog.IOnTimeSetListener
    {
        /// <summary>
        /// Built on the first opening from the element's time at that moment, then reused for every
        /// later opening rather than rebuilt.
        /// </summary>
        private TimePickerDialog dialog;

        public CustomTimePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);

            // The native control is built only on first attachment; when the element is replaced,
            // the existing EditText and its handlers are kept.
            if (e.OldElement == null)
            {
                SetNativeControl(new EditText(Xamarin.Forms.Forms.Context));
                if (Control != null)
                {
                    // A null background removes the EditText's default underline.
                    Control.Background = null;
                    ViewGroup.MarginLayoutParams layoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                    layoutParams.SetMargins(0, 0, 0, 0); // your values to Left,Top,Right,Bottom
                    this.LayoutParameters = layoutParams;
                    Control.LayoutParameters = layoutParams;
                    Control.SetPadding(0, 0, 0, 0);
                    this.SetPadding(0, 0, 0, 0);
                    Control.VerticalScrollBarEnabled = false;
                    Control.Click += Control_Click;
                    // With no key listener, key input does not edit the text, so the time can
                    // change only through the dialog.
                    Control.KeyListener = null;
                    Control.FocusChange += Control_FocusChange;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control != null && Element != null)
            {
                // Reformats the text from Time on every property change, so values set through
                // bindings are shown as well.
                this.OnTimeSet(Element.Time.Hours, Element.Time.Minutes);
            }
        }

        private void Control_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                this.ShowTimePicker();
            }
        }

        private void Control_Click(object sender, EventArgs e)
        {
            this.ShowTimePicker();
        }

        private void ShowTimePicker()
        {
            if (this.dialog == null)
            {
                if (Element != null)
                {
                    this.dialog = new TimePickerDialog(Xamarin.Forms.Forms.Context, this, Element.Time.Hours, Element.Time.Minutes, true);
                }
            }
            this.dialog.Show();
        }

        public void OnTimeSet(int hourOfDay, int minute)
        {
            var time = new TimeSpan(hourOfDay, minute, 0);
            Element.SetValue(Xamarin.Forms.TimePicker.TimeProperty, time);
            // Midnight (00:00) shows as empty text, and 9:05 shows as 09:05.
            Control.Text = time == TimeSpan.Zero ? string.Empty : time.ToString(@"hh\:mm");
        }

        public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            var time = new TimeSpan(hourOfDay, minute, 0);
            Element.SetValue(Xamarin.Forms.TimePicker.TimeProperty, time);
            Control.Text = time == TimeSpan.Zero ? string.Empty : time.ToString(@"hh\:mm");
        }
    }
}
