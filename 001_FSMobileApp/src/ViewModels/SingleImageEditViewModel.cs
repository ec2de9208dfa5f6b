/*
 * Drives a page that shows one work-order or estimate attachment, lets the user edit its
 * description when in edit mode, and moves through a carousel of sibling attachments. Initialize
 * unpacks a navigation tuple, refreshes the attachment from local data and, for work orders, loads
 * the owning ticket and payment details. SaveClicked then pushes the edited attachment to the
 * server or to offline queues, updates the local ticket and pops back to the images list. The tap
 * counters and the SavePressed flag let the async commands share state so that repeated taps are
 * ignored while one run is still pending.
 */
#region using

using AutoMapper;
using FSMobileApp.Extension;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.WorkTicketAttachments;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using EvleLio.Extension;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
#endregion

namespace FSMobileApp.ViewModels
{
    public class SingleImageEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Re-entry guards: each command handler raises its counter to 1 on entry and returns early
        /// while it is non-zero, and resets it to 0 when done.
        /// </summary>
        int backTaps, saveTaps, prevTaps, nextTaps;
        #region Properties

        /// <summary>
        /// Description captured at Initialize; IsPageDirty compares against it and a confirmed
        /// cancel writes it back.
        /// </summary>
        private string AttachmentDescription;
        /// <summary>
        /// Navigation payload: the selected file, the page mode, the carousel collection and a flag
        /// that is true for estimate attachments.
        /// </summary>
        private Tuple<FileData, WorkOrderMode, ObservableCollection<FileData>, bool> AttachmentTuple;
        private readonly IWorkTicketAttachmentService workTicketAttachmentService;

        private Guid? attachmentId;

        public Guid? AttachmentId
        {
            get => attachmentId;
            set
            {
                attachmentId = value;
                RaisePropertyChanged(() => AttachmentId);
            }
        }

        private FileData attachment;

        public FileData Attachment
        {
            get => attachment;
            set
            {
                attachment = value;
                RaisePropertyChanged(() => Attachment);
            }
        }

        private bool iseditable;

        public bool IsEditable
        {
            get => iseditable;
            set
            {
                iseditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        private bool isIndicatorBusy;

        public bool IsIndicatorBusy
        {
            get => isIndicatorBusy;
            set
            {
                isIndicatorBusy = value;
                RaisePropertyChanged(() => IsIndicatorBusy);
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

        private bool savePressed;

        public bool SavePressed
        {
            get { return savePressed; }
            set
            {
                savePressed = value;
                RaisePropertyChanged(() => SavePressed);
            }
        }

        private ObservableCollection<FileData> attachmentsForCarousel;

        public ObservableCollection<FileData> AttachmentsForCarousel
        {
            get => attachmentsForCarousel;
            set
            {
                attachmentsForCarousel = value;
                RaisePropertyChanged(() => AttachmentsForCarousel);
            }
        }

        private bool swipeEnabled = true;
        public bool IsSwipeEnabled
        {
            get => swipeEnabled;
            set
            {
                swipeEnabled = value;
                RaisePropertyChanged(() => IsSwipeEnabled);
            }
        }

        /// <summary>
        /// Clamps one step past either end back into range. With 3 items, a Next from index 2 sets
        /// 3, which becomes 2. An IndexOf miss of -1 becomes 0. The setter reads
        /// AttachmentsForCarousel, so that collection must be set before Position.
        /// </summary>
        private int position;
        public int Position
        {
            get => position;
            set
            {
                if (value == -1)
                    value = 0;
                else if (value == AttachmentsForCarousel.Count)
                    value--;

                position = value;
                RaisePropertyChanged(() => Position);
            }
        }

        private bool isLeftSwipeButtonShow;
        public bool IsLeftSwipeButtonShow
        {
            get => isLeftSwipeButtonShow;
            set
            {
                isLeftSwipeButtonShow = value;
                RaisePropertyChanged(() => IsLeftSwipeButtonShow);
            }
        }

        private bool isRightSwipeButtonShow;
        public bool IsRightSwipeButtonShow
        {
            get => isRightSwipeButtonShow;
            set
            {
                isRightSwipeButtonShow = value;
                RaisePropertyChanged(() => IsRightSwipeButtonShow);
            }
        }
        #endregion
        #region Commands

        /// <summary>
        /// Each read of these properties builds a new Command instance; the tap counters, not the
        /// commands, block overlapping runs.
        /// </summary>
        public ICommand CancelCommand => new Command(async () => await BackToImagesView());

        public ICommand SaveCommand => new Command(async () => await SaveClicked(false));

        public ICommand SwipeLeftCommand => new Command(() => PreviousImageSlide());

        public ICommand SwipeRightCommand => new Command(async () => await NextImageSlide());

        #endregion
        #region Constructor

        public SingleImageEditViewModel(IWorkTicketAttachmentService workAttachmentService)
        {
            workTicketAttachmentService = workAttachmentService;
        }

        /// <summary>
        /// The payload fields are set before the refresh because the branch below reads
        /// AttachmentTuple.Item4, Attachment.IsOffline and AttachmentId. The left button shows from
        /// index 1; the right button shows whenever more than one item exists.
        /// </summary>
        public override async Task Initialize(object navigationData)
        {
            IsIndicatorBusy = true;
            if (navigationData is Tuple<FileData, WorkOrderMode,ObservableCollection<FileData>,bool> attachmentTuple)
            {
                AttachmentTuple = attachmentTuple;
                AttachmentDescription = AttachmentTuple.Item1.Description;
                Attachment = attachmentTuple.Item1;
                AttachmentId = Attachment.ID;
                IsEditable = attachmentTuple?.Item2 == WorkOrderMode.Edit;
                AttachmentsForCarousel = AttachmentTuple.Item3;

                Position = AttachmentsForCarousel.IndexOf(Attachment);
                IsLeftSwipeButtonShow = Position >= 1;
                IsRightSwipeButtonShow = AttachmentsForCarousel.Count > 1;
            }
            // Estimate attachments only reload the file record and skip the ticket and payment
            // load.
            if (AttachmentTuple.Item4)//check if the attachment is from estimate or work order
            {
                // Offline attachments exist only on the device, so there is no stored record to
                // reload.
                if (!Attachment.IsOffline)
                {
                    // The stored estimate attachment is mapped first to EstimateAttachmentModel
                    // and then to FileData, replacing the navigation copy. If no record is found,
                    // the passed-in item is kept.
                    EstimateAttachment estimateAttachment = await DataManager.Instance.EstimateAttachmentService.Get(x => x.ID == AttachmentId, 1);

                    if (estimateAttachment != null)
                    {
                        var estimateAttachment1 = estimateAttachment != null ? ObjectMapperExtension.ToAutoMap<EstimateAttachmentModel>(estimateAttachment) : null;

                        FileData file = estimateAttachment1 != null ? ObjectMapperExtension.ToAutoMap<FileData>(estimateAttachment1) : null;

                        Attachment = file;
                    }
                }
                    
            }
            else
            {
                // For work orders, the refreshed attachment is the first record returned for this
                // ID.
                if (!Attachment.IsOffline)
                {
                    var attachmentFile = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByAttachmentID(AttachmentId);

                    if (attachmentFile?.Count > 0)
                    {
                        var attachmentCollection = attachmentFile != null ? ObjectMapperExtension.ToAutoMap<List<FileData>>(attachmentFile).ToObservableCollection() : null;
                        Attachment = attachmentCollection != null ? attachmentCollection.FirstOrDefault() : null;
                    }
                }

                // The ticket is loaded by the attachment's WorkTicketID. SaveClicked needs
                // WorkOrderData to build the database ticket, and a null result leaves
                // WorkOrderData unset.
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(Attachment?.WorkTicketID);

                if (workTicket != null)
                {
                    WorkOrderData = ObjectMapperExtension.ToAutoMap<Ticket>(workTicket);

                    // Paid details are attached only when at least one row exists for the ticket's
                    // payment.
                    if (WorkOrderData.Payment != null)
                    {
                        var paymentDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == WorkOrderData.Payment.ID);

                        if (paymentDetails.Count > 0)
                            WorkOrderData.Payment.PaidDetails = ObjectMapperExtension.ToAutoMap<List<Models.Ticket.PaidDetail>>(paymentDetails).ToObservableCollection();
                    }
                }
            }
            IsIndicatorBusy = false;
            await base.Initialize(navigationData);
        }

        #endregion

        /// <summary>
        /// Ignored while a back run is pending or a save has set SavePressed. If the user declines
        /// the discard prompt, the counter is reset and the page stays open.
        /// </summary>
        public async Task BackToImagesView()
        {
            if (backTaps == 0 && !SavePressed)
            {
                backTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(SINGLE_IMAGE_EDIT, "Back");
            // A confirmed cancel restores the captured description on the tuple's file before
            // popping. The edit is undone there only when that object is still the one bound as
            // Attachment.
            if (IsEditable && IsPageDirty())
            {
                if (await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No))
                {
                    AttachmentTuple.Item1.Description = AttachmentDescription;
                    await NavigationService.NavigateToPopAsync<ImagesViewModel>();
                }
            }
            else
            {
                await NavigationService.NavigateToPopAsync<ImagesViewModel>();
            }
            backTaps = 0;
        }

        /// <summary>
        /// Only the description is compared, so changes to other fields never count as unsaved.
        /// </summary>
        private bool IsPageDirty()
        {
            if (Attachment.Description != AttachmentDescription)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The isBack argument is not read in this method.
        /// </summary>
        public async Task SaveClicked(bool isBack)
        {
            if (saveTaps == 0)
            {
                saveTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(SINGLE_IMAGE_EDIT, "Save");
            IsBusy = true;
            // For estimate attachments, saving only navigates back to the estimate option page;
            // nothing is persisted here.
            if (AttachmentTuple.Item4)//check if the attachment is from estimate or work order
            {
                IsBusy = false;
                await NavigationService.NavigateToPopAsync<EstimateOptionViewModel>();
            }
            else
            {
                #region Attachment save to DB
                // Setting SavePressed blocks BackToImagesView until the save finishes.
                SavePressed = true;

                // Built here so the offline path has a value; each path below rebuilds it from the
                // attachment it ends with.
                WorkTicket dbWorkTicket = await WorkOrderData.ToDBWorkTicket(null, null, new List<FileData>() { Attachment });
                if (IsInternetAvailable)
                {
                    // When online, an attachment still held only on the device is not sent. The
                    // user gets a toast, the images list is told to refresh, and every flag is
                    // reset before popping.
                    if (Attachment.IsOffline)
                    {
                        DialogService.ShowToast(AppResources.ReopenAttachmentAlert, ConstantVariables.ToastDuration);
                        MessagingCenter.Send(this, "UpdateFiles", ConfigurationService?.WorkOrder);
                        await NavigationService.NavigateToPopAsync<ImagesViewModel>();
                        saveTaps = 0;
                        IsBusy = false;
                        SavePressed = false;
                        return;
                    }
                    // A null result from the server update ends the save. The page pops first and
                    // the failure alert shows after it.
                    FileData attachmentData = await workTicketAttachmentService.UpdateWorkTicketAttachmentsAsync(Attachment);
                    if (attachmentData == null)
                    {
                        saveTaps = 0;
                        IsBusy = false;
                        SavePressed = false;
                        await NavigationService.NavigateToPopAsync<ImagesViewModel>();
                        await DialogService.ShowAlertAsync(AppResources.DescriptionUpdateFailAlert, "", AppResources.OkButtonTitle);
                        return;
                    }
                    // The server's returned attachment replaces the local one in the ticket to be
                    // stored.
                    dbWorkTicket = await WorkOrderData.ToDBWorkTicket(null, null, new List<FileData>() { attachmentData });
                }
                else
                {
                    // Offline with an offline attachment, the mapped record is saved to the
                    // offline-attachments table. Offline with a synced attachment, an
                    // "EditAttachment" transaction is queued for the ticket and attachment IDs.
                    if (Attachment.IsOffline)
                    {
                        OfflineAttachments offline = ObjectMapperExtension.ToAutoMap<OfflineAttachments>(Attachment);

                        await DataManager.Instance.OfflineAttachmentsService.Save(new List<OfflineAttachments> { offline });
                    }
                    else
                    {
                        await workTicketAttachmentService.SaveOfflineTransactions(WorkOrderData.ID, "EditAttachment", Attachment.ID);
                    }

                    dbWorkTicket = await WorkOrderData.ToDBWorkTicket(null, null, new List<FileData>() { Attachment });

                }

                // The local ticket update runs only for attachments that are not offline. An
                // exception nulls dbWorkTicket so that the failure alert below is shown instead of
                // the success toast.
                if (dbWorkTicket != null)
                {
                    if (!Attachment.IsOffline)
                    {
                        try
                        {
                            await DataManager.Instance.WorkTicketService.UpdateWorkTicket(dbWorkTicket, false);
                        }
                        catch (Exception ex)
                        {
                            dbWorkTicket = null;
                            LoggerService.Info("WORK ORDER:SaveClicked:Local Database >> " + ex.Message);
                            LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SingleImageEditViewModel >> SaveClicked" } });
                        }
                    }
                }
                if (dbWorkTicket != null)
                {
                    DialogService.ShowToast(AppResources.DescriptionUpdateSuccessAlert, ConstantVariables.ToastDuration);
                    // "UpdateFiles" with the configured work order lets subscribers reload their
                    // attachment lists.
                    MessagingCenter.Send(this, "UpdateFiles", ConfigurationService?.WorkOrder);
                }
                else
                {
                    // The failure message is formatted with the ticket number.
                    await DialogService.ShowAlertAsync(string.Format(AppResources.DescriptionUpdateFailAlert, WorkOrderData.TicketNumber), "", AppResources.OkButtonTitle);
                };
                #endregion

                IsBusy = false;
                SavePressed = false;
                await NavigationService.NavigateToPopAsync<ImagesViewModel>();
            }
            saveTaps = 0;
        }

        /// <summary>
        /// Swiping is disabled for 300 ms so the carousel animation can finish before another
        /// swipe. With 3 items at index 1, a Next moves to index 2, shows the left button and hides
        /// the right one.
        /// </summary>
        public async Task NextImageSlide()
        {
            if (nextTaps == 0)
            {
                nextTaps++;
            }
            else
            {
                return;
            }
            IsSwipeEnabled = false;
            Position++;
            Attachment = AttachmentsForCarousel[Position];
            IsLeftSwipeButtonShow = Position >= 1;
            // Compares the backing field, which already holds the clamped value set through
            // Position.
            if (position == AttachmentsForCarousel.Count - 1)
                IsRightSwipeButtonShow = false;

            await Task.Delay(300);
            IsSwipeEnabled = true;
            nextTaps = 0;
        }

        /// <summary>
        /// Unlike NextImageSlide, this path leaves IsSwipeEnabled unchanged and adds no delay. At
        /// index 0, Position-- gives -1, which the setter clamps back to 0.
        /// </summary>
        public void PreviousImageSlide()
        {
            if (prevTaps == 0)
            {
                prevTaps++;
            }
            else
            {
                return;
            }
            Position--;
            Attachment = AttachmentsForCarousel[Position];
            // Moving back always re-enables the right button when there is more than one item; the
            // left button hides on reaching index 0.
            IsRightSwipeButtonShow = AttachmentsForCarousel.Count > 1;

            if (position == 0)
                IsLeftSwipeButtonShow = false;
            prevTaps = 0;
        }

    }
}
