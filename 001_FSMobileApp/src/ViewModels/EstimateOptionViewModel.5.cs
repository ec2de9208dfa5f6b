using AutoMapper;
using FSMobileApp.AppConstants;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Pricebook;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Estimate;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.ViewModels.Booking;
using FSMobileApp.ViewModels.Carousel;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.ViewModels
{
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        #region Properties  
        public bool IsAttachmentPresentTextVisible
        {
            get => isAttachmentPresentTextVisible;
            set
            {
                isAttachmentPresentTextVisible = value;
                RaisePropertyChanged(() => IsAttachmentPresentTextVisible);
            }
        }
        public bool IsPricebookPresentTextVisible
        {
            get => isPricebookPresentTextVisible;
            set
            {
                isPricebookPresentTextVisible = value;
                RaisePropertyChanged(() => IsPricebookPresentTextVisible);
            }
        }

        public ObservableCollection<TicketAttachment> TicketAttachments { get => mockAttachments; set { mockAttachments = value; RaisePropertyChanged(() => TicketAttachments); } }
        public int AttachmentCount
        {
            get => attachmentCount; set
            {
                attachmentCount = value;
                RaisePropertyChanged(() => AttachmentCount);
            }
        }
        public int Index
        {
            get => index;
            set
            {
                if (value == index) return;
                index = value;
                RaisePropertyChanged(() => Index);
            }
        }
        public ObservableCollection<FileData> AttachmentsForCarousel
        {
            get => attachmentsForCarousel;
            set
            {
                attachmentsForCarousel = value;
                RaisePropertyChanged(() => AttachmentsForCarousel);
            }
        }

        public ObservableCollection<TicketAttachment> PricebookItemsAttachments
        {
            get => pricebookItemsAttachments;
            set
            {
                pricebookItemsAttachments = value;
                RaisePropertyChanged(() => PricebookItemsAttachments);
            }
        }
        public int PricebookItemAttachmentCount
        {
            get => pricebookItemAttachmentCount;
            set
            {
                pricebookItemAttachmentCount = value;
                RaisePropertyChanged(() => PricebookItemAttachmentCount);
            }
        }
        public int PricebookItemsindex
        {
            get => pricebookItemsindex;
            set
            {
                if (value == pricebookItemsindex) return;
                pricebookItemsindex = value;
                RaisePropertyChanged(() => PricebookItemsindex);
            }
        }
        public ObservableCollection<Models.Ticket.Attachment> PricebookAttachmentsForCarousel
        {
            get => pricebookAttachmentsForCarousel;
            set
            {
                pricebookAttachmentsForCarousel = value;
                RaisePropertyChanged(() => PricebookAttachmentsForCarousel);
            }
        }
        public Models.Ticket.Attachment EditAttachment
        {
            get => editAttachment;
            set
            {
                editAttachment = value;
                RaisePropertyChanged(() => EditAttachment);
            }
        }
        public FileData EditImageAttachment
        {
            get => editImageAttachment;
            set
            {
                editImageAttachment = value;
                RaisePropertyChanged(() => EditImageAttachment);
            }
        }

        public ObservableCollection<EstimateAttachmentModel> CommonAttachments
        {
            get => commonAttachments;
            set
            {
                commonAttachments = value;
                RaisePropertyChanged(() => CommonAttachments);
            }
        }
        #endregion
        #region DeleteCommand  
        public async Task Delete(object itemToDelete)
        {
            LoggerService.ACTrackEvent(PageNameAttribute.EstimateOption_View, "Delete", null);
            ShowMatPopup = false;
            IsBusy = true;
            await Task.Delay(500);
            if (itemToDelete is MaterialsRequired)
            {
                var material = itemToDelete as MaterialsRequired;
                var materialToRemoveIndex = MaterialRequiredList?.IndexOf(arg => arg.ID == material.ID);
                int index = Convert.ToInt32(materialToRemoveIndex);
                // A negative index means no match, so nothing is removed.
                if (index >= 0)
                {
                    MaterialRequiredList?.RemoveAt(index);
                }
                int lineCounter = 0;
                // LineCounter is renumbered from 1 before duplicates are dropped. Ordering by it
                // keeps the first occurrence of each ID in its list position.
                MaterialRequiredList?.ForEach(obj => { obj.LineCounter = ++lineCounter; });
                MatItemsCount = MaterialRequiredList == null ? 0 : MaterialRequiredList.Count;
                MaterialRequiredList = MaterialRequiredList?.DistinctBy(x => x.ID).ToObservableCollection();
                MaterialRequiredList = MaterialRequiredList?.OrderBy(x => x.LineCounter).ToObservableCollection();
                MaterialRequiredList = MaterialRequiredList;
                // Recounted after duplicates by ID are dropped.
                MatItemsCount = MaterialRequiredList?.Count ?? 0;
            }
            IsBusy = false;
        }
        #endregion 
        #region CancelDeleteCommand  
        public void CancelDeletePopup()
        {
            LoggerService.ACTrackEvent(PageNameAttribute.MATERIALS_REQUIRED, "Cancel delete popup", null);
            ShowMatPopup = false;
        }
        #endregion
        #region first material select
        private async Task NavigateToMaterialSelector()
        {
            // The counter ignores further taps until navigation returns, and is reset afterwards.
            // The same guard pattern is used for view, edit and delete.
            if (materialSelectorTaps == 0) materialSelectorTaps++;
            else return;
            LoggerService.ACTrackEvent(PageNameAttribute.EstimateOption_View, "Open Material Item Selector", null);
            if (IsEditable)
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                await NavigationService.NavigateToAsync<SubCategorySelectorViewModel>(this, false);
            }
            materialSelectorTaps = 0;
        }
        #endregion
        #region commands
        public ICommand AddImagesCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateToAddImageView();
                });
            }
        }

        public ICommand DeleteAttachmentCommand
        {
            get
            {
                return new Command<Models.Ticket.FileData>(async (attachment) =>
                {
                    await DeleteImage(attachment);
                });
            }
        }
        public ICommand EditAttachmentCommand
        {
            get
            {
                return new Command<Models.Ticket.FileData>(async (attachment) =>
                {
                    await EditImage(attachment);
                });
            }
        }
        public ICommand ExpandImageAttachmentCommand
        {
            get
            {
                return new Command<Models.Ticket.FileData>(async (attachment) =>
                {
                    await NavigateToSingleViewImage(attachment);
                });
            }
        }
        public ICommand SelectFullImageCommand
        {
            get
            {
                return new Command<Models.Ticket.Attachment>(async (attachment) =>
                {
                    await SelectFullImage(attachment);
                });
            }
        }

        public ICommand EditPricebookAttachmentCommand
        {
            get
            {
                return new Command<Models.Ticket.Attachment>((attachment) =>
                {
                    EditPricebookAttachment(attachment);
                });
            }
        }
        #endregion

        #region Page execution lifecycle
        public void SubscribeMessageCenterForAttachments()
        {
            downloader = DependencyService.Get<IDownloader>();
            InitializeAttachmentProperties();
        }

        private void PresentatioTextShown()
        {
            // AttachmentCount may be either the total or the current page's count, depending on
            // the last bind or swipe. Both texts are shown only while the option is editable.
            IsAttachmentPresentTextVisible = IsEditable && AttachmentCount > 0;
            IsPricebookPresentTextVisible = IsEditable && PricebookItemAttachmentCount > 0;
        }
        #endregion
        #region Attachment related methods
        private void InitializeAttachmentProperties()
        {
            // The old collections are emptied before being replaced, so anything still holding a
            // previous instance sees it empty.
            TicketAttachments?.Clear();
            TicketAttachments = new ObservableCollection<TicketAttachment>();
            AttachmentsForCarousel?.Clear();
            AttachmentsForCarousel = new ObservableCollection<FileData>();
            PricebookItemsAttachments?.Clear();
            PricebookItemsAttachments = new ObservableCollection<TicketAttachment>();
            PricebookAttachmentsForCarousel?.Clear();
            PricebookAttachmentsForCarousel = new ObservableCollection<Models.Ticket.Attachment>();
            CommonAttachments = new ObservableCollection<EstimateAttachmentModel>();
        }

        public async Task AttachmentsInitialize()
        {
            await GetAttachments();
            PresentatioTextShown();
        }
        private async Task GetAttachments()
        {
            if (SelectedEstimateOption != null)
            {
                var attachments = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == SelectedEstimateOption.ID, 1);
                // A null result sets CommonAttachments to null. The load below then leaves the
                // displayed pages unchanged.
                CommonAttachments = attachments != null ? attachments.ToAutoMap<ObservableCollection<EstimateAttachmentModel>>() : null;
            }
            LoadEstimateAttachmentsFromDB();
        }

        public void LoadEstimateAttachmentsFromDB()
        {
            // With no attachments at all, the pages and AttachmentCount are left as they were.
            // Only a list holding pricebook items alone resets the count to 0.
            if (CommonAttachments?.Count > 0)
            {
                var imageAttachments = CommonAttachments.Where(x => !x.IsPricebook).ToList();
                if (imageAttachments?.Count > 0)
                {
                    var imageAttachmentData = imageAttachments.ToAutoMap<ObservableCollection<FileData>>();
                    if (imageAttachmentData?.Count > 0)
                        BindImagesAttachment(imageAttachmentData);
                }
                else
                    AttachmentCount = 0;
            }
        }

        public void AddNewImageAttachments(Tuple<ObservableCollection<FileData>, string> dataTuples)
        {
            // Item1 holds the new files and Item2 is one description applied to all of them.
            if (dataTuples?.Item1?.Count > 0)
            {
                var currentAttachments = new ObservableCollection<FileData>(AttachmentsForCarousel);
                foreach (var fileData in dataTuples.Item1)
                {
                    fileData.ID = Guid.NewGuid();
                    // New files are flagged offline and tracked as not yet on the server. They
                    // need SelectedEstimateOption to be set.
                    fileData.IsOffline = true;
                    fileData.Description = dataTuples.Item2;
                    fileData.FilePath = fileData.StorageLocation;
                    // A short date string in the current culture, built from UTC time.
                    fileData.CreatedDate = DateTime.UtcNow.ToShortDateString();
                    fileData.DateTime = DateTime.UtcNow;
                    fileData.EstimateOptionID = SelectedEstimateOption.ID;
                    if (!attachmentsNotExistsOnServer.Exists(x => x.ID == fileData.ID))
                    {
                        attachmentsNotExistsOnServer.Add(fileData);
                    }
                    currentAttachments.Add(fileData);
                }
                BindImagesAttachment(currentAttachments);
                ToggleAttachmentSaveButton();
                PresentatioTextShown();
            }
            // Reset even when no file was added.
            addAttachment = 0;
        }

        private void BindImagesAttachment(ObservableCollection<FileData> fileDatas)
        {
            if (TicketAttachments?.Count > 0)
            {
                TicketAttachments?.Clear();
            }
            var ticketAttachment = new TicketAttachment
            {
                AttachmentFiles = new ObservableCollection<FileData>()
            };
            // Files are packed into pages of six in list order, so 14 files give pages of 6, 6 and
            // 2. An empty list adds no page and leaves TicketAttachments empty.
            for (int i = 0; i < fileDatas.Count; i++)
            {
                FileData fileData = fileDatas[i];
                if (ticketAttachment.AttachmentFiles?.Count < 6)
                {
                    // Both automation counters keep growing across rebinds and are never reset
                    // here, so indexes stay unique after deletes and re-adds.
                    fileData.AutomationIndex = automationIndexInsideAttachment++;
                    ticketAttachment.AttachmentFiles.Add(fileData);
                }
                else
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachment++;
                    // TicketAttachments must already exist (see InitializeAttachmentProperties);
                    // only the Clear above is null-guarded.
                    TicketAttachments.Add(ticketAttachment);
                    ticketAttachment = new TicketAttachment { AttachmentFiles = new ObservableCollection<FileData>() };
                    fileData.AutomationIndex = automationIndexInsideAttachment++;
                    ticketAttachment.AttachmentFiles.Add(fileData);
                }
                // The carousel only grows here. When called with AttachmentsForCarousel itself,
                // every ID is already present, so nothing is added while it is being indexed.
                if (!AttachmentsForCarousel.Any(x => x.ID == fileData.ID))
                {
                    AttachmentsForCarousel.Add(fileData);
                }
                if (i == fileDatas.Count - 1)
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachment++;
                    TicketAttachments.Add(ticketAttachment);
                }
            }
            // SlidedToIndex sets the count for the current page. The next line replaces it with
            // the total, so right after binding AttachmentCount is the total. After a swipe it is
            // the page count.
            SlidedToIndex(Index);
            AttachmentCount = AttachmentsForCarousel?.Count ?? 0;
        }

        /// <summary>
        /// obj is not used; the page comes from Index. If pages exist but Index is out of range,
        /// AttachmentCount keeps its value.
        /// </summary>
        public void SlidedToIndex(object obj)
        {
            if (TicketAttachments?.Count > 0 && Index >= 0 && Index < TicketAttachments?.Count)
            {
                AttachmentCount = Convert.ToInt32(TicketAttachments[Index].AttachmentFiles?.Count);
            }
            else if (TicketAttachments?.Count == 0)
            {
                AttachmentCount = 0;
            }
        }

        private async Task NavigateToSingleViewImage(FileData attachment)
        {
            if (viewImageTaps == 0) viewImageTaps++;
            else return;
            LoggerService.ACTrackEvent(PageNameAttribute.IMAGES, "Open Single Image Edit", null);
            // The single-image view reads the owner from WorkTicketID, so the estimate option ID
            // is passed in that field.
            attachment.WorkTicketID = SelectedEstimateOption.ID;
            await NavigationService.NavigateToAsync<SingleImageEditViewModel>(
                new Tuple<FileData, WorkOrderMode, ObservableCollection<FileData>, bool>
                     (attachment, WorkOrderMode.View, AttachmentsForCarousel, true), isModalAnimationEnable: false);
            viewImageTaps = 0;
        }

        private async Task EditImage(FileData attachment)
        {
            if (IsEditable)
            {
                if (editAttachmentTaps == 0) editAttachmentTaps++;
                else return;
                LoggerService.ACTrackEvent(PageNameAttribute.IMAGES, "Edit Image", null);
                EditImageAttachment = attachment;
                // Clearing EditAttachment makes DescriptionEdited take the image branch.
                EditAttachment = null;
                IsAttachmentDescriptionEdit = true;
                PopupLongText = "";
                ShowTextEditPopUp = true;
                PopupTitle = AppResources.MBEstimateDescription;
                PopupLongText = attachment?.Description;
                editAttachmentTaps = 0;
            }
        }

        public async void DescriptionEdited(string description)
        {
            if (EditAttachment != null)
            {
                // Pricebook attachments are changed in memory only here.
                EditAttachment.Description = description;
            }
            else if (EditImageAttachment != null)
            {
                // Keeps the old description before overwriting it, so a failed server update can
                // put it back.
                AttachmentDescription = EditImageAttachment.Description;
                EditImageAttachment.Description = description;
                // This only queues the file; sending happens in UpdateAttachmentChangesToServer.
                await UpdateAttachment(EditImageAttachment);
            }
            ToggleAttachmentSaveButton();
        }
        /// <summary>
        /// Pushes queued description edits and deletions one file at a time. Online, a null reply
        /// from the server stops the loop. The list is then left uncleared, and this file and the
        /// rest get no local update.
        /// </summary>
        private async Task UpdateAttachmentChangesToServer(List<FileData> attachments)
        {
            for (int i = 0; i < attachments.Count; i++)
            {
                FileData Attachment = attachments[i];
                if (IsInternetAvailable)
                {
                    var attach = await estimateService.UpdateEstimateAttachmentsAsync(Attachment);
                    if (attach == null)
                    {
                        IsBusy = false;
                        // Restores the description saved by DescriptionEdited. Only one old value
                        // is kept, so this matches the most recent edit.
                        Attachment.Description = AttachmentDescription;

                        await DialogService.ShowAlertAsync(AppResources.DescriptionUpdateFailAlert, "", AppResources.OkButtonTitle);
                        return;
                    }
                }
                else
                {
                    // Offline, the change is queued under the estimate option ID in the
                    // WorkTicketID field.
                    var offlineAttachment = Attachment.ToAutoMap<OfflineAttachments>();
                    offlineAttachment.WorkTicketID = SelectedEstimateOption.ID;
                    await DataManager.Instance.OfflineAttachmentsService.Save(new List<OfflineAttachments>() { offlineAttachment });
                    if (Attachment.IsDeleted)
                        await DataManager.Instance.OfflineAttachmentsService.DeleteAttachment(offlineAttachment.WorkTicketID, offlineAttachment.ID);
                }
                // The local record is updated whether the change went to the server or into the
                // offline queue. Deleted files are then removed locally.
                var commonEstimateAttachment = Attachment.ToAutoMap<EstimateAttachmentModel>();
                var dbAttachment = commonEstimateAttachment.ToAutoMap<EstimateAttachment>();
                await DataManager.Instance.EstimateAttachmentService.UpdateEstimateDescription(dbAttachment, SelectedEstimateOption.ID);
                if (Attachment.IsDeleted)
                    await DataManager.Instance.EstimateAttachmentService.Delete(dbAttachment, SelectedEstimateOption.ID, true);
            }
            // Cleared only after every file has been handled.
            attachmentsExistsOnServer?.Clear();
        }

        private async Task UpdateAttachment(FileData fileData)
        {
            // A file is queued once per ID, and only if it is already in the local database. New
            // files added this session are never found, so they never enter this list.
            if (!attachmentsExistsOnServer.Exists(x => x.ID == fileData.ID))
            {
                var fetchedFileDataFromDB = await DataManager.Instance.EstimateAttachmentService.Get(x => x.ID == fileData.ID, 1);
                if (fetchedFileDataFromDB != null)
                {
                    attachmentsExistsOnServer.Add(fileData);
                }
            }
        }
        private async Task DeleteImage(FileData fileData)
        {
            if (IsEditable)
            {
                if (deleteAttachmentTaps == 0) deleteAttachmentTaps++;
                else return;
                LoggerService.ACTrackEvent(PageNameAttribute.IMAGES, "Delete Image", null);
                // The tap guard must be reset on this early exit, or later deletes would be
                // ignored.
                if (fileData == null)
                {
                    deleteAttachmentTaps = 0;
                    return;
                }
                var result = await DialogService.ShowOptionsAlertAsync(AppResources.DeleteImageMsg, AppResources.DeleteImageTitle, AppResources.DeleteLabel, AppResources.CancelNavTitle);
                if (result)
                {
                    IsBusy = true;
                    if (AttachmentsForCarousel?.Count > 0)
                    {
                        AttachmentsForCarousel.Remove(fileData);
                    }
                    TicketAttachments.ForEach(x =>
                    {
                        x?.AttachmentFiles?.Remove(fileData);
                    });
                    AttachmentCount = AttachmentsForCarousel?.Count ?? 0;
                    // Marked deleted before queuing so the later server and database pass removes
                    // it.
                    fileData.IsDeleted = true;
                    if (attachmentsNotExistsOnServer.Exists(x => x.ID == fileData.ID))
                    {
                        attachmentsNotExistsOnServer.Remove(fileData);
                    }
                    // Queues the deletion only if the file is in the local database. A file that
                    // exists only in memory is just dropped.
                    await UpdateAttachment(fileData);
                    // Rebuilding from the carousel re-packs the pages into sixes. For example, 7
                    // files on pages of 6 and 1 become a single page of 6 after one delete.
                    BindImagesAttachment(AttachmentsForCarousel);
                    ToggleAttachmentSaveButton();
                    PresentatioTextShown();
                    IsBusy = false;
                }
                deleteAttachmentTaps = 0;
            }
        }
        #endregion
    }
}
