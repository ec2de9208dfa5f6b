namespace FSMobileApp.ViewModels
{
    using EvleLio.Entity.FS.Estimate;
    using EvleLio.Utils;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using FSMobileApp.Extension;
    using FSMobileApp.Helpers;
    using FSMobileApp.Models.Ticket;
    using FSMobileApp.Validations;
    using FSMobileApp.ViewModels.Base;
    using Telerik.XamarinForms.DataControls.ListView.Commands;
    using Telerik.XamarinForms.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.PlatformConfiguration;
    using Thread = System.Threading.Thread;

    /// <summary>
    /// This class manages the Estimate Option Items
    /// </summary>
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        /// <summary>
        /// Saved estimate attachments are loaded first so their descriptions and selection can be
        /// copied onto the matching price-book attachments. item must not be null because ItemID is
        /// read before any null check. When no option is selected, CommonAttachments keeps its
        /// previous value.
        /// </summary>
        public async Task LoadPricebookItemsAttachments(WorkTicketItem item, bool IsSavedDirty)
        {
            if(this.SelectedEstimateOption != null)
            {
                List<EstimateAttachment> attachments = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == this.SelectedEstimateOption.ID);

                CommonAttachments = attachments != null ? attachments.ToAutoMap<ObservableCollection<EstimateAttachmentModel>>() : null;
            }

            List<Attachment> djangoAttachments = await Utility.GetAttachments(item.ItemID);
            if (djangoAttachments?.Count > 0)
            {
                ObservableCollection<Attachment> attachmentsFiles = Utility.ReOrderAttachment(djangoAttachments, Convert.ToString(item?.OriginalImageFilePath));

                if (attachmentsFiles?.Count > 0)
                {
                    for (int k = 0; k < attachmentsFiles.Count; k++)
                    {
                        Attachment attachment = attachmentsFiles[k];
                        attachment.AttachmentTypeID = item.ID;
                        attachment.CreatedDate = DateTime.UtcNow.ToShortDateString();

                        EstimateAttachmentModel pbAttachment = CommonAttachments?.FirstOrDefault(x =>x.PricebookAttachmentId == attachment.ID &&
                                                                                                    x.EstimateItemID == item.ID);
                        if (pbAttachment != null)
                        {
                            attachment.Description = pbAttachment.Description;
                            attachment.IsSelected = pbAttachment.IsSelected;
                        }

                        // Duplicates are matched on both ID and AttachmentTypeID. Reloading the
                        // same item does not add it twice, but the same attachment under another
                        // item is kept.
                        if (!PricebookAttachmentsForCarousel.Any(x => x.ID == attachment.ID && x.AttachmentTypeID == attachment.AttachmentTypeID))
                        {
                            this.PricebookAttachmentsForCarousel.Add(attachment);
                        }
                    }
                }
            }

            this.BindPricebookItemsAttachments();

            if (IsSavedDirty)
            {
                this.ToggleAttachmentSaveButton();
            }
            this.PresentatioTextShown();
            // The busy flag is always cleared here, even if this method did not set it.
            this.IsBusy = false;
        }

        /// <summary>
        /// This method is for binding the Item Attachments.
        /// </summary>
        private void BindPricebookItemsAttachments()
        {
            TicketAttachment ticketAttachment;
            if (this.PricebookItemsAttachments?.Count > 0)
            {
                this.PricebookItemsAttachments?.Clear();
            }
            ticketAttachment = new TicketAttachment() { Attachments = new ObservableCollection<Attachment>() };
            for (int k = 0; k < this.PricebookAttachmentsForCarousel.Count; k++)
            {
                Attachment itemAttachment = this.PricebookAttachmentsForCarousel[k];
                if (ticketAttachment.Attachments?.Count < 6)
                {
                    // The inside and outside automation index counters are fields that this method
                    // never resets, so indexes keep growing each time the pages are rebuilt.
                    itemAttachment.AutomationIndex = this.automationIndexInsideAttachmentPricebook++;
                    ticketAttachment.Attachments.Add(itemAttachment);
                }
                else
                {
                    // A page is closed only when the seventh item arrives, so the item that
                    // overflows becomes the first item of the new page.
                    ticketAttachment.AutomationIndex = this.automationIndexOutsideAttachmentPricebook++;
                    this.PricebookItemsAttachments.Add(ticketAttachment);
                    ticketAttachment = new TicketAttachment() { Attachments = new ObservableCollection<Attachment>() };
                    itemAttachment.AutomationIndex = this.automationIndexInsideAttachmentPricebook++;
                    ticketAttachment.Attachments.Add(itemAttachment);
                }
                if (!this.PricebookAttachmentsForCarousel.Any(x => x.ID == itemAttachment.ID))
                {
                    this.PricebookAttachmentsForCarousel.Add(itemAttachment);
                }

                // The current page is added only when the last item has been placed. Fourteen
                // attachments give pages of 6, 6 and 2. With no attachments no page is added, so
                // the list stays cleared and the count below is 0.
                if (k == this.PricebookAttachmentsForCarousel.Count - 1)
                {
                    ticketAttachment.AutomationIndex = this.automationIndexOutsideAttachmentPricebook++;
                    this.PricebookItemsAttachments.Add(ticketAttachment);
                }
            }
            this.SlidedToPricebookItemsIndex(this.PricebookItemsindex);
            // After binding, the count shows the total across all pages and replaces the page
            // count set just above.
            this.PricebookItemAttachmentCount = this.PricebookAttachmentsForCarousel?.Count ?? 0;
        }

        private void EditPricebookAttachment(Attachment attachment)
        {
            if (this.IsEditable)
            {
                // A tap is handled only when no other edit tap is in progress. The counter is
                // reset before the method ends.
                if (this.editAttachmentTaps == 0)
                {
                    this.editAttachmentTaps++;
                }
                else
                {
                    return;
                }
                LoggerService.ACTrackEvent(LogEvent.IMAGES, "Edit Image");
                this.EditAttachment = attachment;
                this.EditImageAttachment = null;
                this.IsAttachmentDescriptionEdit = true;
                this.PopupLongText = "";
                this.ShowTextEditPopUp = true;
                this.PopupTitle = AppResources.MBEstimateDescription;
                this.PopupLongText = attachment?.Description;
                this.editAttachmentTaps = 0;
            }
        }

        /// <summary>
        /// Deletes run one after another for the selected option, so SelectedEstimateOption must be
        /// set. The pending-deletion field list is cleared afterwards.
        /// </summary>
        private async Task DeletePricebookAttachmentsInDB(List<EstimateAttachment> attachments)
        {
            for(int i = 0; i < attachments.Count; i++)
            {
                EstimateAttachment attachemnt = attachments[i];
                await DataManager.Instance.EstimateAttachmentService.Delete(attachemnt, this.SelectedEstimateOption.ID, true);
            }
            this.deletePricebookAttachmentsInDB?.Clear();
        }

        public void RemoveDownloader()
        {
            this.downloader = null;
        }

        /// <summary>
        /// This method opens the attachments in full screen mode.
        /// </summary>
        public async Task SelectFullImage(Attachment attachment)
        {
            this.IsBusy = true;
            LoggerService.ACTrackEvent(LogEvent.SERVICE_ITEM, "Select Full Image");
            // A second tap is ignored while the first one is still opening the attachment.
            if (this.selectImageTaps == 0)
            {
                this.selectImageTaps++;
            }
            else
            {
                return;
            }
            if (!string.IsNullOrEmpty(attachment.AttachmentPath))
            {
                try
                {
                    if (attachment.IsDocument)
                    {
                        var downloadPath = attachment.OriginalImageFilePath;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            var fileName = Path.GetFileNameWithoutExtension(downloadPath);
                            var extension = Path.GetExtension(attachment.Name);
                            var nav_fileName = fileName + extension;
                            // The handler is subscribed before the download starts so that
                            // completion is not missed. downloader must be set at this point.
                            this.downloader.OnFileDownloaded += this.Downloader_OnFileDownloaded;
                            this.downloader.DownloadFile(downloadPath, nav_fileName);
                            this.selectImageTaps = 0;
                            // IsBusy is left set on this path. The download handler clears it.
                            return;
                        }
                        var nav = new Tuple<string, string>(downloadPath, this.NavTitle);
                        await this.NavigationService.NavigateToAsync<ImageWebViewModel>(nav);
                    }
                    else
                    {
                        // The index counts only non-document items, so it is a position among
                        // images rather than in the full list.
                        var index = this.PricebookAttachmentsForCarousel
                           .Where(x => x.IsDocument == false).IndexOf(attachment);

                        var nav = new Tuple<string, string, ObservableCollection<Attachment>, int>(attachment.AttachmentPath, this.NavTitle, this.PricebookAttachmentsForCarousel, index);
                        await this.NavigationService.NavigateToAsync<ImageWebViewModel>(nav);
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.Info("(ServiceItemDetailViewModel)Exception while loading full screen image -> " + ex.StackTrace);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "ServiceItemViewModel >> SelectFullImage" } });
                }
            }
            this.selectImageTaps = 0;
            this.IsBusy = false;
        }
        /// <summary>
        /// Opens the downloaded document, or reports that it could not be saved.
        /// </summary>
        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            this.IsBusy = false;
            // RemoveDownloader sets this to null, so a download that finishes after that point
            // does nothing.
            if (this.downloader == null)
            {
                return;
            }
            if (!e.FileSaved)
            {
                await this.DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
            }
            else
            {
                DependencyService.Get<IFileUtility>().OpenDocument(e.FilePath);
            }
            // The handler is unsubscribed after each download because SelectFullImage subscribes
            // again for every document.
            this.downloader.OnFileDownloaded -= this.Downloader_OnFileDownloaded;

        }

        /// <summary>
        /// Change the attachment count on slider
        /// </summary>
        public void SlidedToPricebookItemsIndex(object obj)
        {
            if (this.PricebookItemsAttachments?.Count > 0 && this.PricebookItemsindex >= 0)
            {
                if (this.PricebookItemsindex < this.PricebookItemsAttachments?.Count)
                {
                    this.PricebookItemAttachmentCount = Convert.ToInt32(this.PricebookItemsAttachments[this.PricebookItemsindex].Attachments?.Count);
                }
            }
            else if (this.PricebookItemsAttachments?.Count == 0)
            {
                this.PricebookItemAttachmentCount = 0;
            }
        }

        #region Pricebook

        /// <summary>
        /// This does not write to storage. It rebuilds CommonAttachments from the user's own images
        /// first and then from the price-book images. CommonAttachments must be non-null when
        /// either list has items.
        /// </summary>
        public ObservableCollection<EstimateAttachmentModel> SaveAttachmentsInDB()
        {
            if (this.CommonAttachments?.Count > 0)
                this.CommonAttachments?.Clear();

            if (this.AttachmentsForCarousel?.Count > 0)
            {
                foreach (var fileData in this.AttachmentsForCarousel)
                {
                    // Selection is looked up only in the first page of TicketAttachments. Files
                    // not found there are treated as unselected.
                    fileData.IsSelected = this.TicketAttachments?.FirstOrDefault()?.AttachmentFiles?.FirstOrDefault(x => x.ID == fileData.ID)?.IsSelected ?? false;
                    var common = fileData.ToAutoMap<EstimateAttachmentModel>();
                    this.CommonAttachments.Add(common);
                }
            }

            if (this.PricebookAttachmentsForCarousel?.Count > 0)
            {
                foreach (Attachment attachment in this.PricebookAttachmentsForCarousel)
                {
                    // Selection is looked up only in the first price-book page. Attachments not
                    // found there are treated as unselected.
                    attachment.IsSelected = this.PricebookItemsAttachments?.FirstOrDefault()?.Attachments?.FirstOrDefault(x => x.ID == attachment.ID)?.IsSelected ?? false;
                    var common = Utility.ConvertToEstimateAttachmentModel(attachment);
                    this.CommonAttachments.Add(common);
                }
            }

            return CommonAttachments;
        }

        /// <summary>
        /// Navigate to AddImageView
        /// </summary>
        private async Task NavigateToAddImageView()
        {
            if (this.IsEditable)
            {
                // A second tap is ignored until navigation to the add-image screen completes.
                if (this.addTaps == 0)
                {
                    this.addTaps++;
                }
                else
                {
                    return;
                }
                LoggerService.ACTrackEvent(LogEvent.IMAGES, "Open Add Image");

                // This view model is passed along so the add-image screen can report back to it.
                // The ImagesViewModel slot is null.
                var nav = new Tuple<WorkOrder, ImagesViewModel, bool, Guid?, EstimateOptionViewModel>(
                    this.ConfigurationService?.WorkOrder, null, true, this.SelectedEstimateOption?.ID, this);
                await this.NavigationService.NavigateToAsync<AddImagesViewModel>(nav);
                this.addTaps = 0;

            }
        }

        public void ToggleAttachmentSaveButton()
        {
            // Both dirty flags are set together so the save button and the attachment tab both
            // register the change.
            this.IsEditChangedDirty = true;
            this.IsAttachmentTabDirty = true;
        }
        private async Task UploadingLocalAttachmentsToServer(List<FileData> attachmentfiles)
        {
            if (attachmentfiles.Count > 0)
            {
                bool IsSuccess = false;
                if (this.IsInternetAvailable)
                {
                    // Each save call takes a single description, so files are sent in one batch
                    // per description. Three files described "Front" and two described "Back" make
                    // two calls.
                    var fileGroups = attachmentfiles.GroupBy(x => x.Description);
                    foreach (var group in fileGroups)
                    {
                        await estimateService.SaveEstimateAttachments(group.ToList(), this.SelectedEstimateOption.ID, group.Key);
                    }

                    await Task.Delay(100);
                    IsSuccess = true;
                }
                else
                {
                    // When offline, the transaction is recorded and the files are stored locally
                    // with IsOffline set. IsSuccess stays false, so the carousel is not refreshed
                    // on this path.
                    await estimateService.SaveOfflineTransactions(this.SelectedEstimateOption.ID, "SaveEstimateAttachments");
                    var list = new List<EvleLio.Entity.FS.OfflineAttachments>();
                    foreach (var item in attachmentfiles.GroupBy(x => x.Description))
                    {
                        List<EvleLio.Entity.FS.OfflineAttachments> offline = item.ToList().ToAutoMap<List<EvleLio.Entity.FS.OfflineAttachments>>();
                        offline?.ForEach(x =>
                        {
                            // WorkTicketID is given the estimate option ID as well as
                            // EstimateOptionID.
                            x.WorkTicketID = this.SelectedEstimateOption.ID;
                            x.EstimateOptionID = this.SelectedEstimateOption.ID;
                            x.Description = item.Key;
                            x.IsOffline = true;
                        });

                        list.AddRange(offline);
                    }
                    await DataManager.Instance.OfflineAttachmentsService.Save(list);
                }

                if (IsSuccess)
                {
                    // Only non-price-book attachments are reloaded from the local store. They are
                    // mapped through the model to FileData so they can replace the carousel
                    // contents.
                    var savedAttachments =
                        await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == this.SelectedEstimateOption.ID && !x.IsPriceBook);
                    var response = savedAttachments.ToAutoMap<List<EstimateAttachmentModel>>().ToAutoMap<List<FileData>>();

                    if (response?.Count > 0)
                    {
                        var uploaded = response?.Select(grp => grp.ID).ToList();
                        string idsResult = string.Join("", uploaded);
                        // Any reloaded attachment that attachmentsExistsOnServer marks as deleted
                        // is removed, so it does not reappear in the carousel.
                        if (attachmentsExistsOnServer.Exists(x => x.IsDeleted && idsResult.Contains(Convert.ToString(x.ID))))
                        {
                            var attachmentToDelete = attachmentsExistsOnServer.Where(x => x.IsDeleted && idsResult.Contains(Convert.ToString(x.ID))).Select(grp => grp.ID).ToList();
                            string deletedIDs = string.Join("", attachmentToDelete);
                            response.RemoveAll(x => deletedIDs.Contains(Convert.ToString(x.ID)));
                        }

                        // This must run before AttachmentsForCarousel is replaced. It reads the
                        // old carousel to carry each file's selection over to the reloaded
                        // records.
                        await UpdateSelectedAttachments(response);
                        if (this.AttachmentsForCarousel?.Count > 0)
                            this.AttachmentsForCarousel.Clear();
                        this.AttachmentsForCarousel = response.ToObservableCollection();
                        if (this.AttachmentsForCarousel?.Count > 0)
                        {
                            BindImagesAttachment(this.AttachmentsForCarousel);
                        }

                        attachmentsNotExistsOnServer?.Clear();
                    }
                }
            }
        }

        private async Task UpdateSelectedAttachments(List<FileData> fileDatas)
        {
            foreach (var attachment in this.AttachmentsForCarousel)
            {
                // Saved records are matched by file name, and the first match wins. The copied
                // selection is also persisted for that record.
                var savedAttachments = fileDatas.FirstOrDefault(y => y.FileName == attachment.FileName);
                if (savedAttachments != null)
                {
                    savedAttachments.IsSelected = attachment.IsSelected;
                   await DataManager.Instance.EstimateAttachmentService.UpdateIsSelected(savedAttachments.IsSelected, savedAttachments.FileName, savedAttachments.ID);
                }
               
            }
        }

        #endregion

        #region close

        private string totalSavings;

        public string TotalSavings
        {
            get { return this.totalSavings; }
            set
            {
                this.totalSavings = value;
                this.RaisePropertyChanged(() => this.TotalSavings);
            }
        }

        private double totalAmount;

        public double TotalAmount
        {
            get { return this.totalAmount; }

            set
            {
                this.totalAmount = value;
                this.RaisePropertyChanged(() => this.TotalAmount);
            }
        }

        private ImageSource techSignImage;

        public ImageSource TechSignImage
        {
            get
            {
                return this.techSignImage;
            }

            set
            {
                this.techSignImage = value;
                this.RaisePropertyChanged(() => this.TechSignImage);
            }
        }

        /// <summary>
        /// Customer signature image
        /// </summary>
        private ImageSource customerSignImage;

        /// <summary>
        /// Gets or sets the CustomerSignImage
        /// </summary>
        public ImageSource CustomerSignImage
        {
            get
            {
                return this.customerSignImage;
            }

            set
            {
                this.customerSignImage = value;
                this.RaisePropertyChanged(() => this.CustomerSignImage);
            }
        }

        private bool isWarrantyTermsExist;

        /// <summary>
        /// Gets or sets IsWarrantyTermsExist
        /// </summary>
        public bool IsWarrantyTermsExist
        {
            get { return this.isWarrantyTermsExist; }
            set
            {
                this.isWarrantyTermsExist = value;
                this.RaisePropertyChanged(() => this.IsWarrantyTermsExist);
            }
        }

        /// <summary>
        /// customer Sign
        /// </summary>
        private ValidatableObject<string> _CustSignature = new ValidatableObject<string>();

        /// <summary>
        /// Gets or sets the CustSignature
        /// </summary>
        public ValidatableObject<string> CustSignature
        {
            get
            {
                return this._CustSignature;
            }

            set
            {
                this._CustSignature = value;
                this.RaisePropertyChanged(() => this.CustSignature);
            }
        }

        /// <summary>
        /// Gets or sets CustomerSignBtnTitle
        /// </summary>
        private string customerSignBtnTitle;

        /// <summary>
        /// Gets or sets the CustomerSignBtnTitle
        /// </summary>
        public string CustomerSignBtnTitle
        {
            get
            {
                return this.customerSignBtnTitle;
            }

            set
            {
                this.customerSignBtnTitle = value;
                // An empty title sets the signature value to the click prompt. Any other title
                // sets it to an empty string.
                this.CustSignature.Value = string.IsNullOrEmpty(this.customerSignBtnTitle) ? AppResources.MBSignatureClickTitle : "";
                this.RaisePropertyChanged(() => this.CustomerSignBtnTitle);
            }
        }

        private bool signaturePopup;

        /// <summary>
        /// Gets or sets signaturePopup
        /// </summary>
        public bool SignaturePopup
        {
            get { return this.signaturePopup; }
            set
            {
                this.signaturePopup = value;
                this.RaisePropertyChanged(() => this.SignaturePopup);
            }
        }

        private bool isCustomer;

        /// <summary>
        /// Gets or sets a value indicating whether IsCustomer
        /// </summary>
        public bool IsCustomer
        {
            get { return this.isCustomer; }
            set
            {
                this.isCustomer = value;
                this.RaisePropertyChanged(() => this.IsCustomer);
            }
        }

        private string signatureText;

        /// <summary>
        /// Gets or sets the SignatureText
        /// </summary>
        public string SignatureText
        {
            get { return this.signatureText; }
            set
            {
                this.signatureText = value;
                this.RaisePropertyChanged(() => this.SignatureText);
            }
        }

        private Func<Task<string>> signatureFunc;

        public Func<Task<string>> SignatureFunc
        {
            get
            {
                // When no function is set, an empty string is returned, so callers never get a
                // null delegate.
                return this.signatureFunc ?? (async () => await Task.Run(() => string.Empty));
            }

            set
            {
                this.signatureFunc = value;
                this.RaisePropertyChanged(() => this.SignatureFunc);
            }
        }

        /// <summary>
        /// These expression-bodied properties create a new Command on every read.
        /// </summary>
        public ICommand TaxLabelCommand => new Command(async () => await this.TaxLabelClicked());

        public ICommand DiscountSelectionCommand => new Command(() => this.DiscountClicked());

        public ICommand TotalPaidCommand => new Command(async () => await this.TotalPaidClicked());

        public ICommand WarrantyCommand => new Command(() => this.WarrantyClicked());

        public ICommand CustomerSignaturePopUpCommand => new Command(() => this.CustomerSignatureClicked());

        public ICommand SignatureCancelPopupCommand => new Command(() => this.SignatureCancelPopupClicked());

        public ICommand SignatureAcceptPopupCommand => new Command(() => this.SignatureAcceptPopupClicked());

        public ICommand ClearSignatureCommand => new Command(() => this.ClearSignatureClicked());

        public ICommand PayCommand => new Command(() => this.PayClicked());

        #endregion
    }
}
