/*
 * Behaviors that guard user input in Xamarin.Forms text fields, plus one that sends web links out
 * of a WebView. Each attach override subscribes a handler and each detach override unsubscribes
 * that same handler, so a behavior reacts only while it is attached. The text handlers rewrite
 * Text when input breaks their rule, mostly by dropping the last character. That assignment raises
 * TextChanged again, so a handler re-runs on its own output and can trim repeatedly until the text
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace FSMobileApp.Behaviors
{
    #region Validation Behavior

    /// <summary>
    /// Input MAxlength behavior
    /// </summary>
    public class MaxLengthValidationBehavior : Behavior<Editor>
    {
        /// <summary>
        /// set max length
        /// </summary>
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Editor bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }
        protected override void OnDetachingFrom(Editor bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Editor;
            var length = entry?.Text?.Length;
            // A null length compares as false, so empty or missing text is left alone. With
            // MaxLength 5 and "abcdefg" the excess is 2, and Remove(5, 2) leaves "abcde", so a
            // long paste is cut in one step.
            if (length > MaxLength && length != null)
            {
                var substringLength = entry.Text.Length - MaxLength;//remove the diffrence
                entry.Text = entry.Text.Remove(MaxLength, substringLength);//remove the text based on Maxlength
            }
        }
    }

    /// <summary>
    /// Entry MAxlength behavior
    /// </summary>
    public class MaxEntryLengthValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// set max length
        /// </summary>
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }
        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            var length = entry?.Text?.Length;
            // Same cut as the Editor version: everything past MaxLength is removed at once, so 12
            // characters with MaxLength 10 keep the first 10.
            if (length > MaxLength && length != null)
            {
                var substringLength = entry.Text.Length - MaxLength;//remove the diffrence
                entry.Text = entry.Text.Remove(MaxLength, substringLength);//remove the text based on Maxlength
            }
        }
    }

    /// <summary>
    /// Price Validation behavior
    /// </summary>
    public class PriceValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Set Max Length
        /// </summary>
        public int MaxLength { get; set; }
        /// <summary>
        /// Set Place length
        /// </summary>
        public int PlaceLength { get; set; }
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }
        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;
            var text = Convert.ToString(entry?.Text);
            if (!string.IsNullOrEmpty(text))
            {
                // Keeps only digits, dots and minus signs for the checks below, so "$12.5" is
                // checked as "12.5".
                text = System.Text.RegularExpressions.Regex.Replace(text, @"[^0-9.-]+", "");
                double _val;
                //.
                if (text.Contains("."))
                {
                    // The part after the first dot is the decimals. With PlaceLength 2, "3.456"
                    // has three and is cut to "3.45", and the return skips the value check at the
                    // end.
                    if (text.Split('.')[1].Length > PlaceLength)
                    {
                        text = text.Remove(text.Length - 1); ;
                        entry.Text = text;
                        return;
                    }
                }
                //-
                else if (text.Contains("-"))
                {
                    // Reached only when there is no dot. The number after the first minus is
                    // compared with MaxLength, so with MaxLength 100 "-150" becomes "-15"; a part
                    // that does not parse counts as 0.
                    double _val2;
                    double.TryParse(text.Split('-')[1], out _val2);
                    if (_val2 > MaxLength)
                    {
                        text = text.Remove(text.Length - 1);
                        entry.Text = text;
                        return;
                    }
                }
                // The whole cleaned text must not exceed MaxLength. A failed parse leaves 0 and
                // passes, and the trim below applies to the raw Text rather than to the cleaned
                // copy.
                double.TryParse(text, out _val);
                //other

                if (_val > MaxLength)
                {
                    entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                }
            }
        }
    }
    /// <summary>
    /// Class to provide attached property for numeric validation 
    /// Other Rate
    /// Sales Rate
    /// Cost Rate
    /// Tax Rate
    /// </summary>
    public class NumericValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Set Other max length
        /// </summary>
        public int OtherMaxLength { get; set; }
        /// <summary>
        /// Set Labor max length
        /// </summary>
        public int LaborMaxLength { get; set; }
        /// <summary>
        /// Set Place length
        /// </summary>
        public int PlaceLength { get; set; }
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// ClassId picks the rule set. Convert.ToInt16 turns a null ClassId into 0, which matches
        /// no branch, so such entries are left unchecked.
        /// </summary>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            //3-Other Rate
            //1-SAles Rate
            //2-Cost Rate
            //4-Tax Rate
            if ((Convert.ToInt16(entry?.ClassId) == 3 || Convert.ToInt16(entry?.ClassId) == 1))
            {
                // Codes 3 and 1 accept only whole numbers no longer than OtherMaxLength
                // characters.
                if (!string.IsNullOrWhiteSpace(args?.NewTextValue))
                {
                    if (args.NewTextValue.Length > OtherMaxLength)
                    {
                        (sender as Entry).Text = args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                    }
                    else
                    {
                        // A valid number is written back in normalized form, so "007" becomes "7".
                        // Invalid input loses its last character and the handler re-runs: "1.5"
                        // becomes "1.", then "1".
                        bool isValid = int.TryParse(args.NewTextValue, out int val);
                        (sender as Entry).Text = isValid ? Convert.ToString(val) : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                    }

                }
            }
            else if (Convert.ToInt16(entry?.ClassId) == 2)
            {
                if (!string.IsNullOrWhiteSpace(args?.NewTextValue))
                {
                    // Allows digits with at most one dot and up to two decimals, so "12.34" passes
                    // while "12.345", "1.2.3" and "-1" lose their last character.
                    string regex = @"^(\d+)?([.]?\d{0,2})?$";
                    if (!System.Text.RegularExpressions.Regex.IsMatch(args?.NewTextValue, regex))
                    {
                        entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                    }
                    else
                    {
                        //.
                        if (args.NewTextValue.Contains("."))
                        {
                            // The regex already caps decimals at two; this narrows the limit
                            // further when PlaceLength is smaller.
                            if (args.NewTextValue.Split('.')[1].Length > PlaceLength)
                            {
                                (sender as Entry).Text = args.NewTextValue.Remove(entry.Text.Length - 1);
                                return;
                            }
                        }
                        //-
                        else if (args.NewTextValue.Contains("-"))
                        {
                            double _val2;
                            double.TryParse(args.NewTextValue.Split('-')[1], out _val2);
                            if (_val2 > LaborMaxLength)
                            {
                                (sender as Entry).Text = args.NewTextValue.Remove(entry.Text.Length - 1);
                                return;
                            }
                        }
                        double.TryParse(entry?.Text, out double _val);
                        // Uses >=, so the value must stay strictly below LaborMaxLength: with 100,
                        // "100" is cut to "10" while "99.99" stays.
                        if (_val >= LaborMaxLength)
                        {
                            entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                        }
                    }
                }
            }
            else if (Convert.ToInt16(entry?.ClassId) == 4)//4-Tax Rate
            {
                // Code 4 follows the whole-number rule of codes 1 and 3, then caps the value.
                if (!string.IsNullOrWhiteSpace(args?.NewTextValue))
                {
                    if (args.NewTextValue.Length > OtherMaxLength)
                    {
                        (sender as Entry).Text = args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                    }
                    else
                    {
                        bool isValid = int.TryParse(args.NewTextValue, out int val);
                        // A parsed value above 1 is clamped, so typing "7" leaves "1" in the
                        // field.
                        if (val > 1)
                        {
                            val = 1;
                        }
                        (sender as Entry).Text = isValid ? Convert.ToString(val) : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Class to provide attached property for numeric validation 
    /// Dynamic Labor Item
    /// </summary>
    public class LaborItemValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Set Labor max length
        /// </summary>
        public int LaborMaxLength { get; set; }
        /// <summary>
        /// Set Place length
        /// </summary>
        public int PlaceLength { get; set; }
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// Acts only on a MaterialEntry whose LaborItemType parses to the labor item type. Any
        /// other sender gives a null entry, which the empty check below skips.
        /// </summary>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Renderer.MaterialEntry;
            if (!string.IsNullOrWhiteSpace(args?.NewTextValue))
            {
                if (!string.IsNullOrEmpty(entry?.LaborItemType))
                {
                    if (Convert.ToInt16(entry?.LaborItemType) == Models.Ticket.TicketItemTypes.Labor)
                    {
                        // Same rules as the cost rate (code 2) in NumericValidationBehavior: the
                        // two-decimal pattern, the PlaceLength limit and a value strictly below
                        // LaborMaxLength. Each failure drops the last character.
                        string regex = @"^(\d+)?([.]?\d{0,2})?$";
                        if (!System.Text.RegularExpressions.Regex.IsMatch(args?.NewTextValue, regex))
                        {
                            entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                            return;
                        }
                        //.
                        if (args.NewTextValue.Contains(".") && args.NewTextValue.Split('.')[1].Length > PlaceLength)
                        {
                            (sender as Entry).Text = args.NewTextValue.Remove(entry.Text.Length - 1);
                            return;
                        }
                        double.TryParse(entry?.Text, out double _val);
                        if (_val >= LaborMaxLength)
                        {
                            entry.Text = entry.Text.Remove(entry.Text.Length - 1);
                        }
                    }

                }
            }
        }
    }

    public class SpecialCharacterBehaviour : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// Accepts digits only. Any other character causes the last character to be removed, and
        /// because the assignment re-enters this handler, "12a" becomes "12" while a pasted "ab" is
        /// trimmed one character at a time until it is empty.
        /// </summary>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args?.NewTextValue))
            {
                var isValid = args.NewTextValue.ToCharArray().All(x => char.IsDigit(x));
                (sender as Entry).Text =
                    isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }

    public class WebViewBrowserLinkBehavior : Base.BindableBehavior<WebView>
    {
        protected override void OnAttachedTo(WebView webView)
        {
            base.OnAttachedTo(webView);
            webView.Navigating += WebViewOnNavigating;
        }

        protected override void OnDetachingFrom(WebView webView)
        {
            base.OnDetachingFrom(webView);
            webView.Navigating -= WebViewOnNavigating;
        }

        private void WebViewOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Navigations whose URL does not start with "http" continue inside the WebView; the
            // check ignores case and also matches "https".
            if (!e.Url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                return;

            // Cancelling keeps the WebView on its current page, and the link opens in the device's
            // external browser instead.
            e.Cancel = true;
            Xamarin.Essentials.Browser.OpenAsync(e.Url, Xamarin.Essentials.BrowserLaunchMode.External);
        }
    }
    #endregion
}
