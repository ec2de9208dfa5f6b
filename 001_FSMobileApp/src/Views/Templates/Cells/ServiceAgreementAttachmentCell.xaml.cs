/*
 * Defines a Xamarin.Forms view that a list template uses to render one service agreement
 * attachment row. The parent binds actions through two command properties, and both default to
 * null until bound. The constructor loads the XAML, resolves the navigation service from the view
 * model locator and fills the row-action radio list. Each layout pass then stretches the inner
 * grid to the width the cell receives.
 */
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Navigation;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Matcha.BackgroundService;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace FSMobileApp.Views.Templates.Cells
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ServiceAgreementAttachmentCell : ContentView
    {
        #region Commands

        /// <summary>
        /// The name string matches the CLR wrapper below, so XAML bindings to SelectedActionCommand
        /// resolve to this property.
        /// </summary>
        public static readonly BindableProperty SelectedActionCommandProperty = BindableProperty.Create("SelectedActionCommand", typeof(ICommand), typeof(ServiceAgreementAttachmentCell), null); 
        public static readonly BindableProperty OpenPopUpCommandProperty = BindableProperty.Create("OpenPopUpCommand", typeof(ICommand), typeof(ServiceAgreementAttachmentCell), null); 

        #endregion

        #region Attributes

        private JobSiteAttachment jobSiteAttachment;

        private int rowActionTaps = 0;

        protected readonly INavigationService NavigationService;

        private ObservableCollection<RadioStaticList> rowActionsRadioList = new ObservableCollection<RadioStaticList>();

        #endregion

        #region Properties

        /// <summary>
        /// The setter raises a change notification so bindings refresh when the whole list is
        /// replaced. Changes to individual items are reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<RadioStaticList> RowActionsRadioList
        {
            get { return rowActionsRadioList; }
            set
            {
                rowActionsRadioList = value;
                OnPropertyChanged(nameof(RowActionsRadioList));
            }
        }

        #endregion

        #region Constructors

        public ServiceAgreementAttachmentCell()
        {
            InitializeComponent();

            // This is set in the constructor because the field is readonly.
            NavigationService = ViewModelLocator.Resolve<INavigationService>();

            // The list holds a single entry, View Equipment, which starts selected at automation
            // index 0.
            RowActionsRadioList = new ObservableCollection<RadioStaticList>()
            {
                new RadioStaticList
                {
                    Title = AppResources.ViewEquipment,
                    IsSelected = true,
                    Icon = MaterialIcon.Visibility,
                    AutomationIndex = 0
                }
            };
        }
        #endregion

        #region Properties

        public System.Windows.Input.ICommand SelectedActionCommand
        {
            // This returns null until the parent binds a command.
            get => (System.Windows.Input.ICommand)GetValue(SelectedActionCommandProperty);
            set => SetValue(SelectedActionCommandProperty, value);
        }


        public System.Windows.Input.ICommand OpenPopUpCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(OpenPopUpCommandProperty);
            set => SetValue(OpenPopUpCommandProperty, value);
        }

        #endregion

        protected override void OnSizeAllocated(double width, double height) 
        {
            base.OnSizeAllocated(width, height);

            // The base call runs first, and the inner grid's width request then follows the
            // allocated width on every resize.
            GridInnerLayout.WidthRequest = width;
        }
    }
}
