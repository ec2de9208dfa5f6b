/*
 * Presents one service agreement history row and lets the host page bind two commands to it. The
 * constructor loads the row's action list after the XAML is built. Layout then keeps the inner
 * grid as wide as the cell.
 */
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceAgreementHistoryCell
    {
        /// <summary>
        /// SelectedActionCommand reads and writes through this store, so a XAML binding on the cell
        /// can supply the command.
        /// </summary>
        public static readonly BindableProperty SelectedActionCommandProperty =
        BindableProperty.Create(nameof(SelectedActionCommand), typeof(ICommand), typeof(JobSiteImageCell));

        public static readonly BindableProperty OpenPopUpCommandProperty =
       BindableProperty.Create(nameof(OpenPopUpCommand), typeof(ICommand), typeof(JobSiteImageCell));

        /// <summary>
        /// Replacing the list raises property-changed so bindings pick up the new instance; adding
        /// or removing items is reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<RadioStaticList> RowActionsRadioList
        {
            get => rowActionsRadioList;
            set
            {
                rowActionsRadioList = value;
                OnPropertyChanged(nameof(RowActionsRadioList));
            }
        }
        ObservableCollection<RadioStaticList> rowActionsRadioList = new ObservableCollection<RadioStaticList>();

        public ServiceAgreementHistoryCell()
        {
            InitializeComponent();
            // Both entries start selected with the same icon; AutomationIndex numbers them 0 and 1
            // in list order.
            RowActionsRadioList = new ObservableCollection<RadioStaticList>()
            {
                new RadioStaticList {Title = AppResources.ItemDetails, IsSelected=true, Icon=MaterialIcon.Visibility, AutomationIndex=0},
                new RadioStaticList {Title = AppResources.ViewPDFTitle , IsSelected=true, Icon=MaterialIcon.Visibility, AutomationIndex=1},
            };
        }

        int rowActionTaps = 0;

        public ICommand SelectedActionCommand
        {
            get => (ICommand)GetValue(SelectedActionCommandProperty);
            set => SetValue(SelectedActionCommandProperty, value);
        }

        public ICommand OpenPopUpCommand
        {
            get => (ICommand)GetValue(OpenPopUpCommandProperty);
            set => SetValue(OpenPopUpCommandProperty, value);
        }

        /// <summary>
        /// On each size allocation the inner grid's requested width follows the cell, e.g. a
        /// 360-wide cell requests a 360-wide grid.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            GridInnerLayout.WidthRequest = width;
        }
    }
}
