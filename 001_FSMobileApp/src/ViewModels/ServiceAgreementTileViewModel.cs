/*
 * Backs a screen that lists the service agreements of one job site. Initialize receives the job
 * site ID, stores it and loads agreements through the shared data manager, mapping them and
 * sorting them newest first before publishing them in ServiceAgreementsList, which numbers each
 * item. Bound commands either open a shared popup for the description, notes or features by
 * filling the PopUp properties, or navigate to the history, attachments or equipment screens or
 * back to customer info. The backTaps and viewHistory counters ignore repeated taps while a
 * navigation is running, and Initialize resets both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using EvleLio.Utils;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    public class ServiceAgreementTileViewModel : ViewModelBase
    {
        /// <summary>
        /// Tap guards: 0 means idle and 1 means a back or history navigation is in progress.
        /// </summary>
        int backTaps = 0;
        int viewHistory = 0;
        /// <summary>
        /// Set in Initialize and passed to the history screen as navigation data.
        /// </summary>
        private Guid JobSiteID;
        public List<ServiceAgreement> ServiceAgreementsList 
        { 
            get
            {
                return serviceAgreementsList;
            }
            set
            {
                serviceAgreementsList = value;
                // Numbers the items by list position, so three agreements get AutomationIndex 0, 1
                // and 2. A null list skips the numbering but still raises the change notification.
                int automationIndex = 0;
                if (serviceAgreementsList != null)
                {
                    serviceAgreementsList.ForEach(x => x.AutomationIndex = automationIndex++);
                }
                RaisePropertyChanged(() => ServiceAgreementsList);
            }
        }

        private List<ServiceAgreement> serviceAgreementsList;

        /// <summary>
        /// Only a Guid parameter is taken as a job site ID and triggers a load. Any other value,
        /// including null, goes straight to base initialization. The guards are reset first so that
        /// state from an earlier visit cannot leave taps blocked.
        /// </summary>
        public override async Task Initialize(Object navigationData)
        {
            backTaps = 0;
            viewHistory = 0;
            switch (navigationData)
            {
                case Guid id:
                    {
                        JobSiteID = id;
                        await GetServiceAgreements(id);
                        break;
                    }
            }
            await base.Initialize(navigationData);

        }

        bool isOpenPopup;
        public bool IsOpenPopup
        {
            get { return isOpenPopup; }
            set
            {
                isOpenPopup = value;
                RaisePropertyChanged(() => IsOpenPopup);
            }
        }

        bool showCancel;
        public bool ShowCancel
        {
            get { return showCancel; }
            set
            {
                showCancel = value;
                RaisePropertyChanged(() => ShowCancel);
            }
        }

        bool showBackTitle;
        public bool ShowBackTitle
        {
            get { return showBackTitle; }
            set
            {
                showBackTitle = value;
                RaisePropertyChanged(() => ShowBackTitle);
            }
        }

        string navBackTitle;
        public string NavBackTitle
        {
            get { return navBackTitle; }
            set
            {
                navBackTitle = value;
                RaisePropertyChanged(() => NavBackTitle);
            }
        }

        decimal netTaxable;
        public decimal NetTaxable
        {
            get { return netTaxable; }
            set
            {
                netTaxable = value;
                RaisePropertyChanged(() => NetTaxable);
            }
        }

        TaxGroupDTO taxGroupDetails;
        public TaxGroupDTO TaxGroupDetails
        {
            get { return taxGroupDetails; }
            set
            {
                taxGroupDetails = value;
                RaisePropertyChanged(() => TaxGroupDetails);
            }
        }

        string popupPosition;
        public string PopupPosition
        {
            get { return popupPosition; }
            set
            {
                popupPosition = value;
                RaisePropertyChanged(() => PopupPosition);
            }
        }

        private bool isListEmpty = true;
        public bool IsListEmpty
        {
            get
            {
                return isListEmpty;
            }
            set
            {
                isListEmpty = value;
                RaisePropertyChanged(() => IsListEmpty);
            }
        }

        string popUpTitle;
        public string PopUpTitle
        {
            get { return popUpTitle; }
            set
            {
                popUpTitle = value;
                RaisePropertyChanged(() => PopUpTitle);
            }
        }

        string popUpText;
        public string PopUpText
        {
            get { return popUpText; }
            set
            {
                popUpText = value;
                RaisePropertyChanged(() => PopUpText);
            }
        }

        TextType popUpTextType;
        public TextType PopUpTextType
        {
            get { return popUpTextType; }
            set
            {
                popUpTextType = value;
                RaisePropertyChanged(() => PopUpTextType);
            }
        }

        bool featurePopup;
        public bool FeaturePopup
        {
            get
            {
                return featurePopup;
            }
            set
            {
                featurePopup = value;
                RaisePropertyChanged(() => FeaturePopup);
            }
        }


        /// <summary>
        /// Each read of these command properties builds a new Command. Its parameter is the
        /// ServiceAgreement bound to the tapped tile.
        /// </summary>
        public ICommand DescriptionCommand
        {
            get
            {
                return new Command<ServiceAgreement>((agreement) =>
                {
                    OpenDescription(agreement);
                });
            }
        }

        public ICommand NoteCommand
        {
            get
            {
                return new Command<ServiceAgreement>((agreement) =>
                {
                    OpenNotes(agreement);
                });
            }
        }

        public ICommand FeaturesCommand
        {
            get
            {
                return new Command<ServiceAgreement>((agreement) =>
                {
                    OpenFeatures(agreement);
                });
            }
        }

        public ICommand BackPressedCommand => new Command(() =>
        {

            BackCustomerInfo();

        });

        public ICommand ViewHistoryCommand => new Command(() =>
        {

            ViewServiceAgreementHistory();

        });

        public ICommand DocumentCommand => new Command<ServiceAgreement>((agreement) =>
        {
            DocumentClicked(agreement);
        });

        public ICommand EquipmentCommand => new Command<ServiceAgreement>((agreement) =>
        {
            EquipmentClicked(agreement);
        });

        /// <summary>
        /// Fetches and shapes the agreements for one job site while IsBusy is set.
        /// </summary>
        private async Task GetServiceAgreements(Guid jobsiteID)
        {
            IsBusy = true;
            // Publishes an empty list first, so bindings see a non-null list while the fetch runs.
            if (ServiceAgreementsList == null)
            {
                ServiceAgreementsList = new List<ServiceAgreement>();
            }
            var serviceAgreementData = await EvleLio.Utils.DataManager.Instance.ServiceAgreementService.GetServiceAgreementModel(jobsiteID);

            // A null result from the service gives a null list rather than an empty one. Later
            // steps use null-conditional access to handle that case.
            List<ServiceAgreement> serviceAgreementModelList = (serviceAgreementData == null ? null : ObjectMapperExtension.ToAutoMap<List<ServiceAgreement>>(serviceAgreementData));

            if (serviceAgreementModelList != null && serviceAgreementModelList.Count() > 0)
            {
                // Negating the ticks sorts by EffectiveDate in descending order. Dates with ticks
                // 200 and 100 become keys -200 and -100, so the later date comes first.
                serviceAgreementModelList = serviceAgreementModelList.OrderBy(d => d.EffectiveDate.Ticks * -1).Distinct().ToList();
            }
            // On iOS, when there is exactly one agreement, an empty agreement flagged
            // IsLeftAligned is appended. It also receives AutomationIndex 1 from the setter.
            if (Device.RuntimePlatform == "iOS" && serviceAgreementModelList?.Count == 1)
            {
                serviceAgreementModelList.Add(new ServiceAgreement { IsLeftAligned = true });
            }
            // ToList publishes a new list instance, and the setter then assigns the automation
            // indexes.
            ServiceAgreementsList = serviceAgreementModelList?.ToList();
            IsListEmpty = ServiceAgreementsList?.Count > 0;
            IsBusy = false;
        }

        /// <summary>
        /// Extra taps are dropped while backTaps is 1. The pop is queued on the main thread, and
        /// backTaps returns to 0 once it has run.
        /// </summary>
        public async void BackCustomerInfo()
        {
            if (backTaps == 0)
            {
                backTaps = backTaps + 1;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(ApplicationConstants.JOB_SITE_IMAGE, "Back");
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>();
                // The guard is reset only after the pop completes. If the pop throws, backTaps
                // stays at 1 and later back taps are ignored.
                backTaps = 0;
            });
        }

        public async void ViewServiceAgreementHistory()
        {
            // Uses the same guard pattern as BackCustomerInfo, but the reset runs here after the
            // alert or the navigation has been awaited. A second tap during either one is ignored.
            if (viewHistory == 0)
            {
                viewHistory = viewHistory + 1;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(ApplicationConstants.SERVICE_AGREEMENT_History, "View History");
            // When offline, an alert is shown instead of navigating. Otherwise the job site ID
            // stored by Initialize becomes the navigation parameter.
            if (!IsInternetAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
            }
            else
            {
                await NavigationService?.NavigateToAsync<ServiceAgreementHistoryViewModel>(JobSiteID);
            }
            viewHistory = 0;
        }

        /// <summary>
        /// Description and notes share one text popup. The feature popup is hidden first, then the
        /// title and text are set, and finally IsOpenPopup shows the popup. A null agreement gives
        /// null text.
        /// </summary>
        public void OpenDescription(ServiceAgreement serviceAgreement)
        {
            FeaturePopup = false;
            PopUpTextType = TextType.Text;
            PopUpTitle = AppResources.DescriptionStaticLabel;
            PopUpText = serviceAgreement?.ItemDescription;
            IsOpenPopup = true;
        }

        public void OpenNotes(ServiceAgreement serviceAgreement)
        {
            FeaturePopup = false;
            PopUpTextType = TextType.Text;
            PopUpTitle = AppResources.AgreementNoteStatic; ;
            PopUpText = serviceAgreement?.ItemNote;
            IsOpenPopup = true;
        }

        /// <summary>
        /// Features use a separate popup: the text popup is closed and FeaturePopup is shown.
        /// PopUpTitle and PopUpTextType keep their previous values.
        /// </summary>
        public void OpenFeatures(ServiceAgreement serviceAgreement)
        {
            IsOpenPopup = false;
            FeaturePopup = true;
            PopUpText = serviceAgreement?.ItemFeaturesAndBenifits;
        }

        /// <summary>
        /// Passes the agreement's ID as navigation data to the attachments screen. EquipmentClicked
        /// does the same for the equipment screen.
        /// </summary>
        public async void DocumentClicked(ServiceAgreement serviceAgreement)
        {
            await NavigationService.NavigateToAsync<ServiceAgreementAttachmentsViewModel>(serviceAgreement.ID);
        }

        public async void EquipmentClicked(ServiceAgreement serviceAgreement)
        {
            await NavigationService.NavigateToAsync<ServiceAgreementEquipmentViewModel>(serviceAgreement.ID);
        }
    }
}
