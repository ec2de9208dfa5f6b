/*
 * A content view whose markup is loaded from XAML and which exposes two command properties that a
 * user of the cell can set or bind.
 */
namespace FSMobileApp.Views.Templates.Cells
{
    using System.Windows.Input;
    using Xamarin.Forms;

    public partial class WorkOrderItemsCell : ContentView
    {
        /// <summary>
        /// Created without a default value, so the command stays null until it is bound or set.
        /// </summary>
        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create(
                nameof(ItemTapCommand),
                typeof(ICommand),
                typeof(WorkOrderItemsCell));

        public static readonly BindableProperty OpenNoteCommandProperty =
            BindableProperty.Create(
                nameof(OpenNoteCommand),
                typeof(ICommand),
                typeof(WorkOrderItemsCell));

        public WorkOrderItemsCell()
        {
            // Loads the paired XAML, so the elements it declares exist only after this call.
            this.InitializeComponent();
        }

        public ICommand ItemTapCommand
        {
            // Reads from the bindable-property store, so values set here and values set by a
            // binding share one slot.
            get => (ICommand)this.GetValue(ItemTapCommandProperty);
            set => this.SetValue(ItemTapCommandProperty, value);
        }

        public ICommand OpenNoteCommand
        {
            get => (ICommand)this.GetValue(OpenNoteCommandProperty);
            set => this.SetValue(OpenNoteCommandProperty, value);
        }
    }
}
