/*
 * Offers the work order and invoice documents of a work order for preview or email. Initialize
 * receives a tuple of (work order ID, work order number, validation flag). ActionCommand maps the
 * tapped title to a document type and stops when the device is offline or when the invoice is
 * emailed without the flag. It then either navigates to EmailViewModel with the ID and type, or
 * fetches the content through the documents service and opens it in PdfViewerViewModel. Tap
 * counters ignore repeat taps until the running action or navigation finishes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Documents;
using FSMobileApp.Models.Email;
using FSMobileApp.Services.Documents;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.ViewModels
{
    public class DocumentsViewModel : ViewModelBase
    {
        /// <summary>
        /// The document service
        /// </summary>
        readonly IDocumentsService documentService;
        #region Variables & Property Declarations
        /// <summary>
        /// Set from the navigation tuple in Initialize and used for email, content fetch and the
        /// PDF viewer title.
        /// </summary>
        Guid WorkOrderID;
        string WorkOrderNumber, PreviewType;
        /// <summary>
        /// When false, emailing the invoice is refused with an alert; preview is still allowed.
        /// </summary>
        bool ValidationWarning;
        string documentType;
        /// <summary>
        /// Tap guards: 0 lets the next tap through, 1 makes later taps return until the handler
        /// resets it.
        /// </summary>
        int actionTaps = 0;
        int backTaps = 0;
        private IFileUtility fileUtility;
        private IDownloader downloader;
        #endregion

        #region Property Definition
        private System.Collections.Generic.IList<Documents> documentsList;
        public System.Collections.Generic.IList<Documents> DocumentsList
        {
            get => documentsList;
            set
            {
                documentsList = value;
                // Each assignment renumbers the items 0, 1, 2… for AutomationIndex.
                int automationIndex = 0;
                documentsList?.ForEach(x =>
                {
                    x.AutomationIndex = automationIndex++;
                });

                RaisePropertyChanged(() => DocumentsList);
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<Attachment> attachments;
        public System.Collections.ObjectModel.ObservableCollection<Attachment> Attachments
        {
            get => attachments;
            set
            {
                attachments = value;
                RaisePropertyChanged(() => Attachments);
            }
        }
        #endregion

        #region Command
        public ICommand DoneCommand => new Command(async () =>
        {
            await DoneClick();
        });

        public ICommand PreviewCommand => new Command<string>(async (title) =>
        {
            await ActionCommand(title, ActionType.Preview);
        });

        public ICommand EmailCommand => new Command<string>(async (title) =>
        {
            await ActionCommand(title, ActionType.Email);
        });
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentsViewModel"/> class.
        /// </summary>
        /// <param name="documentService">The document service.</param>
        public DocumentsViewModel(IDocumentsService documentService)
        {
            // The two fixed entries; their titles must equal the resource strings that
            // ActionCommand compares against.
            DocumentsList = new System.Collections.Generic.List<Documents>()
            {
                new Documents()
                {
                    Title = AppResources.DocumentWorkOrderTitle
                },
                new Documents()
                {
                    Title = AppResources.DocumentInvoiceTitle
                }
            };

            this.documentService = documentService;
            downloader = DependencyService.Get<IDownloader>();
        }

        #region Methods
        public override Task Initialize(object navigationData)
        {
            IsBusy = true;
            var paramItems = navigationData as Tuple<Guid, string, bool>;
            if (paramItems is object)
            {
                WorkOrderID = paramItems.Item1;
                WorkOrderNumber = paramItems.Item2;
                ValidationWarning = paramItems.Item3;
            }
            IsBusy = false;
            // Both guards are reset so a reopened page is not blocked by an earlier unfinished
            // tap.
            actionTaps = backTaps = 0;
            return base.Initialize(navigationData);
        }

        async Task DoneClick()
        {
            if (backTaps == 0)
                backTaps += 1;
            else
                return;

            RemoveDownloader();
            await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            backTaps = 0;
        }

        async Task ActionCommand(string title, ActionType type)
        {
            PreviewType = title;
            // Checked before the tap guard, so an offline tap does not use up the guard.
            if (!IsInternetAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.EmailOffline, "", "Ok");
                return;
            }

            if (actionTaps == 0)
                actionTaps += 1;
            else
                return;

            // Only the work order title maps to "wodocument"; any other title is treated as the
            // invoice.
            documentType = title == AppResources.DocumentWorkOrderTitle ? "wodocument" : "Invoice";

            if (!ValidationWarning && title == AppResources.DocumentInvoiceTitle && type==ActionType.Email)
            {
                await DialogService.ShowAlertAsync(AppResources.WorkStatusAlert, "", AppResources.OkButtonTitle);
                actionTaps = 0;
                return;
            }

            if (type == ActionType.Email)
            {
                var emailParams = Tuple.Create(WorkOrderID, documentType);
                await NavigationService.NavigateToAsync<EmailViewModel>(emailParams, false);
            }
            else
            {
                await ManagePreviewActionAsync();
            }
            // Cleared after email navigation or preview finishes, so one action runs at a time.
            actionTaps = 0;
        }

        private async Task ManagePreviewActionAsync()
        {
            IsBusy = true;
            // The type is sent in lower case, "wodocument" or "invoice".
            var content = await documentService.GetDocumentContent(WorkOrderID, documentType?.ToLower());

            // When no content comes back nothing opens; IsBusy is cleared either way.
            if (content is object)
            {
                Stream stream = new MemoryStream(content);
                var data = Tuple.Create(stream, WorkOrderNumber);
                await NavigationService.NavigateToAsync<PdfViewerViewModel>(data, false);
            }
            IsBusy = false;
        }

        public void RemoveDownloader()
        {
            downloader = null;
        }

        /// <summary>
        /// Handles preview of the downloaded document.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The download result.</param>
        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            IsBusy = false;
            if (e.FileSaved)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    DependencyService.Get<IFileUtility>().OpenDocument(e.FilePath);
                }
                else
                {
                    var data = Tuple.Create(e?.FilePath, PreviewType + " Preview");
                    await NavigationService.NavigateToAsync<ImageWebViewModel>(data, false);
                    downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
                }
            }
            else
            {
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
            }
        }

        

        private enum ActionType
        {
            Preview,
            Email
        }
        #endregion
    }
}
