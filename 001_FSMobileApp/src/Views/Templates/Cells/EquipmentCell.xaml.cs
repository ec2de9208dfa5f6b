using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Navigation;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;

using Xamarin.Forms;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class EquipmentCell : ContentView
    {
        private Equipment equipment;
        private int rowActionTaps = 0;

        #region Bindable Properties

        protected readonly INavigationService NavigationService;

        #endregion

        public ObservableCollection<RadioStaticList> RowActionsRadioList
        {
            get => rowActionsRadioList;
            set
            {
                rowActionsRadioList = value;
                OnPropertyChanged(nameof(RowActionsRadioList));
            }
        }

        private ObservableCollection<RadioStaticList> rowActionsRadioList = new ObservableCollection<RadioStaticList>();

        public EquipmentCell()
        {
            InitializeComponent();

            NavigationService = ViewModelLocator.Resolve<INavigationService>();
        }

        /// <summary>
        /// Each read returns a new Command instance.
        /// </summary>
        public ICommand SelectedActionCommand => new Command<RadioStaticList>(async (RadioStaticList item) =>
         {
             await SelectedRowAction(item);
         });

        public ICommand OpenPopUpCommand => new Command<Equipment>((Item) =>
        {
            OpenRowActionPopup(Item);
        });

        #region Bindable Propert Methods

        public ICommand ViewHistoryCommand
        {
            get => (ICommand)GetValue(ViewHistoryCommandProperty);
            set => SetValue(ViewHistoryCommandProperty, value);
        }

        public ICommand OpenNoteCommand
        {
            get => (ICommand)GetValue(OpenNoteCommandProperty);
            set => SetValue(OpenNoteCommandProperty, value);
        }

        public bool Editable
        {
            get => (bool)GetValue(EditableProperty);
            set => SetValue(EditableProperty, value);
        }

        public bool StatusActionVisible
        {
            get => (bool)GetValue(StatusActionVisibleProperty);
            set => SetValue(StatusActionVisibleProperty, value);
        }

        public double ChangeWidth
        {
            get => (double)GetValue(ChangeWidthProperty);
            set => SetValue(ChangeWidthProperty, value);
        }

        /// <summary>
        /// Rebuilds the option list for this item, then toggles its popup, so tapping the same row
        /// again closes it. A null item leaves everything unchanged.
        /// </summary>
        public void OpenRowActionPopup(Equipment item)
        {
            if (item == null)
            {
                return;
            }

            equipment = item;
            if (!Editable)
            {
                RowActionsRadioList = new ObservableCollection<RadioStaticList>()
                {
                    new RadioStaticList
                    {
                        Title = AppResources.ViewEquipment,
                        IsSelected = true,
                        Icon = MaterialIcon.Visibility,
                        AutomationIndex = 0
                    },
                    new RadioStaticList
                    {
                        Title = AppResources.ViewHistory,
                        IsSelected = item.IsPreviouslyLinked,
                        Icon = MaterialIcon.History,
                        AutomationIndex = 1
                    }
                };

            }
            else
            {
                RowActionsRadioList = new ObservableCollection<RadioStaticList>()
                {
                    new RadioStaticList
                    {
                        Title=AppResources.EditOption,
                        IsSelected = true,
                        Icon = MaterialIcon.Edit,
                        AutomationIndex = 0
                    },
                    new RadioStaticList
                    {
                        Title = AppResources.DuplicateOption,
                        IsSelected = true,
                        Icon = MaterialIcon.Duplicate,
                        AutomationIndex = 1
                    },
                    new RadioStaticList
                    {
                        Title = AppResources.ViewHistory,
                        IsSelected = item.IsPreviouslyLinked,
                        Icon = MaterialIcon.History,
                        AutomationIndex = 2
                    },
                };
            }
            

            // Flips rather than sets the flag; that flip is what makes a second tap close the
            // popup.
            item.IsOpenPopup = !item.IsOpenPopup;
        }

        public async Task SelectedRowAction(RadioStaticList item)
        {
            // Ignores further taps while an action is still being awaited, so one selection cannot
            // start two navigations; the counter goes back to zero at the end.
            if (rowActionTaps == 0)
            {
                rowActionTaps++;
            }
            else
            {
                return;
            }

            // Relies on OpenRowActionPopup having run first, because that is the only place that
            // sets equipment.
            equipment.IsOpenPopup = false;
            IConfigurationService configService = ViewModelLocator.Resolve<IConfigurationService>();
            // Options are matched by their localized Title, so these checks must use the same
            // AppResources strings as the lists built in OpenRowActionPopup. Editable is checked
            // again here, in case it changed after the popup opened.
            if (item.Title == AppResources.EditOption && Editable)
            {
                // The bool is false for Edit and true for Duplicate; otherwise both pass the same
                // work order and the bound Equipment.
                await NavigationService?.NavigateToAsync<AddEquipmentViewModel>(new Tuple<WorkOrder, Equipment, bool>(configService?.WorkOrder, BindingContext as Equipment, false));
            }
            else if (item.Title == AppResources.DuplicateOption && Editable)
            {
                await NavigationService?.NavigateToAsync<AddEquipmentViewModel>(new Tuple<WorkOrder, Equipment, bool>(configService?.WorkOrder, BindingContext as Equipment, true));
            }
            else if (item.Title == AppResources.ViewHistory)
            {
                if (BindingContext is Equipment)
                {
                    this.ViewHistoryCommand?.Execute(BindingContext as Equipment);
                }
            }
            else if (item.Title == AppResources.ViewEquipment && !Editable)
            {
                await NavigationService?.NavigateToAsync<AddEquipmentViewModel>(new Tuple<WorkOrder, Equipment, bool>(configService?.WorkOrder, BindingContext as Equipment, false));
            }
           
            rowActionTaps = 0;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Keeps the inner grid as wide as the space this view is given.
            GridInnerLayout.WidthRequest = width;
        }
        #endregion
    }
}
