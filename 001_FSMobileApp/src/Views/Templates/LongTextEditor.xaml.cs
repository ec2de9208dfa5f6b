/*
 * Provides a popup for viewing or editing a long piece of text, such as a description, note or
 * comment. Bindable properties push incoming values straight into the named child controls.
 * Setting IsOpen to true prepares the editor after a short delay. TextPresent holds the text the
 * popup opened with, and Cancel and Done both compare or write against it. Done hides the popup
 * and, only when Editable is true, writes the trimmed text into whichever view model type is the
 * BindingContext, with the title label's text picking the target field.
 */
using System;
using Acr.UserDialogs;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LongTextEditor : ContentView
    {
        #region Bindable Properties

        /// <summary>
        /// Title is shown through the child label named title; the callback copies every new value
        /// there, including null.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(LongTextEditor),
                                                             string.Empty, BindingMode.TwoWay,
                                                              null, (bindable, oldVal, newval) =>
                                                              {
                                                                  var control = bindable as LongTextEditor;
                                                                  if (control != null)
                                                                  {
                                                                      var newText = (string)newval;
                                                                      control.title.Text = newText;
                                                                  }
                                                              });

        /// <summary>
        /// The callback maps the new value onto the read-only label's text type: underlying value 0
        /// gives TextType.Text, and any other value gives TextType.Html.
        /// </summary>
        public static readonly BindableProperty TextTypeProperty = BindableProperty.Create("TextType", typeof(TextType), typeof(LongTextEditor),
                                                     default(TextType), BindingMode.TwoWay,
                                                      null, (bindable, oldVal, newval) =>
                                                      {
                                                          var control = bindable as LongTextEditor;
                                                          if (control != null)
                                                          {
                                                              var textTypenewText = (int)newval;
                                                              control.TextLabelAndroid.TextType = textTypenewText == 0 ? TextType.Text : TextType.Html;
                                                          }
                                                      });

        /// <summary>
        /// The default width is read from the main display once, when the class is first
        /// initialised. The callback then applies each new double value as the inner grid's
        /// WidthRequest.
        /// </summary>
        public static readonly BindableProperty ChangeWidthProperty = BindableProperty.Create("ChangeWidth", typeof(double), typeof(LongTextEditor),
                                                          DeviceDisplay.MainDisplayInfo.Width, BindingMode.OneWay,
                                                           null, (bindable, oldVal, newVal) =>
                                                           {
                                                               var control = (LongTextEditor)bindable;
                                                               if (control != null && newVal is double)
                                                               {
                                                                   var newwidthRequired = (double)newVal;
                                                                   control.GridInnerLayout.WidthRequest = newwidthRequired;
                                                               }
                                                           });

        /// <summary>
        /// Placeholder goes only to the editor, not to the read-only label.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(LongTextEditor),
                                                             string.Empty, BindingMode.OneWay,
                                                              null, (bindable, oldVal, newval) =>
                                                              {
                                                                  var control = bindable as LongTextEditor;
                                                                  if (control != null)
                                                                  {
                                                                      var newText = (string)newval;
                                                                      control.UserTextEditorAndroid.Placeholder = newText;
                                                                  }
                                                              });

        /// <summary>
        /// A change to Text updates the editor and the label together and resets the TextPresent
        /// baseline, turning null into "". Example: binding "abc" gives the editor "abc", the label
        /// "abc" and TextPresent "abc". A later Cancel then restores the editor to "abc".
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(LongTextEditor),
                                                     string.Empty, BindingMode.TwoWay,
                                                      null, (bindable, oldVal, newval) =>
                                                      {
                                                          var control = bindable as LongTextEditor;
                                                          if (control != null)
                                                          {
                                                              var newText = (string)newval;
                                                              control.UserTextEditorAndroid.Text = newText;
                                                              control.TextLabelAndroid.Text = newText;
                                                              control.TextPresent = newText != null ? newText : "" ;
                                                          }
                                                      });



        /// <summary>
        /// Editable controls whether the editor is read-only when the popup opens, and whether Done
        /// writes anything back. It has no change callback, so a change after opening takes effect
        /// only at the next FocusEditor call.
        /// </summary>
        public static readonly BindableProperty EditableProperty = BindableProperty.Create("Editable", typeof(bool), typeof(LongTextEditor), default(bool), BindingMode.OneWay);
        public bool Editable
        {
            get { return ((bool)GetValue(EditableProperty)); }
            set
            {
                SetValue(EditableProperty, value);
                OnPropertyChanged("Editable");
            }
        }

        /// <summary>
        /// Only a change to true runs FocusEditor; setting IsOpen to false does nothing here,
        /// because hiding is done through IsVisible in the button handlers.
        /// </summary>
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create("IsOpen", typeof(bool), typeof(LongTextEditor),
                                                             default(bool), BindingMode.TwoWay,
                                                              null, (bindable, oldVal, newval) =>
                                                              {
                                                                  var control = bindable as LongTextEditor;
                                                                  if (control != null && (bool)newval)
                                                                  {
                                                                      control.FocusEditor();
                                                                  }
                                                              });
        /// <summary>
        /// Runs as async void, so the IsOpen callback does not wait for it. The 100 ms delay comes
        /// before any child control is touched.
        /// </summary>
        async void FocusEditor()
        {
            await System.Threading.Tasks.Task.Delay(100);
            // MaxLength and the read-only state are copied to the editor each time the popup
            // opens, so changes to these properties apply from the next open.
            UserTextEditorAndroid.MaxLength = this.MaxLength;
            UserTextEditorAndroid.IsReadOnly = !Editable;
            if (!Editable)
            { 
                // In read-only mode only the label text is shortened with TruncateLongText at
                // MaxLength; a null label text stays null through the null-conditional chain.
                TextLabelAndroid.Text = TextLabelAndroid?.Text?.TruncateLongText(this.MaxLength);
            }
            if (Editable && Device.RuntimePlatform == "iOS")
            {
                // This block runs only when editing on iOS. The text is shortened, then any
                // trailing carriage-return or line-feed characters are stripped. Example: "note\n"
                // becomes "note\n" plus a newline, then TrimEnd leaves "note".
                UserTextEditorAndroid.Text = UserTextEditorAndroid?.Text?.TruncateLongText(this.MaxLength);
                if (!string.IsNullOrEmpty(UserTextEditorAndroid?.Text))
                {
                    UserTextEditorAndroid.Text += Environment.NewLine;
                    UserTextEditorAndroid.Text = UserTextEditorAndroid.Text?.TrimEnd(Environment.NewLine.ToCharArray());
                }
                // The cleaned iOS text becomes the new TextPresent baseline before focus is given,
                // so Cancel compares against this cleaned value and not the bound value.
                TextPresent = string.IsNullOrEmpty(UserTextEditorAndroid.Text) ? string.Empty : UserTextEditorAndroid.Text;
                UserTextEditorAndroid.Focus();
            }
        }

        /// <summary>
        /// Guid.NewGuid() runs once when the property is created, so every instance shares that
        /// same default Guid until MatID is set.
        /// </summary>
        public static readonly BindableProperty MatIDProperty = BindableProperty.Create("MatID", typeof(Guid), typeof(LongTextEditor),
                                                    Guid.NewGuid(), BindingMode.TwoWay);

        #endregion

        #region Variables

        bool isInputChange;
        double scrollContentOffset;

        /// <summary>
        /// The text the popup opened with. Cancel restores the editor to it, and the Done helper
        /// overwrites it with the trimmed result.
        /// </summary>
        private string TextPresent = string.Empty;

        #endregion

        #region Properties

        public string Title
        {

            // Each setter here calls SetValue and then OnPropertyChanged. Bindings write through
            // SetValue directly, so any logic in a CLR setter runs only when code assigns the
            // property.
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public TextType TextType
        {
            get => (TextType)GetValue(TextTypeProperty);
            set
            {
                SetValue(TextTypeProperty, value);
                OnPropertyChanged("TextType");
            }

        }

        public double ChangeWidth
        {
            get => (double)GetValue(ChangeWidthProperty);
            set
            {
                SetValue(ChangeWidthProperty, value);
            }
        }

        public string Placeholder
        {

            get => (string)GetValue(PlaceholderProperty);
            set
            {
                SetValue(PlaceholderProperty, value);
                OnPropertyChanged("Placeholder");
            }
        }

        /// <summary>
        /// The Text property: non-null values assigned through this setter are passed through
        /// TruncateLongText with the current MaxLength before being stored. Values set by a binding
        /// skip this step.
        /// </summary>
        public string Text
        {

            get => (string)GetValue(TextProperty);
            set
            {
                // The truncation uses MaxLength as it is at assignment time; setting MaxLength
                // later does not shorten text already stored.
                value = value != null ? value.TruncateLongText(this.MaxLength) : null;
                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }

        public bool IsOpen
        {

            get => (bool)GetValue(IsOpenProperty);
            set
            {
                SetValue(IsOpenProperty, value);
                OnPropertyChanged("IsOpen");
            }
        }

        public Guid MatID
        {

            get => (Guid)GetValue(MatIDProperty);
            set
            {
                SetValue(MatIDProperty, value);
                OnPropertyChanged("MatID");
            }
        }

        /// <summary>
        /// Defaults to AppConstants.LongTextEditorMaximumLength. It is applied to the editor in
        /// FocusEditor and used by every TruncateLongText call in this class.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create("MaxLength", typeof(int), typeof(LongTextEditor),
                                                                                            AppConstants.LongTextEditorMaximumLength, BindingMode.OneWay);
        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set
            {
                SetValue(MaxLengthProperty, value);
            }
        }

        /// <summary>
        /// CancelCommand and DoneCommand are bindable, but the button handlers below do not invoke
        /// them.
        /// </summary>
        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create("CancelCommand", typeof(System.Windows.Input.ICommand), typeof(Templates.LongTextEditor), null, BindingMode.OneWay);
        public System.Windows.Input.ICommand CancelCommand
        {
            get { return ((System.Windows.Input.ICommand)GetValue(CancelCommandProperty)); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public static readonly BindableProperty DoneCommandProperty = BindableProperty.Create("DoneCommand", typeof(System.Windows.Input.ICommand), typeof(Templates.LongTextEditor), null, BindingMode.OneWay);
        public System.Windows.Input.ICommand DoneCommand
        {
            get { return ((System.Windows.Input.ICommand)GetValue(DoneCommandProperty)); }
            set { SetValue(DoneCommandProperty, value); }
        }

        #endregion
        /// <summary>
        /// The constructor: the popup starts at the raw display height, and OnSizeAllocated
        /// replaces that value once layout runs.
        /// </summary>
        public LongTextEditor()
        {
            InitializeComponent();
            popupContainer.HeightRequest = DeviceDisplay.MainDisplayInfo.Height;
            CancelBtn.Clicked += OnCancelPopupClicked;
            DoneBtn.Clicked += OnDonePopupClicked;
            // The iOS length guard is attached only when the platform is iOS and Editable is
            // already true while the constructor runs.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS" && Editable)
            {
                UserTextEditorAndroid.TextChanged += UserTextEditoriOS_TextChanged;
            }
        }

        private void Reset_iOS_Editor(Editor editor, bool isScroll = false)
        {
            if (editor != null && !String.IsNullOrEmpty(editor.Text) && editor.IsReadOnly)
            {
                var height = DependencyService.Get<ITextMeter>().MeasureTextSize(editor.Text,
                          550, editor.FontSize, editor.FontFamily);
                editor.HeightRequest = height;
            }
        }

        /// <summary>
        /// Rejects any change that would make the editor longer than its MaxLength by putting back
        /// the previous text. Example: with MaxLength 5 and text "abc", pasting to get "abcdefg"
        /// reverts the text to "abc".
        /// </summary>
        private void UserTextEditoriOS_TextChanged(object sender, TextChangedEventArgs e)
        {
            var editor = (Editor)sender;
            if (!string.IsNullOrEmpty(editor?.Text))
            {
                if (editor.Text?.Length > editor.MaxLength)
                {
                    // The handler is detached around its own assignment so that setting Text back
                    // does not raise TextChanged into this method again.
                    editor.TextChanged -= UserTextEditoriOS_TextChanged;
                    editor.Text = e.OldTextValue;
                    editor.TextChanged += UserTextEditoriOS_TextChanged;
                }
            }
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
        }

        /// <summary>
        /// Called by the layout system when the view receives its size; the popup is resized to the
        /// whole screen on each call.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // MainDisplayInfo reports physical pixels, so dividing by Density gives
            // device-independent units for layout. Example: 1080 px wide at density 3 gives a
            // WidthRequest of 360.
            popupContainer.HeightRequest = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
            popupContainer.WidthRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        }

        /// <summary>
        /// Handles the Cancel button, asking for confirmation only when the user has changed
        /// something. Unchanged or null editor text closes the popup straight away.
        /// </summary>
        private async void OnCancelPopupClicked(object sender, EventArgs e)
        {
            var isCancelValid = true;
            if (UserTextEditorAndroid?.Text != null)
            {
                if (UserTextEditorAndroid?.Text != TextPresent)
                {
                    // ConfirmAsync returns true for the Yes button. Choosing No leaves the popup
                    // open with the edited text kept in place.
                    isCancelValid = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                    {
                        Title = string.Empty,
                        Message = string.Format(AppResources.CancelWarning),
                        OkText = AppResources.Yes,
                        CancelText = AppResources.No
                    });
                }
            }
            if (isCancelValid)
            {
                // On a confirmed or unneeded cancel, the popup is hidden and the editor goes back
                // to the opening text, so the edit is discarded.
                IsVisible = false;
                UserTextEditorAndroid.Text = TextPresent;
            }
        }
        /// <summary>
        /// Handles the Done button and writes the edited text back to the view model behind the
        /// popup.
        /// </summary>
        private void OnDonePopupClicked(object sender, EventArgs e)
        {
            // Reads the editor text, trims it, stores the result in TextPresent and returns it;
            // null or empty text gives "". Example: "  fix pump \n" returns "fix pump".
            string EditorText() {
                return TextPresent = string.IsNullOrEmpty(UserTextEditorAndroid?.Text) ? "" : Convert.ToString(UserTextEditorAndroid?.Text).Trim();
            };

            // The popup is hidden before the Editable check, so Done closes it in read-only mode
            // too, without writing anything.
            IsVisible = false;
            if (Editable)
            {
                // The BindingContext type checks run in order and only the first match is handled;
                // a context of any other type gets no write-back.
                if (this.BindingContext is WorkOrderDetailsViewModel workOrder)
                {
                    workOrder.IssuesFound = EditorText();
                }
                else if (this.BindingContext is MaterialRequiredItemViewModel materialrequired)
                {
                    MaterialsRequired viewModel = materialrequired.WorkTicketMaterialsRequired;
                    // For material, service, material-item, labour and service-agreement items, a
                    // title equal to the description label updates Description. Any other title
                    // updates Note.
                    if (title.Text == AppResources.DescriptionStaticLabel)
                    {
                        viewModel.Description = EditorText();
                        // Clearing the editor after the write-back means the next popup starts
                        // empty unless Text is bound again. The work order, invoice comment, paid
                        // comment and dispatch comment branches leave the editor text in place.
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                    else
                    {
                        viewModel.Note = EditorText();
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                }
                else if (BindingContext is ServiceItemViewModel serviceItem)
                {
                    if (title.Text == AppResources.DescriptionStaticLabel)
                    {
                        serviceItem.WorkTicketItemDetail.Description = EditorText();
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                    else
                    {
                        serviceItem.WorkTicketItemDetail.Note = EditorText();
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                }
                else if (BindingContext is MaterialItemViewModel materialItem)
                {
                    if (title.Text == AppResources.DescriptionStaticLabel)
                    {
                        materialItem.WorkTicketItemDetail.Description = EditorText();
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                    else
                    {
                        materialItem.WorkTicketItemDetail.Note = EditorText();
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                }
                else if (BindingContext is LabourItemViewModel labourItem)
                {
                    if (title.Text == AppResources.DescriptionStaticLabel)
                    {
                        labourItem.WorkTicketItemDetail.Description = EditorText();
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                    else
                    {
                        labourItem.WorkTicketItemDetail.Note = EditorText();
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                }
                else if (BindingContext is FinishPayViewModel finishpay)
                {
                    // The invoice comment is written only when the title matches
                    // InvoiceCommentTitle; any other title in this context saves nothing.
                    if (title.Text == AppResources.InvoiceCommentTitle)
                    {
                        finishpay.InvoiceComment = EditorText();
                    }
                }
                else if (BindingContext is TotalPaidViewModel totalpaid)
                {
                    // The old comment is compared with the trimmed text before it is replaced, so
                    // IsCommentEdited becomes true only for a real change. It is never set back to
                    // false here.
                    if (totalpaid.SelectedPaidDetailItem.Comment != EditorText())
                    {
                        totalpaid.IsCommentEdited = true;
                    }
                    totalpaid.SelectedPaidDetailItem.Comment = EditorText();
                }
                else if (BindingContext is CustomerInfoViewModel customerInfo)
                {
                    // The edited flag is set from the comparison on each Done, and then the same
                    // trimmed text goes into both HelperNoteText and AppointmentNote.
                    customerInfo.IsHelperNoteEdited = customerInfo.HelperNoteText != EditorText();
                    customerInfo.HelperNoteText = EditorText();
                    customerInfo.AppointmentNote = EditorText();
                    UserTextEditorAndroid.Text = string.Empty;
                }
                else if (BindingContext is ServiceAgreementItemViewModel serviceagreement)
                {
                    if (title.Text == AppResources.DescriptionStaticLabel)
                    {
                        serviceagreement.WorkTicketItemDetail.Description = EditorText();
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                    else
                    {
                        serviceagreement.WorkTicketItemDetail.Note = EditorText();
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                }
                else if (BindingContext is EstimateOptionViewModel estimateOptionViewModel)
                {
                    // For estimate options the title chooses among description, external note and
                    // internal note. The direct edits set IsEditChangedDirty, and a title matching
                    // none of the three changes nothing.
                    if (title.Text == AppResources.MBEstimateDescription)
                    {
                        // When IsAttachmentDescriptionEdit is true, the text goes to
                        // DescriptionEdited rather than to Estimate.Description, and
                        // IsEditChangedDirty is not set in that path.
                        if (!estimateOptionViewModel.IsAttachmentDescriptionEdit)
                        {
                            estimateOptionViewModel.Estimate.Description = EditorText();
                            estimateOptionViewModel.IsEditChangedDirty = true;
                            UserTextEditorAndroid.Text = string.Empty;
                        }
                        else
                        {
                            estimateOptionViewModel.DescriptionEdited(EditorText());
                            UserTextEditorAndroid.Text = string.Empty;
                        }
                    }
                    else if (title.Text == AppResources.MBEstimateExternalNote)
                    {
                        estimateOptionViewModel.Estimate.ExternalNote = EditorText();
                        estimateOptionViewModel.IsEditChangedDirty = true;
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                    else if (title.Text == AppResources.MBEstimateInternalNote)
                    {
                        estimateOptionViewModel.Estimate.InternalNote = EditorText();
                        estimateOptionViewModel.IsEditChangedDirty = true;
                        UserTextEditorAndroid.Text = string.Empty;
                    }
                }
                else if (BindingContext is EstimatePresentationViewModel estimatePresentation)
                {
                    // The dispatch comment is written only when the title matches
                    // DispatchCommentStaticLabel.
                    if (title.Text == AppResources.DispatchCommentStaticLabel)
                    {
                        estimatePresentation.DispatchComment = EditorText();
                    }
                }

            }
        }
    }
}
