/*
 * A reusable search bar view whose bindable properties let a page's view model drive it and
 * receive its events as commands. Typed text is copied into SearchText and then passed to
 * TextChangedCommand. Completing the entry or pressing search both send the current SearchText to
 * CompletedCommand. Filter, scan, drop-down and focus events each run their own command with a
 * null parameter. Every command is optional, so an unset command turns its event into a no-op.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;

namespace FSMobileApp.Views.Templates
{
    public partial class SearchFilterTemplate : ContentView
    {
        /// <summary>
        /// Two-way, defaulting to gray. Each change is copied to dropDownButton's text color, and
        /// the pattern check skips values that are not a Color. The callback runs only on a change,
        /// so this code never applies the default gray to the button.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty =
            BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(SearchFilterTemplate),
                Color.Gray, BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) =>
                {
                    if (bindable is SearchFilterTemplate searchFilter && newVal is Color color)
                        searchFilter.dropDownButton.TextColor = color;
                });

        public static readonly BindableProperty SearchTextProperty =
            BindableProperty.Create(nameof(SearchText), typeof(string), typeof(SearchFilterTemplate));

        public static readonly BindableProperty FilterCommandProperty =
            BindableProperty.Create(nameof(FilterCommand), typeof(ICommand), typeof(SearchFilterTemplate));

        public static readonly BindableProperty ScanCommandProperty =
            BindableProperty.Create(nameof(ScanCommand), typeof(ICommand), typeof(SearchFilterTemplate));

        public static readonly BindableProperty DropDownCommandProperty =
            BindableProperty.Create(nameof(DropDownCommand), typeof(ICommand), typeof(SearchFilterTemplate));

        public static readonly BindableProperty FocusedCommandProperty =
            BindableProperty.Create(nameof(FocusedCommand), typeof(ICommand), typeof(SearchFilterTemplate));

        public static readonly BindableProperty CompletedCommandProperty =
            BindableProperty.Create(nameof(CompletedCommand), typeof(ICommand), typeof(SearchFilterTemplate));

        public static readonly BindableProperty TextChangedCommandProperty =
            BindableProperty.Create(nameof(TextChangedCommand), typeof(ICommand), typeof(SearchFilterTemplate));

        /// <summary>
        /// The callback ignores the new value. Every change, to true or to false, calls Focus on
        /// searchEntry.
        /// </summary>
        public static readonly BindableProperty IsFocusProperty =
            BindableProperty.Create(nameof(IsFocus), typeof(bool), typeof(SearchFilterTemplate), false,
                BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newval) =>
                {
                    ((SearchFilterTemplate)bindable).searchEntry.Focus();
                });

        /// <summary>
        /// Declared with no default, so it starts as false.
        /// </summary>
        public static readonly BindableProperty IsEditableProperty =
            BindableProperty.Create(nameof(IsEditable), typeof(bool), typeof(SearchFilterTemplate));

        /// <summary>
        /// Unlike IsEditable, this starts as true, so the scanner control shows unless a binding
        /// turns it off.
        /// </summary>
        public static readonly BindableProperty IsScannerVisibleProperty =
            BindableProperty.Create(nameof(IsScannerVisible), typeof(bool), typeof(SearchFilterTemplate), true,
                BindingMode.TwoWay);

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public ICommand FilterCommand
        {
            get => (ICommand)GetValue(FilterCommandProperty);
            set => SetValue(FilterCommandProperty, value);
        }

        public ICommand ScanCommand
        {
            get => (ICommand)GetValue(ScanCommandProperty);
            set => SetValue(ScanCommandProperty, value);
        }

        public ICommand DropDownCommand
        {
            get => (ICommand)GetValue(DropDownCommandProperty);
            set => SetValue(DropDownCommandProperty, value);
        }

        public bool IsFocus
        {
            get => (bool)GetValue(IsFocusProperty);
            set
            {
                SetValue(IsFocusProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set
            {
                SetValue(IsEditableProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsScannerVisible
        {
            get => (bool)GetValue(IsScannerVisibleProperty);
            set
            {
                SetValue(IsScannerVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand FocusedCommand
        {
            get => (ICommand)GetValue(FocusedCommandProperty);
            set => SetValue(FocusedCommandProperty, value);
        }

        public ICommand CompletedCommand
        {
            get => (ICommand)GetValue(CompletedCommandProperty);
            set => SetValue(CompletedCommandProperty, value);
        }

        public ICommand TextChangedCommand
        {
            get => (ICommand)GetValue(TextChangedCommandProperty);
            set => SetValue(TextChangedCommandProperty, value);
        }

        /// <summary>
        /// Backing field for Filters. Filters is a plain property, not a bindable one.
        /// </summary>
        List<string> filters = new List<string>();

        public List<string> Filters
        {
            get => filters;
            // Only replacing the whole list raises a property change. Adding to or removing from
            // the current list in place notifies no binding.
            set
            {
                filters = value;
                OnPropertyChanged();
            }
        }

        public SearchFilterTemplate()
        {
            // Runs first because it creates searchEntry and dropDownButton, which the next lines
            // and the property callbacks use.
            InitializeComponent();
            // Set through the property rather than the field, so the change notification reaches
            // anything already bound to Filters.
            Filters = new List<string> { "All", "Selected Items", "Frequently Used Items" };
            // SearchPressed is a plain delegate event taking no arguments, hence the parameterless
            // handler below.
            searchEntry.SearchPressed += OnSearchPressed;
        }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set
            {
                SetValue(SearchTextProperty, value);
                OnPropertyChanged();
            }
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // SearchText is stored before the command runs. That way the command's argument and
            // the SearchText later sent by OnCompleted or OnSearchPressed all hold the same latest
            // text. For example, typing "ab" after "a" sets SearchText to "ab" and passes "ab".
            SearchText = e.NewTextValue;
            TextChangedCommand?.Execute(SearchText);
        }

        void FilterHandler(object sender, EventArgs e)
        {
            // The filter, scan and drop-down commands get no parameter. The view model has to read
            // any state it needs from its own bindings.
            FilterCommand?.Execute(null);
        }

        void ScanHandler(object sender, EventArgs e)
        {
            ScanCommand?.Execute(null);
        }

        void DropDownHandler(object sender, EventArgs e)
        {
            DropDownCommand?.Execute(null);
        }

        void OnEntryFocused(object sender, FocusEventArgs e)
        {
            // Runs only when the entry gains focus. Losing focus triggers nothing.
            FocusedCommand?.Execute(null);
        }

        void OnCompleted(object sender, EventArgs e)
        {
            // Sends the stored SearchText rather than reading the entry. It relies on
            // OnTextChanged having already copied the latest text.
            CompletedCommand?.Execute(SearchText);
        }

        void OnSearchPressed()
        {
            // Same action as OnCompleted, so the search key and entry completion reach the view
            // model the same way.
            CompletedCommand?.Execute(SearchText);
        }
    }
}
