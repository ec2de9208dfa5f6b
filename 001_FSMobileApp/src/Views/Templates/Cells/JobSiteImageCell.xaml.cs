/*
 * Defines a Xamarin.Forms view for a job-site image row. The constructor builds the XAML content,
 * resolves the navigation service through the view model locator and seeds one preselected row
 * action. Two bindable command properties let the hosting page supply what runs when an action is
 * chosen or a popup is opened. On each layout pass, the inner grid takes the row's allocated
 * width.
 */
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Services.Navigation;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobSiteImageCell : ContentView
    {

        public JobSiteImageCell()
        {
            // Must run first, since it creates the named elements such as GridInnerLayout that
            // OnSizeAllocated later resizes.
            InitializeComponent();
            this.NavigationService = ViewModelLocator.Resolve<INavigationService>();
            // The list holds a single entry, selected and at automation index 0, so the row offers
            // only the view-equipment action unless the collection is replaced through the setter.
            this.RowActionsRadioList = new ObservableCollection<RadioStaticList>
            {
                new RadioStaticList { Title = AppResources.ViewEquipment, IsSelected = true, Icon = MaterialIcon.Visibility, AutomationIndex = 0 }
            };
        }

        public ICommand SelectedActionCommand
        {
            get { return (ICommand)GetValue(SelectedActionCommandProperty); }
            set { SetValue(SelectedActionCommandProperty, value); }
        }
        /// <summary>
        /// The default is null, so the command does nothing until the consumer binds one.
        /// </summary>
        public static readonly BindableProperty SelectedActionCommandProperty =
         BindableProperty.Create("SelectedActionCommand", typeof(ICommand), typeof(JobSiteImageCell), null, propertyChanged: null, defaultValueCreator: null);


        public ICommand OpenPopUpCommand
        {
            get { return (ICommand)GetValue(OpenPopUpCommandProperty); }
            set { SetValue(OpenPopUpCommandProperty, value); }
        }
        public static readonly BindableProperty OpenPopUpCommandProperty =
         BindableProperty.Create("OpenPopUpCommand", typeof(ICommand), typeof(JobSiteImageCell), null, propertyChanged: null, defaultValueCreator: null);

        private JobSiteAttachment jobSiteAttachment;
        private ObservableCollection<RadioStaticList> rowActionsRadioList = new ObservableCollection<RadioStaticList>();
        public ObservableCollection<RadioStaticList> RowActionsRadioList
        {
            get { return rowActionsRadioList; }
            set
            {
                rowActionsRadioList = value;
                // This notification tells bindings that the whole collection was swapped, which
                // the collection's own change events do not report.
                OnPropertyChanged("RowActionsRadioList");
            }
        }

        private int rowActionTaps = 0;
        protected readonly INavigationService NavigationService;



        // The Row has an event handling the width size assigned by the device width
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Setting WidthRequest to the allocated width keeps the inner grid as wide as the row
            // on every resize.
            GridInnerLayout.WidthRequest = width;
        }
    }
}
