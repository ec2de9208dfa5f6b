using Acr.UserDialogs;
using FFImageLoading.Helpers;
using FSMobileApp.Custom_Controls;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services;
using FSMobileApp.Services.LocalNotification;
using FSMobileApp.Services.SyncService;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Validations;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Enums;
using EvleLio.SyncService;
using EvleLio.Utils;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControlsCommon.SelectionBehavior;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
        #region LoadEstimateAttachmentsFromDB()
        /// <summary>
        /// Selected attachments split into two carousels: non-pricebook items are auto-mapped to
        /// FileData and paged, and pricebook items are converted and appended by ID. When
        /// CommonAttachments is null or empty nothing is reset, so earlier counts and pages stay as
        /// they were.
        /// </summary>
        public void LoadEstimateAttachmentsFromDB()
        {
            if (CommonAttachments?.Count > 0)
            {
                var attachments = CommonAttachments.Where(x => x.IsPricebook == false && x.IsSelected == true).ToList();
                if (attachments?.Count > 0)
                {
                    var attachmentsCollection = attachments.ToAutoMap<ObservableCollection<FileData>>();
                    if (attachmentsCollection?.Count > 0)
                    {
                        BindImagesAttachment(attachmentsCollection);
                    }
                }
                else
                {
                    AttachmentCount = 0;
                }
                var pricebookItems = CommonAttachments.Where(x => x.IsPricebook == true && x.IsSelected == true).ToList();
                if (pricebookItems?.Count > 0)
                {

                    for (int i = 0; i < pricebookItems.Count; i++)
                    {
                        var item = pricebookItems[i];
                        var convertedAttachment = Utility.ConvertToAttachmentModel(item);
                        // Appending only unseen IDs keeps repeated loads from duplicating
                        // pricebook items in the carousel.
                        if (!PricebookAttachmentsForCarousel.Any(x => x.ID == convertedAttachment.ID))
                            PricebookAttachmentsForCarousel.Add(convertedAttachment);
                    }
                    BindPricebookItemsAttachments();
                }
                else
                {
                    PricebookItemAttachmentCount = 0;
                }

            }
        }


        #endregion

        #region BindImagesAttachment()
        /// <summary>
        /// Binds the attachmnet to UI
        /// </summary>
        /// <param name="fileDatas"></param>
        private void BindImagesAttachment(ObservableCollection<FileData> fileDatas)
        {
            if (TicketAttachments?.Count > 0)
            {
                TicketAttachments?.Clear();
            }
            TicketAttachment ticketAttachment = new TicketAttachment();
            ticketAttachment.AttachmentFiles = new ObservableCollection<FileData>();
            for (int i = 0; i < fileDatas.Count; i++)
            {
                var attachment = fileDatas[i];
                // Pages hold at most six files. For example, 13 files give pages of 6, 6 and 1.
                if (ticketAttachment.AttachmentFiles?.Count < 6)
                {
                    // The automation index counters are fields that are not reset here, so indexes
                    // keep increasing across repeated binds.
                    attachment.AutomationIndex = automationIndexInsideAttachment++;
                    ticketAttachment.AttachmentFiles.Add(attachment);
                }
                else
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachment++;
                    TicketAttachments.Add(ticketAttachment);
                    ticketAttachment = new TicketAttachment();
                    ticketAttachment.AttachmentFiles = new ObservableCollection<FileData>();
                    attachment.AutomationIndex = automationIndexInsideAttachment++;
                    ticketAttachment.AttachmentFiles.Add(attachment);
                }
                if (!AttachmentsForCarousel.Any(x => x.ID == attachment.ID))
                    AttachmentsForCarousel.Add(attachment);
                // The last, possibly partial, page is added only on the final item, so an empty
                // list adds no page at all.
                if (i == fileDatas.Count - 1)
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachment++;
                    TicketAttachments.Add(ticketAttachment);
                }
            }
            // SlidedToIndex sets the count to the current page's size, but the next line then
            // overwrites it with the total carousel count.
            SlidedToIndex(Index);
            AttachmentCount = AttachmentsForCarousel?.Count ?? 0;
        }
        #endregion

        #region SlidedToIndex()
        /// <summary>
        /// Methods that gets called while slide the attachment and set the count
        /// </summary>
        /// <param name="obj"></param>
        public void SlidedToIndex(object obj)
        {
            // The obj argument is ignored; the Index property decides the page. An out-of-range
            // Index leaves AttachmentCount unchanged.
            if (TicketAttachments?.Count > 0 && Index >= 0)
            {
                if (Index < TicketAttachments?.Count)
                {
                    // A null AttachmentFiles converts to 0.
                    AttachmentCount = Convert.ToInt32(TicketAttachments[Index].AttachmentFiles?.Count);
                }
            }
            else
            {
                // A null TicketAttachments does not match the zero check, so the count is left as
                // it was.
                if(TicketAttachments?.Count==0)
                AttachmentCount = 0;
            }
        }
        #endregion

        #region TotalSavings
        public string TotalSavings
        {
            get => totalSavings;
            set { totalSavings = value; RaisePropertyChanged(() => TotalSavings); }
        }

        #endregion

        #region TotalAmount
        public double TotalAmount
        {
            get => totalAmount;
            set { totalAmount = value; RaisePropertyChanged(() => TotalAmount); }
        }
        #endregion

        #region TechSignImage
        public ImageSource TechSignImage
        {
            get => techSignImage;
            set { techSignImage = value; RaisePropertyChanged(() => TechSignImage); }
        }
        #endregion

        #region CustomerSignImage
        public ImageSource CustomerSignImage
        {
            get => customerSignImage;
            set { customerSignImage = value; RaisePropertyChanged(() => CustomerSignImage); }
        }
        #endregion

        #region visibility controls

        public bool IsWarrantyTermsExist
        {
            get => isWarrantyTermsExist;
            set { isWarrantyTermsExist = value; RaisePropertyChanged(() => IsWarrantyTermsExist); }
        }

        public bool SignaturePopup
        {
            get => signaturePopup;
            set { signaturePopup = value; RaisePropertyChanged(() => SignaturePopup); }
        }

        public bool IsCustomer
        {
            get => isCustomer;
            set { isCustomer = value; RaisePropertyChanged(() => IsCustomer); }
        }


        #endregion

        #region Customer Signature
        public string SignatureText
        {
            get { return signatureText; }
            set { signatureText = value; RaisePropertyChanged(() => SignatureText); }
        }

        public Func<Task<string>> SignatureFunc
        {
            // Never returns null. Until a signature pad supplies a function, it yields an empty
            // string.
            get { return signatureFunc ?? (async () => await Task.Run(() => string.Empty)); }
            set { signatureFunc = value; RaisePropertyChanged(() => SignatureFunc); }
        }

        public ICommand WarrantyCommand => new Command(() => WarrantyClicked());
        public ICommand CustomerSignaturePopUpCommand => new Command(() => CustomerSignatureClicked());
        public ICommand SignatureCancelPopupCommand => new Command(() => SignatureCancelPopupClicked());
        public ICommand SignatureAcceptPopupCommand => new Command(() => SignatureAcceptPopupClicked());
        public ICommand ClearSignatureCommand => new Command(() => ClearSignatureClicked());
        #endregion

        #region CustSignature
        public ValidatableObject<string> CustSignature
        {
            get => _CustSignature;
            set { _CustSignature = value; RaisePropertyChanged(() => CustSignature); }
        }

        public string CustomerSignBtnTitle
        {
            get => customerSignBtnTitle;
            set
            {
                customerSignBtnTitle = value;
                // The title and the validation value move in opposite directions. An empty title,
                // which means signed, puts a non-empty value into CustSignature. CustSignature
                // must already be non-null.
                CustSignature.Value = !string.IsNullOrEmpty(customerSignBtnTitle) ? "" : AppResources.MBSignatureClickTitle;
                RaisePropertyChanged(() => CustomerSignBtnTitle);
            }
        }
        #endregion

        #region SubscribeMessageCenterForTotalTabs()
        public void SubscribeMessageCenterForTotalTabs()
        {
        }

        #endregion

        #region CalculateTotalSavings()
        /// <summary>
        /// To calculate the total savings
        /// </summary>
        private void CalculateTotalSavings()
        {
            // With no work items, TotalSavings keeps its previous text. A total of zero or less
            // gives an empty string, which hides the text.
            if (WorkTicketItems?.Count > 0)
            {
                decimal total = Utility.GetTotalSavings(WorkTicketItems?.ToList());
                TotalSavings = total > 0 ? string.Format(AppResources.TotalSavingsText, total) : string.Empty;
            }
        }
        #endregion

        #region GetCalculationsInTotalTab()
        public async Task GetCalculationsInTotalTab()
        {
            CalculateTotalSavings();
            // Estimate itself must be non-null here, because only a missing Payment is created.
            if (Estimate?.Payment == null)
            {
                Estimate.Payment = new Models.Ticket.Payment
                {
                    ID = Estimate.ID,
                    TaxGroupID = WorkOrderData?.JobSite?.TaxGroupID
                };
            }
            // The subtotal is computed before the estimate calculations, which then fill the
            // option's totals read below.
            await ticketService.GetSubTotalFromDB(Estimate?.Payment, SelectedEstimateOption?.Discount, WorkTicketItems.ToList());
            ticketService.PerformedCalculationsFromEstimate(SelectedEstimateOption, Estimate, SelectedEstimateOption?.Discount, WorkTicketItems.ToList());
            // Null values convert to 0. For example, approved price 100, tax 8 and discount 10
            // give a total of 98.
            TotalAmount = Convert.ToDouble(SelectedEstimateOption?.TotalApprovedPrice)+ Convert.ToDouble(SelectedEstimateOption?.TaxedAmount) 
                - Convert.ToDouble(SelectedEstimateOption?.TotalDiscount);
            Estimate.Total = Convert.ToDecimal(TotalAmount);
        }
        #endregion

        #region AlreadySaveSignatures()
        private void AlreadySaveSignatures()
        {
            // An approved estimate counts as signed even without a stored image. The base64
            // decoding is deferred until the image stream is requested.
            if (!string.IsNullOrEmpty(Estimate?.CustomerSignImg) || IsEstimateApproved)
            {
                CustomerSignImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Estimate?.CustomerSignImg)));
                CustomerSignBtnTitle = string.Empty;
                IsCustomer = false;
                SignatureExist = true;
            }
        }
        #endregion

        #region WarrantyClicked()
        private async void WarrantyClicked()
        {
            // The tap counter drops taps made while the warranty lookup or navigation is still in
            // progress, and it resets only after both finish.
            if (warrantyTaps == 0)
            {
                warrantyTaps++;
            }
            else
            {
                return;
            }
            IsBusy = true;
            LoggerService.ACTrackEvent(ACNAME.FINISH_AND_PAY, "Open Warranty");
            var termsAndConditionTracker = await DataManager.Instance.EstimateTermsAndConditionTrackerService.Get(1);
            if (termsAndConditionTracker?.Count > 0)
            {
                // When no tracker matches the estimate's ID, empty content is passed on. The alert
                // appears only when no tracker records exist at all.
                var warranty = termsAndConditionTracker.FirstOrDefault(x => x.ID == Estimate.TermsAndConditionTrackerID)?.Content;
                warranty = !string.IsNullOrEmpty(warranty) ? warranty : string.Empty;
                await NavigationService.NavigateToAsync<WarrantyTermsViewModel>(warranty);

            }
            else
            {
                await DialogService.ShowAlertAsync(AppResources.NoWarrantyTerms, "",AppResources.OkButtonTitle);
            }
            IsBusy = false;
            warrantyTaps = 0;
        }
        #endregion

        #region CustomerSignatureClicked()
        private void CustomerSignatureClicked()
        {
            LoggerService.ACTrackEvent(ACNAME.EstimatePresentation_View, "Open Customer Signature popup");
            SignaturePopup = true;
            // Each time the popup opens, it starts from a blank pad and an empty temporary
            // signature.
            ClearSignatureClicked();
        }
        #endregion

        #region ClearSignatureClicked()
        private void ClearSignatureClicked()
        {
            LoggerService.ACTrackEvent(ACNAME.EstimatePresentation_View, "Clear Customer Signature");
            Estimate.TempCustomerSignImg = string.Empty;
            SignatureText = string.Empty;
            // Signature stays null until the first stroke has been completed.
            Signature?.Clear();
        }
        #endregion

        #region StrokeComplete()
        /// <summary>
        /// Runs after every stroke. It re-encodes the whole pad as a base64 PNG and keeps it only
        /// as the temporary signature. CustomerSignImg changes only on accept.
        /// </summary>
        public async Task StrokeComplete(SignaturePad.Forms.SignaturePadView signaturePadView)
        {
            Signature = signaturePadView;
            SignatureFunc = async () =>
            {
                using (Stream stream = await Signature.GetImageStreamAsync(SignatureImageFormat.Png))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        await stream.CopyToAsync(memoryStream);
                        // encode to base64 string
                        return Convert.ToBase64String(memoryStream.ToArray());
                    }
                }
            };
            SignatureText = await SignatureFunc.Invoke();
            Estimate.TempCustomerSignImg = SignatureText;
        }
        #endregion

        #region SignatureCancelPopupClicked()
        private void SignatureCancelPopupClicked()
        {
            LoggerService.ACTrackEvent(ACNAME.FINISH_AND_PAY, "Cancel Signature popup");
            ClearSignatureClicked();
            SignaturePopup = false;
        }
        #endregion

        #region SignatureAcceptPopupClicked()
        private async void SignatureAcceptPopupClicked()
        {
            // An empty SignatureText means no stroke has been captured since the last clear, so
            // accepting is blocked.
            if (string.IsNullOrEmpty(SignatureText))
            {
                await DialogService.ShowAlertAsync("Customer signature cannot be empty.", "", "Ok");
                return;
            }
            LoggerService.ACTrackEvent(ACNAME.FINISH_AND_PAY, "Accept Signature popup");
            SignaturePopup = !SignaturePopup;
            // This commits the temporary signature that StrokeComplete wrote.
            Estimate.CustomerSignImg = Estimate.TempCustomerSignImg;
            CustomerSignImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(SignatureText)));
            // The empty title marks the customer as signed through the CustomerSignBtnTitle
            // setter.
            CustomerSignBtnTitle = string.Empty;
            SignaturePopup = false;
        }
        #endregion

        #region NavigateToSingleViewImage()
        private async Task NavigateToSingleViewImage(FileData attachment)
        {
            // Ignores further taps until the navigation has returned.
            if (viewImageTaps == 0)
            {
                viewImageTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(ACNAME.IMAGES, "Open Single Image Edit");
            // The attachment is tagged with the selected estimate option's ID before it is handed
            // to the editor.
            attachment.WorkTicketID = SelectedEstimateOption.ID;
            await NavigationService.NavigateToAsync<SingleImageEditViewModel>(Tuple.Create(attachment, WorkOrderMode.View, AttachmentsForCarousel, true));
            viewImageTaps = 0;
        }
        #endregion

        #region BindPricebookItemsAttachments()
        private void BindPricebookItemsAttachments()
        {
            if (PricebookItemsAttachments?.Count > 0)
            {
                PricebookItemsAttachments?.Clear();
            }
            TicketAttachment ticketAttachment = new TicketAttachment();
            ticketAttachment.Attachments = new ObservableCollection<Models.Ticket.Attachment>();
            // Same six-per-page grouping as the image attachments, built from the whole pricebook
            // carousel. The count set at the end is the carousel total.
            for (int i = 0; i < PricebookAttachmentsForCarousel.Count; i++)
            {
                var attachment = PricebookAttachmentsForCarousel[i];
                if (ticketAttachment.Attachments?.Count < 6)
                {
                    attachment.AutomationIndex = automationIndexInsideAttachmentPricebook++;
                    ticketAttachment.Attachments.Add(attachment);
                }
                else
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachmentPricebook++;
                    PricebookItemsAttachments.Add(ticketAttachment);
                    ticketAttachment = new TicketAttachment();
                    ticketAttachment.Attachments = new ObservableCollection<Models.Ticket.Attachment>();
                    attachment.AutomationIndex = automationIndexInsideAttachmentPricebook++;
                    ticketAttachment.Attachments.Add(attachment);
                }
                if (!PricebookAttachmentsForCarousel.Any(x => x.ID == attachment.ID))
                    PricebookAttachmentsForCarousel.Add(attachment);
                if (i == PricebookAttachmentsForCarousel.Count - 1)
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachmentPricebook++;
                    PricebookItemsAttachments.Add(ticketAttachment);
                }
            }
            SlidedToPricebookItemsIndex(PricebookItemsindex);
            PricebookItemAttachmentCount = PricebookAttachmentsForCarousel?.Count ?? 0;
        }

        #endregion

        public void RemoveDownloader()
        {
            downloader = null;
        }

        #region SelectFullImage()
        public async Task SelectFullImage(Models.Ticket.Attachment attachment)
        {
            IsBusy = true;
            LoggerService.ACTrackEvent(ACNAME.SERVICE_ITEM, "Select Full Image");

            // IsBusy is already set before this guard returns on a repeated tap.
            if (selectImageTaps == 0)
            {
                selectImageTaps++;
            }
            else
            {
                return;
            }
            if (!string.IsNullOrEmpty(attachment.AttachmentPath))
            {
                try
                {
                    if (!attachment.IsDocument)//for images
                    {
                        // The position is counted among images only, so documents in the carousel
                        // do not shift the index the viewer opens at.
                        int index = PricebookAttachmentsForCarousel.Where(x => x.IsDocument == false).IndexOf(attachment);
                        var parameters2 = Tuple.Create(attachment.AttachmentPath, NavTitle, PricebookAttachmentsForCarousel, index);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(parameters2);
                    }
                    else
                    {
                        var imagePathForDocLocation = attachment.OriginalImageFilePath;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // The download keeps the stored file's base name and takes the
                            // extension from the attachment name. For example, ".../abc123.jpg"
                            // with "report.pdf" gives "abc123.pdf".
                            var originalImageFileName = Path.GetFileNameWithoutExtension(imagePathForDocLocation);
                            var docExtension = Path.GetExtension(attachment.Name);
                            var fileName = originalImageFileName + docExtension;
                            downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                            downloader.DownloadFile(imagePathForDocLocation, fileName);
                            selectImageTaps = 0;
                            // IsBusy stays true here. The download handler clears it when the file
                            // arrives.
                            return;
                        }
                        var parameters1 = Tuple.Create(imagePathForDocLocation, NavTitle);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(parameters1);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged only. Execution falls through so that the tap guard
                    // and busy flag are reset.
                    LoggerService.Info("(ServiceItemDetailViewModel)Exception while loading full screen image -> " + ex.StackTrace);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "ServiceItemViewModel >> SelectFullImage" } });
                }
            }

            selectImageTaps = 0;
            IsBusy = false;
        }
        #endregion

        #region Downloader_OnFileDownloaded()

        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // Busy is cleared first, so it is cleared even when the downloader has already been
            // removed.
            IsBusy = false;
            // After RemoveDownloader, a late download result is ignored and the handler stays
            // subscribed.
            if (downloader == null)
                return;

            if (e.FileSaved)
                DependencyService.Get<IFileUtility>().OpenDocument(e.FilePath);
            else
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");

            // The handler is unsubscribed after each result, so every download subscribes again
            // and is handled once.
            downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
        }
        #endregion
        #region SlidedToPricebookItemsIndex()
        /// <summary>
        /// Methods that gets called while slide the attachment and set the count
        /// </summary>
        /// <param name="obj"></param>
        public void SlidedToPricebookItemsIndex(object obj)
        {
            if (PricebookItemsAttachments?.Count > 0 && PricebookItemsindex >= 0)
            {
                if (PricebookItemsindex < PricebookItemsAttachments?.Count)
                {
                    PricebookItemAttachmentCount = Convert.ToInt32(PricebookItemsAttachments[PricebookItemsindex].Attachments?.Count);
                }
            }
            else
            {
                if (PricebookItemsAttachments?.Count == 0)
                    PricebookItemAttachmentCount = 0;
            }

        }
        #endregion

        #region ToggleAttachmentSaveButton()
        public void ToggleAttachmentSaveButton()
        {
            // Only ever sets the flag. Nothing here clears it.
            IsAttachmentTabDirty = true;
        }
        #endregion
    }
}
