/*
 * Registers a renderer for every Forms Entry that removes the native background and both scroll
 * bars. MaterialEntry elements also get cursor handling on focus and on property changes, a
 * numeric input type chosen from their Key, and an action key. Search entries get a Search key
 * that calls SearchPressed; other entries get no explicit action and the landscape extract UI is
 * turned off. IsDead, set on disposal, guards the delayed focus work.
 */
using System.Threading.Tasks;

using Android.Content;
using Android.Text;
using Android.Widget;

using FSMobileApp.Droid.Renderer;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels.Base;

using Java.Lang;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics.Drawables;
using Android.Graphics;
using XEntry = Xamarin.Forms.Entry;
using Android.Support.V4.Content;

[assembly: ExportRenderer(typeof(XEntry), typeof(MaterialEntryRenderer))]
namespace FSMobileApp.Droid.Renderer
{
    public class MaterialEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// True once Dispose(true) runs; checked after the focus delay so a disposed renderer
        /// leaves the cursor alone.
        /// </summary>
        public bool IsDead;

        public MaterialEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<XEntry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // A transparent GradientDrawable replaces the default background, removing the
                // platform underline while the control keeps its size.
                var gd = new GradientDrawable();
                gd.SetColor(global::Android.Graphics.Color.Transparent);
                Control.SetBackgroundDrawable(gd);
                Control.VerticalScrollBarEnabled = false;
                Control.HorizontalScrollBarEnabled = false;
                // All Entries go through this renderer, so an Entry that is not a
                // MaterialEntry stops here after the shared setup.
                var entry = Element as MaterialEntry;
                // Plain Entries end here, so only MaterialEntry gets the focus, keyboard and
                // action-key handling below.
                if (entry == null)
                {
                    return;
                }

                // Attached only for MaterialEntry, so the cursor-to-end behaviour on focus applies
                // to it alone.
                entry.Focused += Entry_Focused;
                // Key is matched against four names, and a Key that matches none leaves the base
                // input type in place.
                if (entry.Keyboard == Keyboard.Numeric && !string.IsNullOrEmpty(entry.Key))
                {
                    if (entry.Key.Equals(ConstantVariables.OnlyNumbers))
                    {
                        //TYPE_NUMBER_FLAG_DECIMAL: decimal number key pad.
                        //TYPE_CLASS_NUMBER: normal number key pad.
                        //TYPE_NUMBER_FLAG_SIGNED: signed number. If used with TYPE_NUMBER_FLAG_DECIMAL, we will have signed decimal number.

                        Control.InputType = InputTypes.ClassNumber;
                    }
                    else if (entry.Key.Equals(ConstantVariables.NumberWithDecimal))
                    {
                        Control.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
                    }
                    else if (entry.Key.Equals(ConstantVariables.SignedNumberWithNoDecimal))
                    {
                        Control.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned;
                    }
                    else if (entry.Key.Equals(ConstantVariables.SignedNumberWithDecimal))
                    {
                        // Signed with decimal, so -3.5 can be typed.
                        Control.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal;
                    }
                }

                // Search entries show a Search key on the keyboard; the handler below forwards
                // only that action to the entry.
                if (entry.IsSearch)
                {
                    Control.ImeOptions = Android.Views.InputMethods.ImeAction.Search;

                    // Other editor actions also reach this handler but are ignored.
                    Control.EditorAction += (object sender, TextView.EditorActionEventArgs args) =>
                    {
                        if (args.ActionId == Android.Views.InputMethods.ImeAction.Search)
                        {
                            entry.SearchPressed();
                        }
                    };
                }
                else
                {
                    // NoExtractUi is cast to an ImeAction, so the full-screen landscape editor is
                    // not used and no explicit action key is set.
                    Control.ImeOptions = (Android.Views.InputMethods.ImeAction)Android.Views.InputMethods.ImeFlags.NoExtractUi;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            IsDead = disposing;
            base.Dispose(disposing);
        }


        /// <summary>
        /// After a one-millisecond yield the cursor goes to the end of the text, e.g. text "abc"
        /// gives selection 3; a disposed renderer returns first.
        /// </summary>
        private async void Entry_Focused(object sender, FocusEventArgs e)
        {
            await Task.Delay(1);

            // To move the cursor to last when entry is focused.
            if (IsDead)
            {
                return;
            }

            (Control as EditText)?.SetSelection((Control?.Text?.Length).Value);
        }

        /// <summary>
        /// Every property change on an unfocused entry puts the cursor back at 0, so long values
        /// show from their start.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // To move the cursor to start when entry is not focused.
            if (Control != null && !Control.IsFocused)
            {
                (Control as EditText).SetSelection(0);
            }
        }

        /// <summary>
        /// Places the named drawable on the side chosen by ImageAlignment; nothing is set when
        /// IsImageIcon is off, Image is empty, or the alignment matches no case.
        /// </summary>
        private void SetEntryImageIcon(MaterialEntry entry)
        {
            if (entry.IsImageIcon && !string.IsNullOrEmpty(entry.Image))
            {
                switch (entry.ImageAlignment)
                {
                    case ConstantVariables.ImageAlignment.Left:
                        Control.SetCompoundDrawablesWithIntrinsicBounds(GetDrawable(entry.Image, entry), null, null, null);
                        break;

                    case ConstantVariables.ImageAlignment.Right:
                        Control.SetCompoundDrawablesWithIntrinsicBounds(null, null, GetDrawable(entry.Image, entry), null);
                        break;

                    case ConstantVariables.ImageAlignment.Top:
                        Control.SetCompoundDrawablesWithIntrinsicBounds(null, GetDrawable(entry.Image, entry), null, null);
                        break;

                    case ConstantVariables.ImageAlignment.Bottom:
                        Control.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, GetDrawable(entry.Image, entry));
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the drawable by resource name in this package and scales it to twice the entry's
        /// size, e.g. 12 by 10 becomes 24 by 20; the resource must be a bitmap for the cast to
        /// succeed.
        /// </summary>
        private BitmapDrawable GetDrawable(string imageEntryImage, MaterialEntry entry)
        {
            var id = Resources.GetIdentifier(imageEntryImage, "drawable", Context.PackageName);

            var drawable = ContextCompat.GetDrawable(Context, id);
            var bitmap = ((BitmapDrawable)drawable).Bitmap;

            return new BitmapDrawable(Resources, Bitmap.CreateScaledBitmap(bitmap, entry.ImageWidth * 2, entry.ImageHeight * 2, true));
        }
    }
}
