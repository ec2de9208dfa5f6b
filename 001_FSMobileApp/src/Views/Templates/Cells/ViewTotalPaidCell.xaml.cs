/*
 * A reusable Xamarin.Forms view that exposes an editable flag and three commands as bindable
 * properties, so a hosting page can drive its state and actions through data binding. The layout
 * comes from the companion XAML loaded in the constructor.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class ViewTotalPaidCell : ContentView
    {
        /// <summary>
        /// Defaults to false and binds two-way unless a binding sets its own mode, so changes made
        /// inside the view flow back to the source.
        /// </summary>
        public static readonly BindableProperty IsEditableProperty =
            BindableProperty.Create(nameof(IsEditable), typeof(bool), typeof(ViewTotalPaidCell), false,
                defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Each command property defaults to null and binds one-way, from source to view.
        /// </summary>
        public static readonly BindableProperty DeleteCommandProperty =
            BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(ViewTotalPaidCell), default(ICommand),
                BindingMode.OneWay);
        public static readonly BindableProperty CommentEditCommandProperty =
            BindableProperty.Create(nameof(CommentEditCommand), typeof(ICommand), typeof(ViewTotalPaidCell), default(ICommand),
                BindingMode.OneWay);
        public static readonly BindableProperty CommentViewCommandProperty =
            BindableProperty.Create(nameof(CommentViewCommand), typeof(ICommand), typeof(ViewTotalPaidCell), default(ICommand),
                BindingMode.OneWay);
        public ViewTotalPaidCell()
        {
            // Builds the XAML-declared layout.
            InitializeComponent();
        }
        public bool IsEditable
        {
            set
            {
                SetValue(IsEditableProperty, value);
                // Raises PropertyChanged on every set, even when the value is unchanged and
                // SetValue alone stays silent.
                OnPropertyChanged(nameof(IsEditable));
            }
            get => (bool)GetValue(IsEditableProperty);
        }
        public ICommand DeleteCommand
        {
            set => SetValue(DeleteCommandProperty, value);
            get => (ICommand)GetValue(DeleteCommandProperty);
        }
        public ICommand CommentEditCommand
        {
            set => SetValue(CommentEditCommandProperty, value);
            get => (ICommand)GetValue(CommentEditCommandProperty);
        }
        public ICommand CommentViewCommand
        {
            set => SetValue(CommentViewCommandProperty, value);
            get => (ICommand)GetValue(CommentViewCommandProperty);
        }
    }
}
