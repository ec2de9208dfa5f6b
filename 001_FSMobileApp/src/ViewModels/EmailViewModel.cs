/*
 * Backs an email compose screen: it loads a prefilled message from either the email service or the
 * estimate service, validates the From, To, Subject and Body fields, and sends the message through
 * the same service it was loaded from. Initialize must run first, because it builds the four
 * validatable fields and picks the mode. The IsEstimate and estimateId values set there decide
 * where SendEmail sends and where it navigates afterwards. Attachments come from the loaded email,
 * a document picker, the gallery or the camera, and all of them end up in the shared Attachments
 * collection that the send call reads. The gallery path is event driven: OnMediaPickCompleted
 * receives the picked files later and also clears IsBusy.
 */
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Email;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Email;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Validations;
using FSMobileApp.ViewModels.Base;
using EvleLio.Utils;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CodeTypeSystem = EvleLio.Entity.FS.CodeTypeSystem;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Extension;
using Attachment = FSMobileApp.Models.Email.Attachment;
using TicketAttachment = FSMobileApp.Models.Ticket.Attachment;

namespace FSMobileApp.ViewModels
{
    public class EmailViewModel : ViewModelBase
    {
        #region Properties
        /// <summary>
        /// Counts presses of Back in progress; Back lets only the first press through and resets it
        /// to zero after the pop.
        /// </summary>
        private int backTaps;
        private IMediaService mediaService;
        private readonly IEmailService emailService;
        private readonly IEstimateService estimateService;
        private IFileUtility fileUtility;
        /// <summary>
        /// Set only from the Tuple&lt;Guid, bool&gt; form of navigation data; when true, SendEmail
        /// goes through the estimate service and then updates the estimate status.
        /// </summary>
        bool IsEstimate;
        /// <summary>
        /// Estimate key used for both the send call and the local status updates; it stays default
        /// when the email was not opened for an estimate.
        /// </summary>
        Guid estimateId;
        /// <summary>
        /// The view model of the page that opened this one, captured in PreviousPageViewModel;
        /// EstimateStatusChangedToSubmitted reads it to decide which UpdateEstimates message to
        /// send.
        /// </summary>
        object ParentInstance;
        #region NavBack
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
        #endregion

        #region FromEmail
        ValidatableObject<string> fromEmail;
        public ValidatableObject<string> FromEmail
        {
            get { return fromEmail; }
            set
            {
                fromEmail = value;
                RaisePropertyChanged(() => FromEmail);
            }
        }
        #endregion
        #region ToEmail
        ValidatableObject<string> toEmail;
        public ValidatableObject<string> ToEmail
        {
            get { return toEmail; }
            set
            {
                toEmail = value;
                RaisePropertyChanged(() => ToEmail);
            }
        }
        #endregion
        #region Subject
        ValidatableObject<string> subject;
        public ValidatableObject<string> Subject
        {
            get { return subject; }
            set
            {
                subject = value;
                RaisePropertyChanged(() => Subject);
            }
        }
        #endregion
        #region ContentBody
        ValidatableObject<string> contentBody;
        public ValidatableObject<string> ContentBody
        {
            get { return contentBody; }
            set
            {
                contentBody = value;
                RaisePropertyChanged(() => ContentBody);
            }
        }
        #endregion

        #region Attachments
        ObservableCollection<Attachment> attachments;
        public ObservableCollection<Attachment> Attachments
        {
            get { return attachments; }
            set 
            { 
                attachments = value;

                // Numbers the items 0, 1, 2… in list order each time a new collection is assigned;
                // RemoveAttachment repeats this so the indexes stay contiguous after a removal.
                int automationIndex = 0;
                if (attachments != null) attachments.ForEach(x => x.AutomationIndex = automationIndex++);

                RaisePropertyChanged(() => Attachments); 
            }
        }
        #endregion
        #region PickerOption
        bool pickerOption;
        public bool PickerOption
        {
            get { return pickerOption; }
            set { pickerOption = value; RaisePropertyChanged(() => PickerOption); }
        }
        #endregion
        #region BackPressed
        /// <summary>
        /// Each of these command properties builds a new Command on every read, so the bound view
        /// holds whichever instance it read last.
        /// </summary>
        public ICommand BackPressed => new Command(async () => await Back());
        #endregion

        #region SendEmailCommand
        public ICommand SendEmailCommand => new Command(async () => await SendEmail());
        #endregion

        #region Attachment
        /// <summary>
        /// The option argument comes from the view and picks the attachment source in
        /// Attachment(option).
        /// </summary>
        public ICommand AttachmentCommand => new Command<FilePickerOption>(async (option) => await Attachment(option));
        #endregion
        #region RemoveAttachment
        public ICommand RemoveAttachmentCommand => new Command<Attachment>((attachment) => RemoveAttachment(attachment));
        #endregion
        #region OpenAttachment
        public ICommand OpenAttachmentCommand => new Command<Attachment>((attachment) => OpenAttachment(attachment));
        #endregion
        #endregion
        #region UnfocusedCommand
        public ICommand UnfocusedCommand => new Command<EmailViewControl>((control) => Unfocused(control));
        #endregion
        #region Ctors

        /// <summary>
        /// The media and file utility services are resolved from DependencyService, while the email
        /// and estimate services are passed in by the caller.
        /// </summary>
        public EmailViewModel(
            IEmailService emailService,
            IEstimateService estimateService)
        {
            mediaService = DependencyService.Get<IMediaService>();
            this.emailService = emailService;
            this.estimateService = estimateService;
            fileUtility = DependencyService.Get<IFileUtility>();
        }
        #endregion

        #region Initialize
        /// <summary>
        /// AddValidations runs first so the four validatable fields exist before values are
        /// assigned to them. The type of navigationData picks the source: Tuple&lt;Guid, string&gt;
        /// loads from the email service, a Guid alone (FinishPay's work order ID) loads that work
        /// order's invoice email the same way, and Tuple&lt;Guid, bool&gt; loads an estimate email
        /// and sets IsEstimate from the bool. Any other value leaves the fields empty.
        /// </summary>
        public override async Task Initialize(object navigationData = null)
        {
            IsBusy = true;
            NavBackTitle = AppResources.CancelNavTitle;
            backTaps = 0;
            AddValidations();
            if (navigationData is Guid workOrderId)
                navigationData = Tuple.Create(workOrderId, "Invoice");
            if (navigationData is Tuple<Guid, string> tuple)
            {
                var emailData = await emailService.GetEmailContent(tuple.Item1, tuple.Item2);
                if (emailData != null)
                {
                    FromEmail.Value = Convert.ToString(emailData.From);
                    ToEmail.Value = Convert.ToString(emailData.To);
                    Subject.Value = Convert.ToString(emailData.Subject);
                    ContentBody.Value = Convert.ToString(emailData.Body);
                    // Attachments is replaced with an empty collection before the copy, so later
                    // Add calls have a list to add to even when the email has no attachments;
                    // items loaded here get CanDelete false, unlike the ones the user adds. When
                    // emailData is null the fields stay empty and Attachments keeps its earlier
                    // value.
                    Attachments = new ObservableCollection<Attachment>();
                    if (emailData.Attachments.Count > 0)
                    {
                        Attachments = emailData.Attachments.Select(x => new Attachment
                        {
                            Name = x.Name,
                            Content = x.Content,
                            CanDelete = false
                        }).ToObservableCollection();
                    }
                }
            }
            else if (navigationData is Tuple<Guid, bool> tupleEstimate)
            {
                IsEstimate = tupleEstimate.Item2;
                estimateId = tupleEstimate.Item1;
                var emailData = await estimateService.GetEmailContent(tupleEstimate.Item1);
                if (emailData != null)
                {
                    FromEmail.Value = Convert.ToString(emailData.From);
                    ToEmail.Value = Convert.ToString(emailData.To);
                    Subject.Value = Convert.ToString(emailData.Subject);
                    ContentBody.Value = Convert.ToString(emailData.Body);
                    Attachments = new ObservableCollection<Attachment>();
                    if (emailData.Attachments.Count > 0)
                    {
                        Attachments = emailData.Attachments.Select(x => new Attachment
                        {
                            Name = x.Name,
                            Content = x.Content,
                            CanDelete = false
                        }).ToObservableCollection();
                    }
                }
            }
            IsBusy = false;
        }
        #endregion

        /// <summary>
        /// Keeps a reference to the calling view model before the base class handles it.
        /// </summary>
        public override Task PreviousPageViewModel(ViewModelBase previousViewModel)
        {
            ParentInstance = previousViewModel;
            return base.PreviousPageViewModel(previousViewModel);
        }
        #region Unfocused
        /// <summary>
        /// Validates one field when it loses focus, chosen by the control value the view passes in
        /// through UnfocusedCommand.
        /// </summary>
        private void Unfocused(EmailViewControl control)
        {
            switch (control)
            {
                case EmailViewControl.FromEmail:
                    FromEmail.Validate();
                    break;
                case EmailViewControl.ToEmail:
                    // The To field has no format rule of its own, so its validity is set directly
                    // from CheckToEmail, where true means the list is empty or holds a bad
                    // address.
                    if (CheckToEmail(ToEmail.Value) || string.IsNullOrEmpty(ToEmail.Value))
                    {
                        ToEmail.IsValid = false;
                    }
                    else
                    {
                        ToEmail.IsValid = true;
                    }
                    break;
                case EmailViewControl.Subject:
                    Subject.Validate();
                    break;
                case EmailViewControl.Body:
                    {
                        // This exact markup is treated as an empty body, so clearing it first lets
                        // the required rule fail; any other markup counts as content.
                        if (ContentBody.Value == "<p><br></p>")
                        {
                            ContentBody.Value = string.Empty;
                        }
                        ContentBody.Validate();
                        break;
                    }
            }
        }
        #endregion

        #region Back
        /// <summary>
        /// Pops back to the FinishPay page unless a load or send is in progress.
        /// </summary>
        public async Task Back()
        {
            if (IsBusy)
                return;
            // A second press while the first navigation is still awaited returns here, so the page
            // is popped only once.
            if (backTaps == 0) backTaps++;
            else return;

            LoggerService.ACTrackEvent(EMAIL, "Back");
            await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            // Cleans the media service after leaving the page; the null check covers a platform
            // with no registered implementation.
            mediaService?.Clean();
            backTaps = 0;
        }
        #endregion

        /// <summary>
        /// Checks the validation the of TO Email
        /// </summary>
        /// <param name="toEmailAddresses">Comma value of Emails</param>
        /// <returns>bool value</returns>
        bool CheckToEmail(string toEmailAddresses)
        {
            if (string.IsNullOrEmpty(toEmailAddresses))
            {
                return true;
            }
            else
            {
                var isValid = false;
                // Spaces are stripped and the list is split on semicolons; empty entries, such as
                // the one after a trailing semicolon, are skipped.
                var emails = toEmailAddresses.Replace(" ", string.Empty).Split(';');
                foreach (var email in emails)
                {
                    if (!string.IsNullOrEmpty(email))
                    {
                        isValid = new IsValidEmailRule<string>().Check(email) ? false : true;
                        if (isValid)
                            break;
                    }
                }
                return isValid;
            }
        }

        #region SendEmail
        /// <summary>
        /// Checks connectivity, gathers every validation error into one newline-separated alert,
        /// and only sends when there are none.
        /// </summary>
        private async Task SendEmail()
        {
            if (!IsInternetAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.EmailOffline, "", "Ok");
                return;
            }

            LoggerService.ACTrackEvent(EMAIL, "Send Email");
            string validationMessage = string.Empty;
            // Shared check for the From and To fields, used when the combined messages below do
            // not apply; each error is added on its own line.
            Action emailValidate = () =>
            {
                if (!FromEmail.Validate())
                    validationMessage += (string.IsNullOrEmpty(validationMessage) ? "" : "\n") + FromEmail.Errors.FirstOrDefault();

                if (!ToEmail.Validate())
                {
                    validationMessage += (string.IsNullOrEmpty(validationMessage) ? "" : "\n") + toEmail.Errors.FirstOrDefault();
                    // When To is empty its required message is enough, so the format check is
                    // skipped and a second message for the same field is avoided.
                    return;
                }

                // Reached only when To is filled in; a list holding any address that fails the
                // rule adds the formatted "To" message and marks the field invalid.
                if (CheckToEmail(ToEmail.Value))
                {
                    validationMessage += (string.IsNullOrEmpty(validationMessage) ? "" : "\n") + string.Format(AppResources.EmailValidation, "To");
                    ToEmail.IsValid = false;
                }
            };
            if (!string.IsNullOrEmpty(FromEmail.Value) && !string.IsNullOrEmpty(ToEmail.Value))
            {
                // IsValidEmailRule.Check returns true for a valid address while CheckToEmail
                // returns true for an invalid list, so this branch runs only when both From and To
                // are bad and shows the single combined message in place of two.
                if (!new IsValidEmailRule<string>().Check(FromEmail.Value) && CheckToEmail(ToEmail.Value))
                {
                    validationMessage += (string.IsNullOrEmpty(validationMessage) ? "" : "\n") + AppResources.EmailsValidateValidation;
                    FromEmail.IsValid = false;
                    ToEmail.IsValid = false;
                }
                else
                {
                    emailValidate();
                }
            }
            else if (string.IsNullOrEmpty(FromEmail.Value) && string.IsNullOrEmpty(ToEmail.Value))
            {
                // Both addresses empty give one combined required message in place of two.
                validationMessage += (string.IsNullOrEmpty(validationMessage) ? "" : "\n") + string.Format(AppResources.EmailMultipleValidateValidation, "From and To emails");
                FromEmail.IsValid = false;
                ToEmail.IsValid = false;
            }
            else
            {
                // Exactly one of From and To is empty, so the shared check adds that field's
                // required message and validates the other one.
                emailValidate();
            }
            // Subject and Body are checked in every case, so the alert can list all problems at
            // once.
            if (!Subject.Validate())
                validationMessage += (string.IsNullOrEmpty(validationMessage) ? "" : "\n") + Subject.Errors.FirstOrDefault();
            // Same empty-markup rule as in Unfocused, applied here because the body may never have
            // lost focus before Send was tapped.
            if (ContentBody.Value == "<p><br></p>")
            {
                ContentBody.Value = string.Empty;
            }
            if (!ContentBody.Validate())
                validationMessage += (string.IsNullOrEmpty(validationMessage) ? "" : "\n") + ContentBody.Errors.FirstOrDefault();

            // An empty message means every check passed; otherwise nothing is sent and the user
            // sees the joined list.
            if (!string.IsNullOrEmpty(validationMessage))
            {
                await DialogService.ShowAlertAsync(validationMessage, "", "Ok");
            }
            else
            {
                IsBusy = true;
                // IsEstimate, set during Initialize, picks the service; both branches send the
                // same field values and every current attachment.
                if (IsEstimate)
                {
                    var result = await estimateService.SendEmail(new EmailContent
                    {
                        From = FromEmail.Value,
                        To = ToEmail.Value,
                        Subject = Subject.Value,
                        Body = ContentBody.Value,
                        Attachments = Attachments.ToList()
                    }, estimateId);

                    // A null result fails the comparison, so the failure alert is shown; the code
                    // is matched without regard to case, so "OK" and "ok" both count as success.
                    if (result?.Code.ToLower() == "ok")
                    {
                        await DialogService.ShowAlertAsync(AppResources.EstimateEmailSuccess, "", AppResources.OkButtonTitle);
                        // The status change and its notification run before the pop, so the
                        // estimates list is told about the change before it is shown again.
                        await EstimateStatusChangedToSubmitted();
                        await NavigationService.NavigateToPopAsync<EstimatesViewModel>();
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(AppResources.EmailFailure, "", AppResources.OkButtonTitle);
                    }
                }
                else
                {
                    var result = await emailService.SendEmail(new EmailContent
                    {
                        From = FromEmail.Value,
                        To = ToEmail.Value,
                        Subject = Subject.Value,
                        Body = ContentBody.Value,
                        Attachments = Attachments.ToList()
                    });
                    if (result?.Code.ToLower() == "ok")
                    {
                        await DialogService.ShowAlertAsync(AppResources.EmailSuccess, "", AppResources.OkButtonTitle);
                        // A plain email success moves to the FinishPay page rather than popping
                        // this one.
                        await NavigationService.NavigateToPageAsync<FinishPayViewModel>();
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(AppResources.EmailFailure, "", AppResources.OkButtonTitle);
                    }
                }
                IsBusy = false;
            }
        }
        #endregion
        #region EstimateStatusChangedToSubmitted
        /// <summary>
        /// After an estimate email is sent, moves the estimate from Open to Submitted in both local
        /// stores and tells the estimates screen to refresh.
        /// </summary>
        private async Task EstimateStatusChangedToSubmitted()
        {
            // Both statuses are looked up by code; if Submitted cannot be found nothing is changed
            // or sent.
            var estimateSubmittedStatus = await DataManager.Instance.EstimateService.GetEstimateStatus("Submitted");
            var estimateOpenStatus = await DataManager.Instance.EstimateService.GetEstimateStatus("Open");
            if (estimateSubmittedStatus != null)
            {
                var estimateLite = await DataManager.Instance.EstimateLiteService.GetWithChildren(estimateId);
                // The lite record is matched by status code and the full record below by status
                // ID, because each store keeps the status in a different form.
                if (estimateLite != null && estimateLite.StatusCode == "Open")
                {
                    await DataManager.Instance.EstimateLiteService.UpdateEstimateStatusLocally(
                            estimateSubmittedStatus.Code, estimateId);
                }
                var estimate = await DataManager.Instance.EstimateService.GetWithChildren(estimateId); ;
                if (estimate != null && (estimate?.StatusID == estimateOpenStatus?.ID))
                {
                    await DataManager.Instance.EstimateService.UpdateEstimateStatusLocally(
                        estimateSubmittedStatus.Code, estimateSubmittedStatus.ID, estimateId);
                }

                // The message carries the work order, the helper flag, whether the list is for a
                // job site, and the matching ID: the job site ID when IsJobSite is true, otherwise
                // the ticket ID. No message is sent when the caller was not an EstimatesViewModel.
                if (ParentInstance is EstimatesViewModel estimatesViewModel && estimatesViewModel?.IsJobSite == true)
                {
                    MessagingCenter.Send<EmailViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates",
                        new Tuple<WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, true, estimatesViewModel.JobsiteID));

                }
                else if (ParentInstance is EstimatesViewModel estimatesViewModel1)
                {
                    MessagingCenter.Send<EmailViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates",
                        new Tuple<WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, false, estimatesViewModel1.TicketID));
                }
            }
        }
        #endregion

        #region AddValidations
        /// <summary>
        /// From gets both a required rule and a format rule; To gets only the required rule because
        /// CheckToEmail checks its format, since it may hold several addresses.
        /// </summary>
        private void AddValidations()
        {
            FromEmail = new ValidatableObject<string>();
            FromEmail.Validations.Add(new IsNotNullOrEmptyRule<string>() { ValidationMessage = string.Format(AppResources.EmailRequiredValidation, "From") });
            FromEmail.Validations.Add(new IsValidEmailRule<string>() { ValidationMessage = string.Format(AppResources.EmailValidation, "From") });
            ToEmail = new ValidatableObject<string>();
            ToEmail.Validations.Add(new IsNotNullOrEmptyRule<string>() { ValidationMessage = string.Format(AppResources.EmailRequiredValidation, "To") });
            Subject = new ValidatableObject<string>();
            Subject.Validations.Add(new IsNotNullOrEmptyRule<string>() { ValidationMessage = string.Format(AppResources.RequiredValidation, AppResources.EmailSubject) });
            ContentBody = new ValidatableObject<string>();
            ContentBody.Validations.Add(new IsNotNullOrEmptyRule<string>() { ValidationMessage = string.Format(AppResources.RequiredValidation, AppResources.EmailBody) });
        }
        #endregion

        #region Attachment
        /// <summary>
        /// Runs the source the user chose and then flips PickerOption, publishing the new value as
        /// "PickerDailog"; the flip and the message happen for any option, including ones with no
        /// case here.
        /// </summary>
        private async Task Attachment(FilePickerOption option)
        {
            LoggerService.ACTrackEvent(EMAIL, "Attachment");
            switch (option)
            {
                case FilePickerOption.Document:
                    await DocumentPicker();
                    break;
                case FilePickerOption.Gallery:
                    await OpenGalleryAsync();
                    break;
                case FilePickerOption.TakePicture:
                    await TakePictureAsync();
                    break;
            }

            PickerOption = !PickerOption;
            MessagingCenter.Send(this, "PickerDailog", PickerOption);
        }
        #endregion
        #region RemoveAttachment
        /// <summary>
        /// A null argument removes nothing, but the remaining items are still renumbered.
        /// </summary>
        private void RemoveAttachment(Attachment attachment)
        {
            LoggerService.ACTrackEvent(EMAIL, "Remove Attachment");
            if (attachment != null)
            {
                Attachments.Remove(attachment);
            }

            // Renumbers the remaining items from 0 so they match the order the Attachments setter
            // would give.
            int automationIndex = 0;
            if (Attachments == null) return;
            Attachments.ForEach(x => x.AutomationIndex = automationIndex++);
        }
        #endregion
        #region OpenAttachment
        /// <summary>
        /// Opens an attachment in a viewer chosen by its file name and by platform.
        /// </summary>
        private async void OpenAttachment(Attachment attachment)
        {
            LoggerService.ACTrackEvent(EMAIL, "Open Attachment");
            string filePath;
            // An attachment whose ImagePath is "pdf.png" is written from its bytes into a freshly
            // cleared "EmailAttachment" folder, and that saved path is used; any other attachment
            // uses its existing FilePath.
            if (attachment.ImagePath == "pdf.png")
            {
                fileUtility.DeleteDirectory("EmailAttachment");
                filePath = fileUtility.SaveFile("EmailAttachment", attachment.Name, attachment.Content);
            }
            else
            {
                filePath = attachment.FilePath;
            }
            // The suffix check is case sensitive, so only names ending in lowercase ".pdf" go to
            // the PDF viewer, which reads the bytes from memory rather than from filePath.
            if (attachment.Name.EndsWith(".pdf"))
            {
                var streamWithName = Tuple.Create(
                        (Stream)new MemoryStream(attachment.Content), attachment.Name);
                await NavigationService.NavigateToAsync<PdfViewerViewModel>(streamWithName);
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // On Android other files are handed to the platform file utility by path.
                DependencyService.Get<IFileUtility>().OpenDocument(filePath);
            }
            else
            {
                // Elsewhere the path and name go to the image web view page.
                var WebpageWithName = Tuple.Create(filePath, attachment.Name);
                await NavigationService.NavigateToAsync<ImageWebViewModel>(WebpageWithName);
            }
        }
        #endregion

        #region OpenDocument
        /// <summary>
        /// Opens a file by path with the Xamarin.Essentials launcher; any exception is swallowed,
        /// so a failure shows nothing to the user.
        /// </summary>
        private async void OpenDocument(string path)
        {
            try
            {
                await Xamarin.Essentials.Launcher.OpenAsync(new Xamarin.Essentials.OpenFileRequest
                {
                    File = new Xamarin.Essentials.ReadOnlyFile(path)
                });
            }

            catch { }
        }
        #endregion

        #region PickDocument
        async Task DocumentPicker()
        {
            try
            {
                // A null result adds nothing.
                var data = await CrossFilePicker.Current.PickFile();
                if (data != null)
                {
                    // The picked file's bytes, name and path are copied in and it is marked
                    // deletable. This path does not go through CheckUploadLimit or the
                    // duplicate-name check that gallery picks use.
                    Attachment Attach = new Attachment
                    {
                        Content = data.DataArray,
                        Name = data.FileName,
                        FilePath = data.FilePath,
                        CanDelete = true
                    };
                    Attachments.Add(Attach);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Info("EmailViewModel >> DocumentPicker >> " + ex.StackTrace);
                LoggerService.ACTrackError(ex, new Dictionary<string,string> { { "Method","EmailViewModel >> "+ nameof(DocumentPicker) } });
            }
        }
        #endregion
        #region TakePicture
        /// <summary>
        /// Captures a photo, compresses it through the media service, and adds it when a path comes
        /// back.
        /// </summary>
        private async Task TakePictureAsync()
        {
            await CrossMedia.Current.Initialize();

            // Without a usable camera the user gets a failure alert and no permission prompt.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DialogService.ShowAlertAsync(AppResources.OperationFailed, "", AppResources.OkButtonTitle);
                return;
            }

            MediaFile file = null;
            try
            {
                // IsBusy is set only once permissions are granted; the finally block clears it on
                // every path.
                if (await AskForCameraPermissions())
                {
                    IsBusy = true;
                    file = await CrossMedia.Current.TakePhotoAsync(
                        new StoreCameraMediaOptions { CompressionQuality = 90 });
                    if (file != null)
                    {
                        // The compressed result is added only when it has a non-empty
                        // AttachmentPath; otherwise the photo is dropped without a message.
                        TicketAttachment attachment = mediaService?.GetCompressedImage(file?.Path);
                        if (attachment != null && !string.IsNullOrEmpty(attachment.AttachmentPath))
                        {
                            UpdateImageGrid(attachment);
                        }
                        file?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.Info("EmailViewModel >> TakePictureAsync >> " + ex.StackTrace);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "EmailViewModel >> " + nameof(TakePictureAsync) } });
                // After a failure, the settings prompt is offered only when the camera or storage
                // permission is missing; other errors are only logged.
                var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

                if (await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>() != PermissionStatus.Granted
                   || storagePermissions != PermissionStatus.Granted)
                {
                    if (await DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
                // CrossMedia is initialized again after the failure.
                await CrossMedia.Current.Initialize();
                file?.Dispose();
                file = null;
            }
            finally
            {
                // Runs after both success and failure, so the busy indicator never stays on from
                // this method.
                IsBusy = false;
                file?.Dispose();
            }
        }
        #endregion
        #region OpenGallery
        /// <summary>
        /// Opens the gallery; the picked files arrive later through OnMediaPickCompleted, not from
        /// this call.
        /// </summary>
        private async Task OpenGalleryAsync()
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DialogService.ShowAlertAsync(AppResources.OperationFailed, "", AppResources.OkButtonTitle);
                return;
            }

            try
            {
                if (await AskForPermissions())
                {
                    // Removing before adding keeps exactly one subscription even when the gallery
                    // is opened several times.
                    mediaService.OnMediaPickedCompleted -= OnMediaPickCompleted;
                    mediaService.OnMediaPickedCompleted += OnMediaPickCompleted;
                    IsBusy = true;
                    // IsBusy stays true after this returns; OnMediaPickCompleted, or the catch
                    // below, clears it.
                    await mediaService?.OpenGallery();
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                LoggerService.Info("EmailViewModel >> OpenGalleryAsync >> " + ex.StackTrace);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "EmailViewModel >> " + nameof(OpenGalleryAsync) } });
                if (await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>() != PermissionStatus.Granted)
                {
                    if (await DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
            }
        }
        #endregion
        #region On Pick Completed
        /// <summary>
        /// Handles one gallery result: trims it to the upload limit, skips duplicates and over-long
        /// names, and adds the rest.
        /// </summary>
        private async void OnMediaPickCompleted(object sender, IList<TicketAttachment> e)
        {
            // Unsubscribes first, so this result is handled once and the next gallery open
            // subscribes again.
            mediaService.OnMediaPickedCompleted -= OnMediaPickCompleted;
            var filesToUpload = await CheckUploadLimit(e);
            int size = 0;

            for (int i = 0; i < filesToUpload?.Count; i++)
            {
                // Names are matched exactly against current attachments; each match is counted and
                // not added again.
                if (Attachments.Any(x => x.Name == filesToUpload[i].Name))
                {
                    size += 1;
                    continue;
                }
                // Names longer than 100 characters show an alert each time and are skipped, and
                // they are not counted as duplicates.
                if (filesToUpload[i].Name.Length > 100)
                {
                    await DialogService.ShowAlertAsync(AppResources.FileNameAlert, "", AppResources.OkButtonTitle);
                    continue;
                }
                UpdateImageGrid(filesToUpload[i]);
            }
            IsBusy = false;

            // One summary alert covers all duplicates, singular for one and plural for more; for
            // example, two repeated names show DuplicateImages. On iOS it waits 800 ms first.
            if (size > 0)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Task.Delay(800);
                }
                var Message = size == 1 ? AppResources.DuplicateImage : AppResources.DuplicateImages;
                await DialogService.ShowAlertAsync(Message, "", AppResources.OkButtonTitle);
            }
        }
        #endregion
        #region CheckUploadLimit
        /// <summary>
        /// Returns the selection trimmed so the total stays within
        /// ConstantVariables.MaxUploadLimit, alerting whenever the limit would be passed.
        /// </summary>
        async Task<List<TicketAttachment>> CheckUploadLimit(IList<TicketAttachment> e)
        {
            var selectedFiles = e?.ToList();

            // With a null Attachments or a null selection the sum is null, the comparison is
            // false, and the selection is returned unchanged.
            if ((Attachments?.Count + selectedFiles?.Count) > ConstantVariables.MaxUploadLimit)
            {
                var remainingFileCount = ConstantVariables.MaxUploadLimit - Attachments?.Count;
                // For example, with a limit of 5, three attachments and four picks, 7 > 5 gives 2
                // remaining, so the first two picks are kept. When the list already holds more
                // than the limit, remaining is negative and the picks are not trimmed, though the
                // alert still shows.
                if (remainingFileCount >= 0 && remainingFileCount < selectedFiles?.Count)
                    selectedFiles = selectedFiles?.Take(remainingFileCount.GetValueOrDefault()).ToList();
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Task.Delay(800);
                }
                await DialogService.ShowAlertAsync(string.Format(AppResources.UploadLimitAlert, ConstantVariables.MaxUploadLimit), "", AppResources.OkButtonTitle);
            }
            // A null input comes back as null, and the caller's loop then runs zero times.
            return selectedFiles?.ToList();
        }
        #endregion
        #region AskForPermissions
        /// <summary>
        /// Returns true only when both storage and photos permissions end up granted.
        /// </summary>
        private async Task<bool> AskForPermissions()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                var photosPermission = await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>();

                // If either permission is missing, both are requested again, and the results
                // replace the checked values.
                if (storagePermissions != PermissionStatus.Granted || photosPermission != PermissionStatus.Granted)
                {
                    storagePermissions = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                    photosPermission = await CrossPermissions.Current.RequestPermissionAsync<PhotosPermission>();
                }
                // Still missing after the request: the user may open app settings, and false is
                // returned either way.
                if (storagePermissions != PermissionStatus.Granted || photosPermission != PermissionStatus.Granted)
                {
                    if (await DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {

                LoggerService.Info("EmailViewModel >> AskForPermissions >> " + ex.StackTrace);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "EmailViewModel >> " + nameof(AskForPermissions) } });

                // After an exception only the photos permission is checked before the settings
                // prompt; the result is always false.
                if (await CrossPermissions.Current.CheckPermissionStatusAsync<PhotosPermission>() != PermissionStatus.Granted)
                {
                    if (await DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
                return false;
            }
        }
        #endregion
        #region AskForCameraPermissions
        /// <summary>
        /// Same flow as AskForPermissions, with the camera permission in place of photos.
        /// </summary>
        private async Task<bool> AskForCameraPermissions()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                var cameraPermission = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();

                if (storagePermissions != PermissionStatus.Granted || cameraPermission != PermissionStatus.Granted)
                {
                    storagePermissions = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                    cameraPermission = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                }
                if (storagePermissions != PermissionStatus.Granted || cameraPermission != PermissionStatus.Granted)
                {
                    if (await DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {

                LoggerService.Info("EmailViewModel >> AskForCameraPermissions >> " + ex.StackTrace);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "EmailViewModel >> " + nameof(AskForCameraPermissions) } });

                var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

                // After an exception, the settings prompt is offered when either the camera or the
                // storage permission is missing; the result is always false.
                if (await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>() != PermissionStatus.Granted
                    || storagePermissions != PermissionStatus.Granted)
                {
                    if (await DialogService.ShowOptionsAlertAsync(AppResources.OperationFailed, AppResources.PermissionsAlertTitle, AppResources.SettingsTitle, AppResources.CancelNavTitle))
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Converts a media-service attachment into an email attachment and appends it; a null file
        /// is ignored.
        /// </summary>
        private void UpdateImageGrid(TicketAttachment file)
        {
            if (file == null)
                return;

            // A file with no name gets "image/<new guid>.jpg", so unnamed photos never share a
            // name; added items are always deletable.
            var attachment = new Attachment
            {
                Content = file.FileStream,
                Name = !string.IsNullOrEmpty(file.Name) ? file.Name : string.Format("image/{0}.jpg", Guid.NewGuid()),
                FilePath = file.AttachmentPath,
                CanDelete = true
            };

            Attachments.Add(attachment);
            // Clears the busy flag set by the camera or gallery path once an item has been added.
            IsBusy = false;
        }
    }
}
