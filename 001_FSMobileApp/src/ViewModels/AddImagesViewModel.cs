/*
 * Lets the user pick photos from the gallery or take new ones and collect them into a grid with a
 * shared description. It then either hands them to a parent estimate option or saves them against
 * a work ticket, online or queued offline. Gallery picks come back through the media service's
 * OnMediaPickedCompleted event. iOS camera shots are compressed inline, and other platforms
 * navigate to ImageCaptureViewModel, whose result returns via the "AddImageNativeDroid" message.
 * Every accepted image passes through UpdateImageGrid, which keeps Attachments (shown in the grid,
 * ending in an "add" placeholder tile) and Files (what gets saved) index-aligned. Initialize must
 * run before the commands respond, because it clears the tap guards.
 */
namespace FSMobileApp.ViewModels
{
    using FSMobileApp.Extension;
    using FSMobileApp.Helpers;
    using FSMobileApp.Models.Ticket;
    using FSMobileApp.Services.Estimate;
    using FSMobileApp.Services.WorkTicketAttachments;
    using FSMobileApp.ViewModels.Base;
    using EvleLio.Entity.FS;
    using EvleLio.Utils;
    using Newtonsoft.Json;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class AddImagesViewModel : ViewModelBase
    {
        /// <summary>
        /// Re-entry guards for the back, picture-option and save actions: 0 means idle. Each action
        /// sets its counter to 1 while running and ignores taps until it resets to 0.
        /// </summary>
        private int backTaps, addTaps, saveTaps;
        /// <summary>
        /// Chooses the save path in SaveClicked: true hands the files to the parent estimate option
        /// instead of saving them to the ticket.
        /// </summary>
        private bool IsEstimate;
        private Guid? EstimateOptionId;
        /// <summary>
        /// Set only by the five-item navigation tuple in Initialize; SaveClicked uses it when it is
        /// an EstimateOptionViewModel.
        /// </summary>
        private object? parentInstance;
        private readonly IWorkTicketAttachmentService workTicketAttachmentService;
        private readonly IEstimateService estimateService;
        /// <summary>
        /// Platform media helper resolved in the constructor; it opens the gallery, compresses
        /// images and is cleaned when leaving the page.
        /// </summary>
        private IMediaService? mediaService;
        /// <summary>
        /// Backing list for Attachments. Image items sit in the same order as Files, followed by at
        /// most one placeholder item (DefaultItem true, ImageItem false) that the grid shows as the
        /// add tile.
        /// </summary>
        private ObservableCollection<Attachment> mockAttachments;
        /// <summary>
        /// Backing list for Files; entry i describes the same image as Attachments[i], which
        /// DeleteImage relies on.
        /// </summary>
        private ObservableCollection<FileData> files;
        private double collectionHeight;
        private string description;
        private bool pictureOption;
        private WorkTicket workTicket;
        private Guid ticketID;
        private int itemsCount;
        private Ticket workOrderData;
        private WorkOrderMode mode;
        private bool isHeaderVisible;
        private int progress;
        private bool showProgress;
        /// <summary>
        /// Images page passed in by navigation; when set, SaveClicked reloads its attachments
        /// directly instead of broadcasting "UpdateFiles".
        /// </summary>
        private ImagesViewModel? imagesViewModelRef;
        /// <summary>
        /// Collection bound to the image grid, including the trailing placeholder item, so its
        /// count is one more than the number of images until the upload limit is reached.
        /// </summary>
        public ObservableCollection<Attachment> Attachments
        {
            get
            {
                return this.mockAttachments;
            }

            set
            {
                this.mockAttachments = value;
                this.RaisePropertyChanged(() => this.Attachments);
            }
        }
        /// <summary>
        /// Replacing the list also refreshes FilesCount and IsHeaderVisible and raises change
        /// notifications for all three, so bindings stay consistent with the new list.
        /// </summary>
        public ObservableCollection<FileData> Files
        {
            get
            {
                return this.files;
            }

            set
            {
                this.files = value;
                // A null Files gives a null int?, which Convert.ToInt32 turns into 0, so
                // FilesCount is 0 rather than an exception.
                this.FilesCount = Convert.ToInt32(this.Files?.Count);
                this.IsHeaderVisible = this.FilesCount > 0;
                this.RaisePropertyChanged(() => this.Files);
                this.RaisePropertyChanged(() => this.FilesCount);
                this.RaisePropertyChanged(() => this.IsHeaderVisible);
            }
        }

        public double CollectionHeight
        {
            get
            {
                return this.collectionHeight;
            }

            set
            {
                this.collectionHeight = value;
                this.RaisePropertyChanged(() => this.CollectionHeight);
            }
        }

        /// <summary>
        /// Null is stored and returned as an empty string, so callers and the offline mapping never
        /// see a null description.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description ?? string.Empty;
            }

            set
            {
                this.description = value ?? string.Empty;
                this.RaisePropertyChanged(() => this.Description);
            }
        }

        public bool PictureOption
        {
            get
            {
                return this.pictureOption;
            }

            set
            {
                this.pictureOption = value;
                this.RaisePropertyChanged(() => this.PictureOption);
            }
        }

        public WorkTicket WorkTicket
        {
            get
            {
                return workTicket;
            }

            set
            {
                workTicket = value;
                this.RaisePropertyChanged(() => this.WorkTicket);
            }
        }

        public Guid TicketID
        {
            get
            {
                return this.ticketID;
            }

            set
            {
                this.ticketID = value;
                this.RaisePropertyChanged(() => this.TicketID);
            }
        }

        /// <summary>
        /// Separate counter for the header; setting it also recomputes IsHeaderVisible from both
        /// this value and Files.Count.
        /// </summary>
        public int FilesCount
        {
            get
            {
                return this.itemsCount;
            }

            set
            {
                this.itemsCount = value;
                this.IsHeaderVisible = this.Files?.Count > 0 || itemsCount > 0;
                this.RaisePropertyChanged(() => this.FilesCount);
            }
        }

        public Ticket WorkOrderData
        {
            get
            {
                return this.workOrderData;
            }

            set
            {
                this.workOrderData = value;
                this.RaisePropertyChanged(() => this.WorkOrderData);
            }
        }

        public WorkOrderMode Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                this.mode = value;
                this.RaisePropertyChanged(() => this.Mode);
            }
        }

        /// <summary>
        /// The setter ignores the assigned value and recomputes visibility as Files.Count &gt; 0 or
        /// FilesCount &gt; 0. Assigning false while files exist still leaves the header visible.
        /// </summary>
        public bool IsHeaderVisible
        {
            get
            {
                return this.isHeaderVisible;
            }

            set
            {
                isHeaderVisible = this.Files?.Count > 0 || this.FilesCount > 0;
                this.RaisePropertyChanged(() => this.IsHeaderVisible);
            }
        }

        public int Progress
        {
            get
            {
                return this.progress;
            }

            set
            {
                this.progress = value;
                this.RaisePropertyChanged(() => this.Progress);
            }
        }

        public bool ShowProgress
        {
            get
            {
                return this.showProgress;
            }

            set
            {
                this.showProgress = value;
                this.RaisePropertyChanged(() => this.ShowProgress);
            }
        }

        /// <summary>
        /// Each read of a command property builds a new Command instance; the tap counters, not the
        /// command objects, prevent overlapping runs.
        /// </summary>
        public ICommand CancelCommand => new Command(async () =>
            {
                this.BackToImagesView();
            });

        public ICommand DeleteCommand => new Command<Attachment>((attachment) => this.DeleteImage(attachment));

        public ICommand SaveCommand => new Command(async () => await this.SaveClicked());

        /// <summary>
        /// Toggles the take/choose picture panel, with addTaps blocking a second tap until the
        /// first finishes.
        /// </summary>
        public ICommand PictureOptionCommand => new Command(async () =>
        {
            this.LoggerService.ACTrackEvent(ADD_IMAGES, "Picture Option");
            if (this.addTaps == 0)
            {
                this.addTaps++;
            }
            else
            {
                return;
            }

            // When Files already holds the upload limit, it shows the limit alert, closes the
            // panel and frees the guard instead of opening it. Files.Count equal to the limit is
            // enough to block.
            if (this.Files?.Count >= ConstantVariables.MaxUploadLimit)
            {
                await this.DialogService.ShowAlertAsync(string.Format(AppResources.UploadLimitAlert, ConstantVariables.MaxUploadLimit), "", AppResources.OkButtonTitle);
                this.PictureOption = false;
                addTaps = 0;
                return;
            }

            this.PictureOption = !this.PictureOption;
            addTaps = 0;
        });

        public ICommand OpenGalleryCommand => new Command(async () => await this.OpenGalleryAsync());

        public ICommand TakePictureCommand => new Command(async () => await this.TakePictureAsync());

        /// <summary>
        /// Sets all tap guards to 1 so commands do nothing until Initialize has loaded the ticket.
        /// It also starts the grid at its smallest height of 180.
        /// </summary>
        public AddImagesViewModel(IWorkTicketAttachmentService workAttachmentService, IEstimateService estimate)
        {
            this.workTicketAttachmentService = workAttachmentService;
            this.estimateService = estimate;
            this.CollectionHeight = 180;
            this.backTaps = addTaps = saveTaps = 1;
            // Resolved through the Xamarin DependencyService, so it may be null on a platform
            // without an IMediaService registration; later calls use ?. on it in most places.
            this.mediaService = DependencyService.Get<IMediaService>();
            // Unsubscribing first keeps this instance from holding two handlers for the same
            // message. The handler feeds camera captures sent by ImageCaptureViewModel into the
            // grid through SetImageGrid.
            MessagingCenter.Unsubscribe<ImageCaptureViewModel, Attachment>(this, "AddImageNativeDroid");
            MessagingCenter.Subscribe<ImageCaptureViewModel, Attachment>(this, "AddImageNativeDroid", async (sender, arg) =>
            {
                if (arg == null) return;
                this.SetImageGrid(arg);
            });
        }

        /// <summary>
        /// Accepts three navigation shapes: a four-item tuple, a bare WorkOrder, or a five-item
        /// tuple that also carries the parent EstimateOptionViewModel. Any other value leaves
        /// TicketID at its previous value before the ticket lookup.
        /// </summary>
        public override async Task Initialize(object? navigationData)
        {
            // Four-item tuple: the work order, the calling images page, the estimate flag and the
            // estimate option id, with no parent instance for the estimate save branch.
            if (navigationData is Tuple<WorkOrder, ImagesViewModel, bool, Guid?> navigationDataTuple)
            {
                this.imagesViewModelRef = navigationDataTuple.Item2;
                this.TicketID = navigationDataTuple.Item1.TicketID;
                this.Mode = navigationDataTuple.Item1.WorkOrderMode;
                this.IsEstimate = navigationDataTuple.Item3;
                this.EstimateOptionId = navigationDataTuple.Item4;
            }
            else if (navigationData is WorkOrder navigationDataList)
            {
                this.TicketID = navigationDataList.TicketID;
                this.Mode = navigationDataList.WorkOrderMode;
            }
            else if (navigationData is Tuple<WorkOrder, ImagesViewModel, bool, Guid?, EstimateOptionViewModel> estimateNavigationData)
            {
                // Five-item tuple: same as the four-item form plus the EstimateOptionViewModel
                // that receives the images when IsEstimate is true.
                this.imagesViewModelRef = estimateNavigationData.Item2;
                this.TicketID = estimateNavigationData.Item1.TicketID;
                this.Mode = estimateNavigationData.Item1.WorkOrderMode;
                this.IsEstimate = estimateNavigationData.Item3;
                this.EstimateOptionId = estimateNavigationData.Item4;
                this.parentInstance = estimateNavigationData.Item5;
            }

            // Loads the ticket with its children. WorkOrderData is only mapped when the lookup
            // returns a ticket, so it stays null for an unknown TicketID.
            this.WorkTicket = await EvleLio.Utils.DataManager.Instance.WorkTicketService.GetWithChildren(this.TicketID, 1);
            if (WorkTicket != null)
            {
                this.WorkOrderData = WorkTicket.ToAutoMap<Ticket>();
            }

            // Starts the grid with only the placeholder tile and an empty Files list, so
            // Attachments.Count is 1 and FilesCount is 0.
            this.Attachments = new ObservableCollection<Attachment>() { new Attachment() { DefaultItem = true, ImageItem = false } };
            this.Files = new ObservableCollection<FileData>();
            // Clears the guards set to 1 in the constructor, enabling back, add and save taps once
            // data is loaded.
            this.backTaps = addTaps = saveTaps = 0;
            await base.Initialize(navigationData);
        }

        /// <summary>
        /// Event for back navigation command
        /// </summary>
        public void BackToImagesView()
        {
            this.LoggerService.ACTrackEvent(ADD_IMAGES, "Cancel/Back");
            // Ignores a second back tap while the first is still being handled.
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }

            // The dialog and navigation are queued on the main thread. The lines after this block
            // run right away, not after the user answers.
            Device.BeginInvokeOnMainThread(async () =>
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                // Asks for confirmation only when there is unsaved work, meaning a non-empty
                // description or at least one file. Otherwise it pops straight back to the images
                // page.
                if (!string.IsNullOrEmpty(this.Description) || this.Files?.Count > 0)
                {
                    if (await this.DialogService?.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No))
                        await this.NavigationService.NavigateToPopAsync<ImagesViewModel>();
                }
                else
                    await this.NavigationService.NavigateToPopAsync<ImagesViewModel>();
            });

            // Cleans the media service and re-enables back taps immediately after queuing, even if
            // the user later chooses to stay.
            this.mediaService?.Clean();
            backTaps = 0;
        }

        /// <summary>
        /// Returns true only when both storage and photos permissions end up granted. If either is
        /// missing, both are requested. If either is still denied, it offers to open app settings
        /// and returns false.
        /// </summary>
        private async Task<bool> AskForPermissions()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                var readPermissions = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();

                // Both permissions are requested again even if only one was missing, and the
                // results overwrite both statuses.
                if (storagePermissions != PermissionStatus.Granted
                    || readPermissions != PermissionStatus.Granted)
                {
                    storagePermissions = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                    readPermissions = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>();
                }

                if (storagePermissions != PermissionStatus.Granted ||
                    readPermissions != PermissionStatus.Granted)
                {
                    if (await this.DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // On any exception it rechecks only the photos permission, offers settings if that
                // is not granted, logs the error and reports failure.
                this.LoggerService.Info("Exception in Permissions method -> " + ex.StackTrace);
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
                if (permissionStatus != PermissionStatus.Granted)
                {
                    if (await this.DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                }
                this.LoggerService.ACTrackError(ex, new Dictionary<string, string>
                {
                    {
                        "Method",
                        "AddImagesViewModel >> AskForPermissions"
                    }
                });
                return false;
            }

        }

        /// <summary>
        /// Same flow as AskForPermissions but for storage and camera. The exception path rechecks
        /// both of those before offering app settings.
        /// </summary>
        private async Task<bool> AskForCameraPermissions()
        {

            try
            {
                await CrossMedia.Current.Initialize();
                var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

                var cameraPermissions = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();

                if (storagePermissions != PermissionStatus.Granted || cameraPermissions != PermissionStatus.Granted)
                {
                    storagePermissions = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                    cameraPermissions = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                }

                if (storagePermissions != PermissionStatus.Granted ||
                    cameraPermissions != PermissionStatus.Granted)
                {
                    if (await this.DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                this.LoggerService.Info("Exception in Camera Permissions method -> " + ex.StackTrace);
                var storagePermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                if (permissionStatus != PermissionStatus.Granted || storagePermissionStatus != PermissionStatus.Granted)
                {
                    if (await this.DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
                this.LoggerService.ACTrackError(ex, new Dictionary<string, string>
                {
                    {
                        "Method",
                        "AddImagesViewModel >> AskForCameraPermissions"
                    }
                });
                return false;
            }
        }

        /// <summary>
        /// Gallery pick flow: closes the picture panel, checks pick support and permissions, then
        /// starts the picker. The results arrive later in OnMediaPickCompleted, not as a return
        /// value.
        /// </summary>
        private async Task OpenGalleryAsync()
        {
            this.LoggerService.ACTrackEvent(ADD_IMAGES, "Open Gallery");
            // Toggling here closes the panel opened by PictureOptionCommand before the picker
            // appears.
            this.PictureOption = !this.PictureOption;

            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await this.DialogService.ShowAlertAsync(AppResources.OperationFailed, "", AppResources.OkButtonTitle);
                return;
            }

            try
            {
                if (await this.AskForPermissions())
                {
                    // Removing before adding keeps exactly one handler attached across repeated
                    // gallery opens; the handler also detaches itself on completion.
                    mediaService.OnMediaPickedCompleted -= OnMediaPickCompleted;
                    mediaService.OnMediaPickedCompleted += OnMediaPickCompleted;

                    // IsBusy stays true after OpenGallery returns and is cleared by
                    // OnMediaPickCompleted or UpdateImageGrid when the pick result is handled.
                    this.IsBusy = true;
                    await this.mediaService?.OpenGallery();
                }
            }
            catch (Exception ex)
            {
                this.LoggerService.Info("Exception in Take picture method -> " + ex.StackTrace);
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();
                if (permissionStatus != PermissionStatus.Granted)
                {
                    if (await this.DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                }
                this.LoggerService.ACTrackError(ex, new Dictionary<string, string>
                {
                    {
                        "Method",
                        "AddImagesViewModel >> OpenGalleryAsync"
                    }
                });
            }
        }

        /// <summary>
        /// Handles the gallery result. It trims the selection to the upload limit, skips names
        /// already in the grid and names longer than 100 characters, adds the rest, and then
        /// reports duplicates once.
        /// </summary>
        private async void OnMediaPickCompleted(object sender, IList<Attachment> e)
        {
            // Detaches at once so one gallery session produces only one batch, even if the service
            // raises the event again.
            mediaService.OnMediaPickedCompleted -= OnMediaPickCompleted;
            int duplicateCount = 0;
            // May show the upload-limit alert before any image is added; a null selection yields
            // null and the loop below does not run.
            var filesToUpload = await this.CheckUploadLimit(e);
            for (int i = 0; i < filesToUpload?.Count; i++)
            {
                // Duplicates are judged by Name against every grid item. For example, picking
                // a.jpg and b.jpg when a.jpg is already shown adds only b.jpg and counts one
                // duplicate.
                if (this.Attachments.Any(x => x.Name == filesToUpload[i].Name))
                {
                    duplicateCount++;
                    continue;
                }
                // Each too-long name gets its own alert and is skipped without counting as a
                // duplicate.
                if (filesToUpload[i].Name.Length > 100)
                {
                    await this.DialogService.ShowAlertAsync(AppResources.FileNameAlert, "", AppResources.OkButtonTitle);
                    continue;
                }

                this.UpdateImageGrid(filesToUpload[i]);
            }
            // Cleared after the loop so the busy state also ends when every picked file was
            // skipped.
            this.IsBusy = false;

            // Uses the singular message for one duplicate and the plural message for more, after
            // an 800 ms wait on iOS.
            if (duplicateCount > 0)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    await Task.Delay(800);
                }
                var duplicateMessage = duplicateCount == 1 ? AppResources.DuplicateImage : AppResources.DuplicateImages;
                await this.DialogService.ShowAlertAsync(duplicateMessage, "", AppResources.OkButtonTitle);
            }
        }

        /// <summary>
        /// Returns a copy of the selection, cut down so Files plus the selection fits the upload
        /// limit, and alerts whenever the combined count exceeds the limit.
        /// </summary>
        private async Task<List<Attachment>?> CheckUploadLimit(IList<Attachment> e)
        {
            List<Attachment>? selectedFiles = e?.ToList();
            // Example with a limit of 10: 7 files plus 5 selected is 12, so allowedFiles is 3 and
            // only the first 3 picked images are kept. If Files or the selection is null the
            // comparison is false and nothing is trimmed.
            if (this.Files?.Count + selectedFiles?.Count > ConstantVariables.MaxUploadLimit)
            {
                int allowedFiles = ConstantVariables.MaxUploadLimit - this.Files.Count;
                // Trimming happens only when allowedFiles is between 0 and the selection size; the
                // alert below still shows in the other over-limit cases.
                if (allowedFiles >= 0 && allowedFiles < selectedFiles?.Count)
                {
                    selectedFiles = selectedFiles?.Take(allowedFiles).ToList();
                }
                if (Device.RuntimePlatform == "iOS")
                {
                    await Task.Delay(800);
                }
                await this.DialogService.ShowAlertAsync(string.Format(AppResources.UploadLimitAlert, ConstantVariables.MaxUploadLimit), "", AppResources.OkButtonTitle);
            }
            // ToList makes a new list, so the caller never holds the event's own list.
            return selectedFiles?.ToList();
        }

        /// <summary>
        /// Single-image variant of the pick handler: on the main thread it rejects a name already
        /// in the grid with the duplicate alert, otherwise adds the image.
        /// </summary>
        private void OnMediaPick(object sender, Attachment a)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (this.Attachments.FirstOrDefault(x => x.Name == a.Name) != null)
                {
                    await this.DialogService.ShowAlertAsync(AppResources.DuplicateImage, "", AppResources.OkButtonTitle);
                    return;
                }

                this.UpdateImageGrid(a);
            });

        }

        /// <summary>
        /// Camera flow. On iOS it captures in place and compresses the photo. On other platforms it
        /// navigates to ImageCaptureViewModel, whose result comes back through the
        /// "AddImageNativeDroid" subscription.
        /// </summary>
        private async Task TakePictureAsync()
        {
            this.LoggerService.ACTrackEvent("Add Images", "Take Picture");
            // Closes the picture panel before the camera checks, as OpenGalleryAsync does.
            this.PictureOption = !this.PictureOption;
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await this.DialogService.ShowAlertAsync(AppResources.OperationFailed, "", AppResources.OkButtonTitle);
                return;
            }

            MediaFile? file = null;

            try
            {
                if (await this.AskForCameraPermissions())
                {
                    this.IsBusy = true;

                    // Only iOS captures in place, with quality 90 and the rear camera; a cancelled
                    // capture returns null and adds nothing.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            CompressionQuality = 90,
                            DefaultCamera = CameraDevice.Rear
                        });

                        if (file != null)
                        {
                            // Only a compressed result with a non-empty path is added; the raw
                            // MediaFile is disposed afterwards either way.
                            var compressedAttachment = this.mediaService?.GetCompressedImage(file?.Path);
                            if (compressedAttachment != null && !string.IsNullOrEmpty(compressedAttachment.AttachmentPath))
                            {
                                this.UpdateImageGrid(compressedAttachment);
                            }

                            file?.Dispose();
                        }
                    }
                    else
                    {
                        // The capture page sends its Attachment back by message; this method does
                        // not wait for that result.
                        await this.NavigationService.NavigateToAsync<ImageCaptureViewModel>();
                    }
                }
            }
            catch (Exception ex)
            {
                this.LoggerService.Info("Exception in Take picture method -> " + ex.StackTrace);
                this.LoggerService.ACTrackError(ex, new Dictionary<string, string>
                {
                    {
                        "Method",
                        "AddImagesViewModel >> TakePictureAsync"
                    }
                });
                var storagePermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();

                if (permissionStatus != PermissionStatus.Granted || storagePermissionStatus != PermissionStatus.Granted)
                {
                    if (await this.DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
                // Re-initializes the media plugin after a failure, and any captured file is
                // disposed and dropped.
                await CrossMedia.Current.Initialize();
                file?.Dispose();
                file = null;
            }
            finally
            {
                // Runs on every path, so the busy indicator clears even after the Android
                // navigation or an exception.
                this.IsBusy = false;
                file?.Dispose();
                file = null;
            }

        }

        /// <summary>
        /// Message handler target: ignores null attachments and those without a storage path, so
        /// only images with a location reach the grid.
        /// </summary>
        private void SetImageGrid(Attachment compressedAttachment)
        {
            if (compressedAttachment != null && !string.IsNullOrEmpty(compressedAttachment.AttachmentPath))
            {
                this.UpdateImageGrid(compressedAttachment);
            }
        }

        /// <summary>
        /// Copies the whole file into memory and disposes the MediaFile before returning the bytes,
        /// so the caller must not use the file afterwards.
        /// </summary>
        private byte[]? GetStreamData(MediaFile file)
        {
            using (var memoryStream = new MemoryStream())
            {
                file.GetStream().CopyTo(memoryStream);
                file.Dispose();
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Add new Image to Attachments Collection
        /// </summary>
        /// <param name="file">Selected File</param>
        private void UpdateImageGrid(Attachment? file)
        {
            if (file == null)
            {
                return;
            }
            // Files is only appended while the grid has an item to replace, which keeps Files and
            // Attachments index-aligned.
            if (this.Attachments.Count > 0)
            {
                // Overwrites the last item, normally the placeholder, with the image. The current
                // Description is copied in, so editing it later does not change images already
                // added.
                this.Attachments[this.Attachments.Count - 1] = new Attachment
                {
                    AttachmentPath = file.AttachmentPath,
                    DefaultItem = false,
                    ImageItem = true,
                    Description = this.Description,
                    FileStream = file.FileStream,
                    Name = !string.IsNullOrEmpty(file.Name) ? file.Name : string.Format("image/{0}.jpg", Guid.NewGuid())
                };
                // Adds a new placeholder only below the limit. With a limit of 10, the tenth image
                // replaces the placeholder and none is re-added, leaving 10 image items.
                if (this.Attachments.Count < ConstantVariables.MaxUploadLimit)
                {
                    this.Attachments.Add(new Attachment() { DefaultItem = true, ImageItem = false });
                }
                // Unnamed images get a generated "image/<guid>.jpg" name here and in the grid
                // item, each from its own NewGuid call, so the two generated names are not the
                // same.
                this.Files.Add(new FileData
                {
                    FileName = !string.IsNullOrEmpty(file.Name) ? file.Name : string.Format("image/{0}.jpg", Guid.NewGuid()),
                    StorageLocation = file.AttachmentPath,
                    FileStream = file.FileStream,
                    Description = this.Description,
                });
            }
            // Resizes the grid for the new count and clears the busy state set by the gallery or
            // camera flow.
            this.ResizePictureContainer();
            this.IsBusy = false;
        }

        /// <summary>
        /// Picks the grid height from Attachments.Count, which includes the placeholder. More than
        /// 8 gives 560, 5 to 8 gives 360, and up to 4 gives 180; for example, 4 images plus the
        /// placeholder count as 5, giving 360.
        /// </summary>
        private void ResizePictureContainer()
        {
            if (this.Attachments.Count > 8)
            {
                this.CollectionHeight = 560;
            }
            else if (this.Attachments.Count > 4)
            {
                this.CollectionHeight = 360;
            }
            else
            {
                this.CollectionHeight = 180;
            }
            this.IsHeaderVisible = this.Files?.Count > 0;
        }

        /// <summary>
        /// Saves the collected files. For an estimate, it passes them with the description to the
        /// parent option page. Otherwise it saves them to the ticket online or queues them offline,
        /// refreshes the images page and navigates back.
        /// </summary>
        public async Task SaveClicked()
        {
            this.LoggerService.ACTrackEvent(ADD_IMAGES, "Save");
            if (saveTaps == 0)
            {
                saveTaps++;
            }
            else
            {
                return;
            }

            // With nothing to save, it alerts and frees the guard so the user can add images and
            // tap Save again.
            if (this.Files == null || this.Files?.Count <= 0)
            {
                await this.DialogService.ShowAlertAsync(AppResources.NoFiles, "", AppResources.OkButtonTitle);
                saveTaps = 0;
                return;
            }
            this.IsBusy = true;
            // If IsEstimate is true but no EstimateOptionViewModel was passed in navigation, this
            // branch does nothing beyond the final resets.
            if (IsEstimate)
            {
                // The parent receives the same Files collection instance, not a copy, together
                // with the current description.
                if (parentInstance is EstimateOptionViewModel estimateOptionViewModel)
                {
                    var attachments = new Tuple<ObservableCollection<FileData>, string>(this.Files, this.Description);

                    estimateOptionViewModel.AddNewImageAttachments(attachments);
                    this.mediaService?.Clean();
                    await this.NavigationService.NavigateToPopAsync<EstimateOptionViewModel>();
                }
            }
            else
            {

                var isSaved = false;

                // Online saves report success from the service; a false result takes the failure
                // alert below, and the page still navigates back.
                if (IsInternetAvailable)
                {
                    isSaved = await this.workTicketAttachmentService.SaveAttachments(this.Files, this.TicketID, this.Description);
                }
                else
                {
                    // Offline: records a pending "SaveAttachments" transaction for the ticket and
                    // stores each file as an offline attachment with a new ID, the ticket ID, the
                    // current description and IsOffline set.
                    await this.workTicketAttachmentService.SaveOfflineTransactions(this.TicketID, "SaveAttachments");
                    var attachments = FSMobileApp.Extension.ObjectMapperExtension.ToAutoMap<List<OfflineAttachments>>(this.Files);
                    // The mapped list can be null, so the ?. skips the loop; the save below still
                    // runs, and isSaved is set to true regardless.
                    attachments?.ForEach(x =>
                    {
                        x.ID = Guid.NewGuid();
                        x.WorkTicketID = this.TicketID;
                        x.Description = Description;
                        x.IsOffline = true;
                    });
                    await EvleLio.Utils.DataManager.Instance.OfflineAttachmentsService.Save(attachments);
                    isSaved = true;
                }

                // A successful save shows a toast and refreshes the images page. A failure shows
                // an alert naming the ticket number, which is null when WorkOrderData was never
                // mapped.
                if (isSaved)
                {
                    this.DialogService.ShowToast(AppResources.AttachmentsSaveSuccessAlert, ConstantVariables.ToastDuration);
                    // A known images page is reloaded directly; otherwise other listeners are told
                    // through the "UpdateFiles" message with the configured work order.
                    if (this.imagesViewModelRef != null)
                    {
                        await this.imagesViewModelRef.LoadAttachments(this.TicketID);
                    }
                    else
                    {
                        // Sends the configured work order, which may be null if
                        // ConfigurationService is unavailable.
                        MessagingCenter.Send<AddImagesViewModel, WorkOrder>(this, "UpdateFiles", this.ConfigurationService?.WorkOrder);
                    }
                }
                else
                    await this.DialogService.ShowAlertAsync(string.Format(AppResources.AttachmentsSaveFailAlert, WorkOrderData?.TicketNumber), "", AppResources.OkButtonTitle);

                // The media service is cleaned and the page returns to the images view whether the
                // save succeeded or failed.
                this.mediaService?.Clean();
                await this.NavigationService.NavigateBackToPageAsync<ImagesViewModel>(this.ConfigurationService?.WorkOrder);
            }
            // Runs after both branches, re-enabling Save and clearing the busy flag set before
            // saving.
            saveTaps = 0;
            this.IsBusy = false;
        }

        /// <summary>
        /// Removes an image from both lists by its grid index, then restores the placeholder tile
        /// if the grid is below the limit and lacks one.
        /// </summary>
        private void DeleteImage(Attachment attachment)
        {
            this.LoggerService.ACTrackEvent(ADD_IMAGES, "Delete Image");
            if (attachment != null)
            {
                // Index i in Attachments matches Files[i] for image items. The placeholder sits at
                // index Files.Count, so deleting it removes no file.
                int i = Attachments.IndexOf(attachment);
                if (i >= 0) { Attachments.RemoveAt(i); };
                // The bounds check prevents removing a file when the placeholder or an unknown
                // item was passed.
                if (i >= 0 && i < files.Count) { files.RemoveAt(i); };
            }
            // Example with a limit of 10 and 10 images: deleting one leaves 9 items with no
            // placeholder, so one is added back. A placeholder is never added twice.
            if (this.Attachments.Count < ConstantVariables.MaxUploadLimit)
            {
                if (!this.Attachments.Any(x => x.DefaultItem && !x.ImageItem))
                {
                    this.Attachments.Add(new Attachment() { DefaultItem = true, ImageItem = false });
                }
            }
            this.ResizePictureContainer();
        }
    }
}
