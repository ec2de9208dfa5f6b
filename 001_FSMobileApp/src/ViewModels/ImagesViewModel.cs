/*
 * Lists the images attached to a work ticket as carousel pages of up to nine and lets the user
 * view, edit, add and delete them. Initialize takes the ticket id and mode from a WorkOrder and
 * loads the ticket and its payment details from the local store. LoadAttachments then adds offline
 * attachments when there is no connection, keeps only image files, and builds both the pages and a
 * flat list for the single-image screen. UpdateFiles messages from the edit screen, the sync
 * service and the add-image screen rerun Initialize. Each command uses a tap counter to block
 * reentry while navigation or dialogs are awaited.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Extension;
using EvleLio.Utils;
using EvleLio.Entity.FS;
using EvleLio.Extension;
using System.Linq;
using FSMobileApp.Services.WorkTicketAttachments;
using FSMobileApp.Services.Ticket;
using Microsoft.AppCenter.Crashes;
namespace FSMobileApp.ViewModels
{
    public class ImagesViewModel : ViewModelBase
    {
        #region instances
        /// <summary>
        /// Tap counters act as reentry guards for the commands: 0 means free, and a command runs
        /// only after raising its counter to 1, then resets it when done or when it bails out.
        /// </summary>
        private int backTaps;
        private int addTaps;
        private int editTaps;
        private int viewImageTaps;
        private int deleteTaps;
        public ITicketService ticketService;
        private int selectedSliderIndex = 0;
        private readonly IWorkTicketAttachmentService workTicketAttachmentService;
        #endregion

        #region data

        /// <summary>
        /// Backs TicketAttachments, the carousel pages, each holding up to nine images.
        /// </summary>
        private ObservableCollection<TicketAttachment> mockAttachments;
        public ObservableCollection<TicketAttachment> TicketAttachments
        {
            get { return mockAttachments; }
            set
            {
                mockAttachments = value;
                RaisePropertyChanged(() => TicketAttachments);
            }
        }
        /// <summary>
        /// Flat list of every displayed image in load order, passed to the single-image screen.
        /// </summary>
        private ObservableCollection<FileData> attachmentsForCarousel;
        public ObservableCollection<FileData> AttachmentsForCarousel
        {
            get { return attachmentsForCarousel; }
            set
            {
                attachmentsForCarousel = value;
                RaisePropertyChanged(() => AttachmentsForCarousel);
            }
        }
        private double collectionHeight;
        public double CollectionHeight
        {
            get { return collectionHeight; }
            set
            {
                collectionHeight = value;
                RaisePropertyChanged(() => CollectionHeight);
            }
        }

        private int count;
        public int AttachmentsCount
        {
            get { return count; }
            set
            {
                count = value;
                OnPropertyChanged("AttachmentsCount");
            }
        }
        private int index;
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                // Equal values are ignored, so setting the same page raises no change
                // notification.
                if (value == index) return;
                index = value;
                RaisePropertyChanged(() => Index);

            }
        }
        private WorkTicket workTicket;

        public WorkTicket WorkTicket
        {
            get { return workTicket; }
            set
            {
                workTicket = value;
                RaisePropertyChanged(() => WorkTicket);
            }
        }
        private Ticket workOrderData;
        public Ticket WorkOrderData
        {
            get { return workOrderData; }
            set
            {
                workOrderData = value;
                RaisePropertyChanged(() => WorkOrderData);
            }
        }
        private Guid ticketID;
        public Guid TicketID
        {
            get { return ticketID; }
            set
            {
                ticketID = value;
                RaisePropertyChanged(() => TicketID);
            }
        }

        private WorkOrderMode mode;
        public WorkOrderMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }
        private bool iseditable;

        public bool IsEditable
        {
            get { return iseditable; }
            set
            {
                iseditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        #endregion

        #region commands
        public ICommand BackPressed => new Command(async () => await BackToWorkOrderDetails());
        public ICommand AddImagesCommand => new Command(async () => await NavigateToAddImageView());
        public ICommand DeleteCommand => new Command<FileData>(async (FileData attachment) => await DeleteImage(attachment));
        public ICommand EditCommand => new Command<FileData>(async (FileData attachment) => await EditImage(attachment));
        public ICommand ExpandImageCommand => new Command<FileData>(async (FileData attachment) => await NavigateToSingleViewImage(attachment));
        /// <summary>
        /// Assigned once in the constructor; it ignores its parameter and recomputes the count from
        /// Index.
        /// </summary>
        public ICommand SlideViewCommand { get; set; }

        #endregion

        #region constructor

        public ImagesViewModel(IWorkTicketAttachmentService workAttachmentService, ITicketService ticket)
        {
            ticketService = ticket;
            this.workTicketAttachmentService = workAttachmentService;
            SlideViewCommand = new Command(SlidedToIndex);
            // Adding stays blocked until Initialize finishes and resets addTaps to 0.
            addTaps = 1;
            // Unsubscribing this instance first keeps it to a single handler per sender type;
            // edits from the single-image screen and updates from the sync service both reload
            // everything through Initialize.
            MessagingCenter.Unsubscribe<SingleImageEditViewModel, WorkOrder>(this, "UpdateFiles");
            MessagingCenter.Subscribe<SingleImageEditViewModel, WorkOrder>(this, "UpdateFiles", async (sender, arg) =>
            {
                await Initialize(arg);
            });

            MessagingCenter.Unsubscribe<Services.SyncService.SyncService, WorkOrder>(this, "UpdateFiles");

            MessagingCenter.Subscribe<Services.SyncService.SyncService, WorkOrder>(this, "UpdateFiles", async (sender, arg) =>
            {
                await Initialize(arg);
            });
        }
        #endregion

        #region methods
        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;
            // Without a WorkOrder the previous TicketID and Mode are reused; only Edit mode allows
            // adding, editing and deleting.
            if (navigationData is WorkOrder workOrder)
            {
                TicketID = workOrder.TicketID;
                Mode = workOrder.WorkOrderMode;
                IsEditable = Mode == WorkOrderMode.Edit;
            }
            //Getting workticket data to get all attachments to display
            WorkTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(TicketID);
            // If no ticket is found, WorkOrderData keeps its earlier value (null on first load),
            // so NavSubTitle may end up null.
            if (WorkTicket != null)
            {
                WorkOrderData = WorkTicket.ToAutoMap<Ticket>();
                if (WorkOrderData.Payment != null)
                {
                    var paidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == WorkOrderData.Payment.ID);
                    // Paid details are replaced only when at least one row exists for the payment.
                    if (paidDetails.Count > 0)
                    {
                        WorkOrderData.Payment.PaidDetails = paidDetails.ToAutoMap<List<Models.Ticket.PaidDetail>>().ToObservableCollection();
                    }
                }
            }
            NavSubTitle = WorkOrderData?.TicketNumber;
            await LoadAttachments();
            // Counters are cleared only after loading, which for addTaps is what first enables
            // adding; backTaps is not reset here.
            addTaps = editTaps = viewImageTaps = deleteTaps = 0;
            IsBusy = false;
            await base.Initialize(navigationData);
        }
        /// <summary>
        /// Passing no id leaves it as Guid.Empty, which reloads for the current TicketID.
        /// </summary>
        public async Task LoadAttachments(Guid ticketId = new Guid())
        {
            AttachmentsForCarousel = new ObservableCollection<FileData>();
            if (ticketId != Guid.Empty)
            {
                TicketID = ticketId;
            }
            //Getting data of editable and non editable attachment from DB
            var dbAttachments = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByTicketID(TicketID);
            var offlineAttachments = await DataManager.Instance.OfflineAttachmentsService.GetOfflineAttachments(TicketID);
            // With a connection the locally held offline copies for the ticket are deleted and not
            // shown; without one they are appended to the database list so pending images still
            // appear.
            if (offlineAttachments?.Count > 0)
            {
                if (IsInternetAvailable)
                {
                    await DataManager.Instance.OfflineAttachmentsService.DeleteAttachmentsOfWorkTicket(TicketID);
                }
                else
                {
                    dbAttachments.AddRange(offlineAttachments);
                }
            }
            // Only these extensions count as images; the check is case-insensitive on the file
            // name, and a null name becomes an empty string that matches none.
            var extensionList = new List<string> { ".jpeg", ".jpg", ".png", ".gif", ".tiff", ".bmp" };
            //Making only images to display
            List<WorkOrderAttachmentLite> downloadedImages = new List<WorkOrderAttachmentLite>();
            if (dbAttachments?.Count > 0)
            {
                downloadedImages = dbAttachments.Where(x => extensionList.Any(ext => Convert.ToString(x.FileName).ToLower().EndsWith(ext))).ToList();
            }
            if (downloadedImages?.Count > 0)
            {
                int count = 0;
                int auto_increment = 0;
                TicketAttachment ticketAttachment = new TicketAttachment() { AttachmentFiles = new ObservableCollection<FileData>() };
                TicketAttachments = new ObservableCollection<TicketAttachment>();
                // Images are split into pages of nine: with 20 images, files get AutomationIndex 0
                // to 19, and pages 0, 1 and 2 hold 9, 9 and 2 files.
                for (int i = 0; i < downloadedImages.Count; i++)
                {
                    FileData attachment = downloadedImages[i].ToAutoMap<FileData>();
                    if (ticketAttachment.AttachmentFiles?.Count < 9)
                    {
                        attachment.AutomationIndex = count++;
                        ticketAttachment.AttachmentFiles.Add(attachment);
                    }
                    else
                    {
                        // A full page is stored only when the tenth file arrives, and that file
                        // then starts the next page.
                        ticketAttachment.AutomationIndex = auto_increment++;
                        TicketAttachments.Add(ticketAttachment);
                        ticketAttachment = new TicketAttachment() { AttachmentFiles = new ObservableCollection<FileData>() };
                        attachment.AutomationIndex = count++;
                        ticketAttachment.AttachmentFiles.Add(attachment);
                    }
                    AttachmentsForCarousel.Add(attachment);
                    // The last, possibly partial, page is added after the final file; with exactly
                    // 9 images that is the only page.
                    if (i == downloadedImages.Count - 1)
                    {
                        ticketAttachment.AutomationIndex = auto_increment++;
                        TicketAttachments.Add(ticketAttachment);
                    }
                }
                // Refreshes the count for the current page, though AttachmentsCount is set to the
                // total number of images right after.
                SlidedToIndex(Index);
            }
            else
            {
                // With no images TicketAttachments is cleared when it exists, and
                // AttachmentsForCarousel is already a new empty collection.
                TicketAttachments?.Clear();
            }
            AttachmentsCount = downloadedImages?.Count ?? 0;
            IsBusy = false;
        }
        public async Task BackToWorkOrderDetails()
        {
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(IMAGES, "Back", null);
            // Navigation is queued on the main thread and not awaited, so backTaps is reset right
            // away and the guard covers only this synchronous pass.
            Device.BeginInvokeOnMainThread(async () => await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>());
            backTaps = 0;
        }
        private async Task NavigateToAddImageView()
        {
            if (IsEditable && addTaps == 0)
            {
                addTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(IMAGES, "Open Add Image", null);
            // Subscribes a one-shot handler: after the add-image screen sends UpdateFiles, the
            // list reloads and the handler removes itself. Unsubscribing first avoids a duplicate
            // when the add screen is opened again.
            MessagingCenter.Unsubscribe<AddImagesViewModel, WorkOrder>(this, "UpdateFiles");
            MessagingCenter.Subscribe<AddImagesViewModel, WorkOrder>(this, "UpdateFiles", async (sender, arg) =>
            {
                await Initialize(arg);
                MessagingCenter.Unsubscribe<AddImagesViewModel, WorkOrder>(this, "UpdateFiles");
            });
            var payload = Tuple.Create(ConfigurationService?.WorkOrder, this, false, (Guid?)null);
            await NavigationService.NavigateToAsync<AddImagesViewModel>(payload, false);
            addTaps = 0;
        }
        private async Task NavigateToSingleViewImage(FileData attachment)
        {
            if (viewImageTaps == 0)
            {
                viewImageTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(IMAGES, "Open Single Image Edit", null);
            // Opens in View mode whatever the current Mode, passing the whole carousel so the
            // viewer can page through every image.
            await NavigationService.NavigateToAsync<SingleImageEditViewModel>(Tuple.Create(attachment, WorkOrderMode.View, AttachmentsForCarousel, false), false);
            viewImageTaps = 0;
        }

        public void SlidedToIndex(object obj)
        {
            // An out-of-range Index or a null collection leaves AttachmentsCount unchanged, and an
            // empty collection sets it to 0; with 20 images and Index 2 it becomes 2, the size of
            // the last page.
            if (TicketAttachments?.Count > 0 && Index >= 0 && Index < TicketAttachments?.Count)
            {
                AttachmentsCount = Convert.ToInt32(TicketAttachments[Index].AttachmentFiles?.Count);
            }
            else if (TicketAttachments?.Count == 0)
            {
                AttachmentsCount = 0;
            }
        }

        private async Task EditImage(FileData attachment)
        {
            if (IsEditable && editTaps == 0)
            {
                editTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(IMAGES, "Edit Image", null);
            // Unlike viewing, editing keeps the current Mode.
            await NavigationService.NavigateToAsync<SingleImageEditViewModel>(Tuple.Create(attachment, Mode, AttachmentsForCarousel, false), false);
            editTaps = 0;
        }

        private async Task DeleteImage(FileData attachment)
        {
            if (IsEditable && deleteTaps == 0)
            {
                deleteTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(IMAGES, "Delete Image", null);
            // The counter is cleared on this early exit so deletion stays possible.
            if (attachment == null)
            {
                deleteTaps = 0;
                return;
            }
            var answer = await DialogService.ShowOptionsAlertAsync(AppResources.DeleteImageMsg, AppResources.DeleteImageTitle, AppResources.DeleteLabel, AppResources.CancelNavTitle);
            if (answer)
            {
                Device.BeginInvokeOnMainThread(() => IsBusy = true);
                //mark attachment as deleted
                attachment.IsDeleted = true;
                bool delete;
                WorkOrderAttachmentLite DBAttachment;
                if (IsInternetAvailable)
                {
                    // Online, the server update must return an attachment; a null result shows a
                    // failure alert and aborts before the local database is touched.
                    var TAttachment = await workTicketAttachmentService.UpdateWorkTicketAttachmentsAsync(attachment);
                    if (TAttachment == null)
                    {
                        IsBusy = false;
                        await DialogService.ShowAlertAsync(AppResources.AttachmentDeleteFailAlert, "", AppResources.OkButtonTitle);
                        deleteTaps = 0;
                        return;
                    }
                    DBAttachment = TAttachment.ToAutoMap<WorkOrderAttachmentLite>();
                    // The returned record is then removed from the local attachment table, and its
                    // result decides the success path below.
                    delete = await DataManager.Instance.TicketAttachmentsService.Delete(DBAttachment, TicketID, true);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => IsBusy = true);
                    // Offline, an attachment that exists only in the offline store is removed from
                    // it directly, while any other is recorded as a DeleteAttachment transaction
                    // by ID; either way the deletion counts as successful.
                    if (attachment.IsOffline)
                    {
                        OfflineAttachments attach = attachment.ToAutoMap<OfflineAttachments>();
                        await DataManager.Instance.OfflineAttachmentsService.DeleteAttachment(attach.WorkTicketID, attach.ID);
                    }
                    else
                    {
                        DBAttachment = attachment.ToAutoMap<WorkOrderAttachmentLite>();
                        await workTicketAttachmentService.SaveOfflineTransactions(WorkOrderData.ID, "DeleteAttachment", DBAttachment.ID);
                    }
                    delete = true;
                }
                if (delete)
                {
                    // Only attachments not marked offline also update the local work ticket with
                    // this file; a failure there is logged and the deletion still reports success.
                    if (!attachment.IsOffline)
                    {
                        try
                        {
                            var ticket = await WorkOrderData.ToDBWorkTicket(null, null, new List<FileData> { attachment }, null);
                            await DataManager.Instance.WorkTicketService.UpdateWorkTicket(ticket, false);
                        }
                        catch (Exception ex)
                        {
                            LoggerService.Info("WORK ORDER:SaveClicked:Local Database >> " + ex.Message);
                            LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "ImagesViewModel >> DeleteImage" } });
                        }
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DialogService.ShowToast(AppResources.AttachmentDeleteSuccessAlert, ConstantVariables.ToastDuration);
                        IsBusy = true;
                    });
                    // Reloading rebuilds pages and counts and clears IsBusy at its end.
                    await LoadAttachments();
                }
                else
                {
                    IsBusy = false;
                    DialogService.ShowToast(AppResources.AttachmentDeleteFailAlert, ConstantVariables.ToastDuration);
                    deleteTaps = 0;
                    return;
                }
                IsBusy = false;
            }
            // Reached after a successful deletion or when the user cancels the dialog.
            deleteTaps = 0;
        }

        #endregion
    }
}
