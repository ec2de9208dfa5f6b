/*
 * Builds a reusable view showing a radio-style list of two row actions, item details and work
 * order. The hosting page supplies the selection command, the pop-up command and the editable flag
 * through bindable properties. The constructor builds the action list, and the inner grid is kept
 * at the width the layout assigns.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentLinkedItemCell : ContentView
    {
        /// <summary>
        /// Command properties flow one way from the binding source into the cell and stay null
        /// until a consumer binds them.
        /// </summary>
        public static readonly BindableProperty SelectedActionCommandProperty = BindableProperty.Create(nameof(SelectedActionCommand), typeof(ICommand), typeof(EquipmentLinkedItemCell), null, BindingMode.OneWay);

        public static readonly BindableProperty OpenPopUpCommandProperty = BindableProperty.Create(nameof(OpenPopUpCommand), typeof(ICommand), typeof(EquipmentLinkedItemCell), null, BindingMode.OneWay);

        public static readonly BindableProperty EditableProperty = BindableProperty.Create(nameof(Editable), typeof(bool), typeof(EquipmentLinkedItemCell), null, BindingMode.OneWay);

        ObservableCollection<RadioStaticList> rowActionsRadioList = new ObservableCollection<RadioStaticList>();
        /// <summary>
        /// A plain property rather than a bindable one: replacing the collection raises change
        /// notification, while items added to it are reported by the collection itself.
        /// </summary>
        public ObservableCollection<RadioStaticList> RowActionsRadioList
        {
            get
            {
                return rowActionsRadioList;
            }

            set
            {
                rowActionsRadioList = value;
                OnPropertyChanged(nameof(RowActionsRadioList));
            }
        }

        public ICommand SelectedActionCommand { get { return (ICommand)GetValue(SelectedActionCommandProperty); } set { SetValue(SelectedActionCommandProperty, value); } }

        public ICommand OpenPopUpCommand { get { return (ICommand)GetValue(OpenPopUpCommandProperty); } set { SetValue(OpenPopUpCommandProperty, value); } }

        public bool Editable { get { return (bool)GetValue(EditableProperty); } set { SetValue(EditableProperty, value); } }

        public EquipmentLinkedItemCell()
        {
            InitializeComponent();
            // Entries are added after InitializeComponent so the XAML is already built; their
            // AutomationIndex values 0 and 1 follow the order they are added.
            RowActionsRadioList.Add(new RadioStaticList() { Title = AppResources.ItemDetails, IsSelected = false, Icon = MaterialIcon.Visibility, AutomationIndex = 0 });
            RowActionsRadioList.Add(new RadioStaticList() { Title = AppResources.WorkOrderLabel, IsSelected = false, Icon = MaterialIcon.Duplicate, AutomationIndex = 1 });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs on every size allocation, so the inner grid requests exactly the width this
            // view received; for example, an allocation of 360 sets a request of 360.
            GridInnerLayout.WidthRequest = width;
        }
    }
}
