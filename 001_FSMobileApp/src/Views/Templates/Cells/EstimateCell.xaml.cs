/*
 * Builds and runs the per-row action popup for an estimate shown in a list. OpenRowActionPopup
 * stores the tapped estimate in a field and fills RowActionsRadioList with the actions allowed by
 * the estimate status, the appointment status and codes, the assigned user and the Editable flag.
 * SelectedRowAction then reads that stored estimate, so the popup must be opened before an action
 * can be chosen. It loads the full estimate locally, falling back to the server when online, and
 * navigates to the edit, view, presentation, PDF or email screen, driving the host's busy
 * indicator through a bound command. The nested template builds each popup entry in code and
 * routes its tap back to SelectedActionCommand.
 */
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Dialog;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.Navigation;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using EstimateLite = FSMobileApp.Models.Estimate.EstimateLite;

namespace FSMobileApp.Views.Templates.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimateCell : ContentView
    {
        public EstimateCell()
        {
            InitializeComponent();
            // NavigationService is readonly, so this constructor is the only place it is set;
            // every navigation in the cell goes through this one resolved instance.
            NavigationService = ViewModelLocator.Resolve<INavigationService>();
        }

        /// <summary>
        /// Re-entrancy guard for SelectedRowAction: 0 means no action is running. It becomes 1 when
        /// an action starts, and each early return after that point, plus the normal end, sets it
        /// back to 0.
        /// </summary>
        private int rowActionTaps;
        /// <summary>
        /// Set by OpenRowActionPopup and read by SelectedRowAction; it stays null until a popup has
        /// been opened at least once.
        /// </summary>
        private EstimateLite estimate;
        /// <summary>
        /// Replaced as a whole each time a popup opens rather than cleared and refilled, and the
        /// setter raises a change notification so the bound popup list picks up the new collection.
        /// </summary>
        private ObservableCollection<RadioStaticList> rowActionsRadioList = new ObservableCollection<RadioStaticList>();
        public ObservableCollection<RadioStaticList> RowActionsRadioList
        {
            get { return rowActionsRadioList; }
            set
            {
                rowActionsRadioList = value;
                OnPropertyChanged("RowActionsRadioList");
            }
        }

        /// <summary>
        /// Select item command
        /// </summary>
        public ICommand SelectedActionCommand => new Command<RadioStaticList>(async item => await SelectedRowAction(item));
        protected readonly INavigationService NavigationService;

        /// <summary>
        /// Open more actions command
        /// </summary>
        public ICommand OpenPopUpCommand => new Command<EstimateLite>((Item) => { OpenRowActionPopup(Item); });

        /// <summary>
        /// View detail command binding
        /// </summary>
        public ICommand ViewHistoryCommand
        {
            get => (ICommand)GetValue(ViewHistoryCommandProperty);
            set => SetValue(ViewHistoryCommandProperty, value);
        }

        /// <summary>
        /// Open Notes command binding
        /// </summary>
        public ICommand OpenNoteCommand
        {
            get => (ICommand)GetValue(OpenNoteCommandProperty);
            set => SetValue(OpenNoteCommandProperty, value);
        }

        /// <summary>
        /// Activate busy indicator command command binding
        /// </summary>
        public ICommand RunBusyIndicatorCommand
        {
            get => (ICommand)GetValue(RunBusyIndicatorCommandProperty);
            set => SetValue(RunBusyIndicatorCommandProperty, value);
        }

        /// <summary>
        /// Editable binding
        /// </summary>
        public bool Editable
        {
            get => (bool)GetValue(EditableProperty);
            set => SetValue(EditableProperty, value);
        }

        /// <summary>
        /// JobSite Estimate binding
        /// </summary>
        public bool IsJobSiteEstimate
        {
            get => (bool)GetValue(IsJobSiteEstimateProperty);
            set => SetValue(IsJobSiteEstimateProperty, value);
        }

        /// <summary>
        /// Status action visibility binding
        /// </summary>
        public bool StatusActionVisible
        {
            get => (bool)GetValue(StatusActionVisibleProperty);
            set => SetValue(StatusActionVisibleProperty, value);
        }

        /// <summary>
        /// Default is the main display width, taken when the static property is created.
        /// </summary>
        public double ChangeWidth
        {
            get => (double)GetValue(ChangeWidthProperty);
            set => SetValue(ChangeWidthProperty, value);
        }

        /// <summary>
        /// Change callback that ignores any bindable that is not an EstimateCell and otherwise
        /// re-raises the RunBusyIndicatorCommand notification on that cell.
        /// </summary>
        private static void OnCommandPropertyChanged(BindableObject bindable, ICommand oldValue, ICommand newValue)
        {
            if (!(bindable is EstimateCell control))
            {
                return;
            }

            control.OnCommandChanged();
        }

       private void OnCommandChanged()
        {
            OnPropertyChanged(nameof(RunBusyIndicatorCommand));
        }

        /// <summary>
        /// Open Row Actions Popup
        /// </summary>
        public async Task OpenRowActionPopup(EstimateLite item)
        {
            if (item == null)
                return;

            estimate = item;
           
            // The user ID is turned into a string because it is later looked for as a substring of
            // the estimate's AssignedUserID.
            var tech = ViewModelLocator.Resolve<IConfigurationService>()?.UserInfo?.ID;
            string TechId = Convert.ToString(tech);
            bool canEdit = false;
            bool canPresent = false;
            bool pdf = false;
            bool email = false;
            // Edit, present, PDF and email rights are worked out only for an editable cell; a
            // non-editable cell leaves all four false and shows just the view entry.
            if (estimate != null && Editable)
            {
                var actionToShowPDFEmail = new List<string> { "Open", "Submitted", "Approved", "Declined", "Converted" };
                var actionsToShowPDFEmail1 = new List<string>();
                actionsToShowPDFEmail1.Add("Open");
                actionsToShowPDFEmail1.Add("Submitted");
                actionsToShowPDFEmail1.Add("Approved");
                actionsToShowPDFEmail1.Add("Declined");
                actionsToShowPDFEmail1.Add("Converted");
                var actionsToShowChangeEstimate = new List<string> { "Open", "Submitted", "Approved", "Declined", "Expired" };
                var actionsToShowSubChangeEstimate = new List<string> { "Open", "Submitted", "Approved", "Declined" };
                // Null is a listed value, so an estimate with no appointment substatus still
                // passes the substatus check below.
                var actionsToShowPresentEstimate = new List<string> { "open", "working", "techreceived", "dispatched", "assigned", null };
                var actionsToShowPresentEstimate2 = new List<string>();
                actionsToShowPresentEstimate2.Add("open");
                actionsToShowPresentEstimate2.Add(null);
                // The lowercased ID is written back onto the list item itself before the Contains
                // check against TechId.
                estimate.AssignedUserID = estimate.AssignedUserID?.ToLower();
                // Appointment status and substatus are lowercased before matching, but StatusCode
                // is matched exactly as stored. Example: status "Open", substatus "Working", no
                // assigned user and StatusCode "Expired" passes every gate, so canEdit becomes
                // true, but canPresent stays false because "Expired" is not in the present list.
                if (actionsToShowPresentEstimate2.Contains(estimate?.UserAppointmentStatusCode?.ToLower()))
                {
                    if (actionsToShowPresentEstimate.Contains(estimate?.UserAppointmentSubStatusCode?.ToLower()))
                    {
                        if (string.IsNullOrEmpty(estimate.AssignedUserID) || estimate.AssignedUserID.Contains(TechId))
                        {
                            if (actionsToShowSubChangeEstimate.Contains(estimate.StatusCode))
                            {
                                canPresent = true;

                            }
                            if (actionsToShowChangeEstimate.Contains(estimate.StatusCode))
                            {

                                canEdit = true;
                            }
                        }
                    }
                }
                // PDF and email rights depend only on StatusCode, not on the appointment checks
                // above. Both lists hold the same five statuses, so an "Expired" estimate gets
                // neither entry.
                if (actionToShowPDFEmail.Contains(estimate.StatusCode))
                {
                    pdf = true;
                }
                if (actionsToShowPDFEmail1.Contains(estimate.StatusCode))
                {
                    email = true;
                }
            }
            // The entries are added in a fixed order: PDF, Email, View, Edit, Present. Each action
            // keeps its own AutomationIndex whichever others are shown, so the automation IDs
            // built in the template stay stable. For an editable cell, View is always added.
            if (!Editable)
            {
                RowActionsRadioList = new ObservableCollection<RadioStaticList>{
                    new RadioStaticList { Title = AppResources.ViewEquipment, IsSelected = true, Icon= MaterialIcon.Visibility, AutomationIndex=1}
                };

            }
            else
            {
                RowActionsRadioList = new ObservableCollection<RadioStaticList>();
                if (pdf)
                {
                    RowActionsRadioList?.Add(new RadioStaticList { Title = AppResources.PDFTitle, IsSelected = true, Icon = MaterialIcon.Document, AutomationIndex=0});
                }
                if (email)
                {
                    RowActionsRadioList?.Add(new RadioStaticList { Title = AppResources.MBEmail, IsSelected = true, Icon = MaterialIcon.Email, AutomationIndex=1});
                }
                RowActionsRadioList?.Add(new RadioStaticList { Title = AppResources.ViewEquipment, IsSelected = true, Icon = MaterialIcon.Visibility, AutomationIndex=2});
                if (canEdit)
                {
                    RowActionsRadioList?.Add(new RadioStaticList { Title = AppResources.EditOption, IsSelected = true, Icon = MaterialIcon.Edit, AutomationIndex=3 });
                }

                if (canPresent)
                {

                    RowActionsRadioList?.Add(new RadioStaticList { Title = AppResources.MBPresentEstimate, IsSelected = true, Icon = MaterialIcon.Present, AutomationIndex=4 });
                }
            }
            // Toggles rather than sets, so opening the same row again closes its popup.
            item.IsOpenPopup = !item.IsOpenPopup;
        }

        /// <summary>
        /// Selected more action in popup
        /// </summary>
        public async Task SelectedRowAction(RadioStaticList item)
        {
            // A second tap while an action is still awaiting returns at once, so the same
            // navigation or download cannot start twice.
            if (rowActionTaps == 0)
            {
                rowActionTaps += 1;
            }
            else
            {
                return;
            }

            // The popup is closed before any await so it does not stay on screen while data loads
            // or a dialog shows.
            estimate.IsOpenPopup = false;
            var configuration = ViewModelLocator.Resolve<IConfigurationService>();
            var estimateService = ViewModelLocator.Resolve<IEstimateService>();
            var dialogService = ViewModelLocator.Resolve<IDialogService>();
            Estimate estimateSaved;
            // Only Edit and Present on an Approved, Submitted or Declined estimate ask first. The
            // status code is put into the warning text, and answering No resets the guard and
            // cancels the action.
            if (Editable)
            {
                if (item.Title == AppResources.EditOption || item.Title == AppResources.MBPresentEstimate)
                {
                    var EstimateStatus = new List<string> { "Approved", "Submitted", "Declined" };
                    if (EstimateStatus.Contains(estimate.StatusCode))
                    {
                        var message = item.Title == AppResources.EditOption ? AppResources.MBEstimateEditWarning : AppResources.MBEstimatePresentWarning;
                        var alreadyAction = await dialogService?.ShowOptionsAlertAsync(string.Format(message, estimate.StatusCode), "", AppResources.Yes, AppResources.No);
                        if (!alreadyAction)
                        {
                            rowActionTaps = 0;
                            return;
                        }
                    }
                }
            }
            // The local copy is tried first; the server is used only when nothing is stored
            // locally.
            estimateSaved = await DataManager.Instance.EstimateService.GetEstimateWithOptions(estimate.EstimateID);

            // When the device is offline this block is skipped and estimateSaved stays null, which
            // the check below handles.
            if (estimateSaved == null && Utility.IsInternetConnected())
            {
                RunBusyIndicatorCommand?.Execute(true);
                estimateSaved = await estimateService?.GetEstimateFromServer(estimate.EstimateID);
                if (estimateSaved == null)
                {
                    await dialogService?.ShowAlertAsync(AppResources.MBEstimateDetailsError, "", AppResources.OkButtonTitle);
                    rowActionTaps = 0;
                    RunBusyIndicatorCommand?.Execute(false);
                    return;
                }

                // The downloaded estimate is flagged, saved locally, then read back through
                // GetEstimateWithOptions, so the screens below get the same kind of object as the
                // local-first path.
                estimateSaved.IsDownloadedFromServer = true;
                await DataManager.Instance.EstimateService.Save(new List<EvleLio.Entity.FS.Estimate.Estimate> { estimateSaved }, false);
                estimateSaved = await DataManager.Instance.EstimateService.GetEstimateWithOptions(estimate.EstimateID);
            }

            // Only Edit, View and Present need the full estimate. PDF and Email work from the
            // stored estimate's ID alone, so they carry on even when no full estimate could be
            // loaded.
            if (estimateSaved == null && (item.Title == AppResources.EditOption || item.Title == AppResources.ViewEquipment || item.Title == AppResources.MBPresentEstimate))
            {
                await dialogService?.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                RunBusyIndicatorCommand?.Execute(false);
                rowActionTaps = 0;
                return;
            }

            // Edit and View open the same option screen and differ only in the third tuple value:
            // true for edit, false for view-only. Edit also requires the cell to be editable.
            if(item.Title == AppResources.EditOption && Editable)
            { 
                await NavigationService?.NavigateToAsync<EstimateOptionViewModel>(new Tuple<Models.Ticket.WorkOrder, Estimate, bool, bool>(configuration?.WorkOrder, estimateSaved, true, false), false);
            }
            else if(item.Title == AppResources.ViewEquipment)
            {
                await NavigationService?.NavigateToAsync<EstimateOptionViewModel>(new Tuple<Models.Ticket.WorkOrder, Estimate, bool, bool>(configuration?.WorkOrder, estimateSaved, false, false), false);
            }

            else if(item.Title == AppResources.MBPresentEstimate)
            {
                // The presentation screen gets a five-value tuple whose last value passes this
                // cell's IsJobSiteEstimate flag through.
                await NavigationService?.NavigateToAsync<EstimatePresentationViewModel>(new Tuple<Models.Ticket.WorkOrder, Estimate, bool, bool, bool>(configuration?.WorkOrder, estimateSaved, false, false, IsJobSiteEstimate), false);
            }
            else if (item.Title == AppResources.PDFTitle)
            {
                // The document is fetched from the service, so PDF preview needs a connection;
                // offline it shows an alert instead.
                if (Utility.IsInternetConnected())
                {
                    await ManagePreviewActionAsync(estimate, estimateService);
                }
                else
                {
                    await dialogService?.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                }
            }
            else if(item.Title == AppResources.MBEmail)
            {
                if (Utility.IsInternetConnected())
                {
                    // The email screen receives only the estimate ID, paired with true.
                    var data = Tuple.Create(estimate.EstimateID,true);
                    await NavigationService.NavigateToAsync<EmailViewModel>(data, false);
                }
                else
                {
                    await dialogService?.ShowAlertAsync(AppResources.EmailOffline, "", AppResources.OkButtonTitle);
                }
            }
            // Reached on every branch that did not return early; it clears the busy indicator and
            // frees the guard for the next tap.
            RunBusyIndicatorCommand?.Execute(false);
            rowActionTaps = 0;
        }

        /// <summary>
        /// Keeps the inner grid exactly as wide as the space the cell is given.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            GridInnerLayout.WidthRequest = width;
        }

        /// <summary>
        /// Shows the busy indicator while the document bytes download. When the service returns
        /// null, no viewer opens and the indicator is simply turned off.
        /// </summary>
        private async Task ManagePreviewActionAsync(EstimateLite estimateLite, IEstimateService estimateService)
        {
            RunBusyIndicatorCommand?.Execute(true);
            byte[] content = await estimateService.GetDocumentContent(estimateLite.EstimateID);
            if (content != null)
            {
                // The bytes are wrapped in a MemoryStream and passed to the PDF viewer along with
                // the estimate number.
                Tuple<Stream, string> data = Tuple.Create(new MemoryStream(content) as Stream, estimateLite.EstimateNo);
                await NavigationService.NavigateToAsync<PdfViewerViewModel>(data, false);
            }
            RunBusyIndicatorCommand?.Execute(false);
        }

        /// <summary>
        /// TwoWay binding, default null.
        /// </summary>
        public static readonly BindableProperty ViewHistoryCommandProperty =
            BindableProperty.Create(nameof(ViewHistoryCommand), typeof(ICommand), typeof(EstimateCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty OpenNoteCommandProperty =
            BindableProperty.Create(nameof(OpenNoteCommand), typeof(ICommand), typeof(EstimateCell), null, BindingMode.TwoWay);

        /// <summary>
        /// OneWay: the host supplies the command and the cell only calls it, with true to show the
        /// indicator and false to hide it.
        /// </summary>
        public static readonly BindableProperty RunBusyIndicatorCommandProperty =
            BindableProperty.Create(nameof(RunBusyIndicatorCommand), typeof(ICommand), typeof(EstimateCell), null, BindingMode.OneWay);

        public static readonly BindableProperty EditableProperty = BindableProperty.Create(nameof(Editable), typeof(Boolean), typeof(EstimateCell), null, BindingMode.TwoWay);

        public static readonly BindableProperty IsJobSiteEstimateProperty =
			BindableProperty.Create(nameof(IsJobSiteEstimate), typeof(Boolean), typeof(EstimateCell), null, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly BindableProperty StatusActionVisibleProperty = BindableProperty.Create(
           propertyName: nameof(StatusActionVisible),
           returnType: typeof(bool),
           declaringType: typeof(EquipmentCell),
           defaultValue: true,
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, oldVal, newVal) =>
           {
               var cell = bindable as EquipmentCell;
               if (newVal is bool)
               {
                   var showStatusActionContainer = (bool)newVal;
               }
           });

        /// <summary>
        /// DeviceDisplay.MainDisplayInfo.Width is read once here, when the static field is set up.
        /// </summary>
        public static readonly BindableProperty ChangeWidthProperty = BindableProperty.Create(
          propertyName: nameof(ChangeWidth),
          returnType: typeof(double),
          declaringType: typeof(EquipmentCell),
          defaultValue: DeviceDisplay.MainDisplayInfo.Width,
          defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, oldVal, newVal) =>
          {
              if (bindable is EquipmentCell cell && newVal is double)
              {
                  var width = (double)newVal;
              }
          });

		private sealed partial class RadioItemTemplate
		{
			/// <summary>
			/// Chain of parent objects used to look up styles, colors, converters and named
			/// elements for the generated template.
			/// </summary>
			internal object[] parentValues;
			internal EstimateCell root;
			/// <summary>
			/// Builds one popup entry: a two-row grid with the icon in a 30-unit row and the title
			/// in a 25-unit row, covered by a transparent BoxView spanning both rows that receives
			/// the taps.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					Padding = new Thickness(5d, 0d),
					RowSpacing = 5d,
					ColumnSpacing = 0d
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });

				var iconLabel = new Label();
				// Automation IDs come from the item's AutomationIndex, for example index 2 gives
				// "EquipmentsCell_RadioList_Icon_2".
				iconLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_Icon_{0}"));
				Grid.SetRow(iconLabel, 0);
				iconLabel.Style = (Style)FindResource("MaterialIconLabelStyle");
				iconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
				iconLabel.TextColor = (Color)FindResource("GrayColor");
				iconLabel.VerticalTextAlignment = TextAlignment.Center;
				iconLabel.HorizontalTextAlignment = TextAlignment.Center;
				iconLabel.VerticalOptions = LayoutOptions.Center;
				iconLabel.HorizontalOptions = LayoutOptions.Center;
				grid.Children.Add(iconLabel);

				var titleLabel = new Label();
				titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_Title_{0}"));
				Grid.SetRow(titleLabel, 1);
				titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
				titleLabel.TextColor = Color.Black;
				titleLabel.VerticalTextAlignment = TextAlignment.Start;
				titleLabel.Style = (Style)FindResource("TabTextLabelStyle");
				grid.Children.Add(titleLabel);

				var selectArea = new BoxView();
				selectArea.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_SelectedAction_{0}"));
				Grid.SetRow(selectArea, 0);
				Grid.SetRowSpan(selectArea, 2);
				selectArea.BackgroundColor = Color.Transparent;

				var tapGesture = new TapGestureRecognizer();
				// The command source is the element named "EstimatesCell" found through the
				// parents' name scopes. Binding the parameter to "." passes the RadioStaticList
				// item itself to SelectedActionCommand.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedActionCommand", source: FindByName("EstimatesCell")));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				tapGesture.NumberOfTapsRequired = 1;
				selectArea.GestureRecognizers.Add(tapGesture);

				// IsSelected is passed through the inverse converter, so the box is disabled and
				// ignores taps only when IsSelected is false. Every entry built in
				// OpenRowActionPopup has IsSelected set to true, so all of them are tappable.
				var selectedTrigger = new DataTrigger(typeof(BoxView))
				{
					Binding = new Binding("IsSelected", converter: (IValueConverter)FindResource("InverseBool")),
					Value = "True"
				};
				selectedTrigger.Setters.Add(new Setter
				{
					Property = VisualElement.IsEnabledProperty,
					Value = false
				});
				selectArea.Triggers.Add(selectedTrigger);
				grid.Children.Add(selectArea);

				return grid;
			}

			/// <summary>
			/// Looks in each parent element's own Resources in order and returns the first match.
			/// If none has the key, it falls back to the application resources and returns null
			/// when the key is found nowhere.
			/// </summary>
			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (var value in parentValues)
					{
						if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
							return resource;
					}
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource))
					return appResource;
				return null;
			}

			/// <summary>
			/// Returns the first match from the name scope of each parent in order, or null when
			/// there are no parents or no scope holds the name.
			/// </summary>
			private object FindByName(string name)
			{
				if (parentValues == null)
					return null;
				foreach (var value in parentValues)
				{
					if (value is BindableObject bindable)
					{
						var scope = NameScope.GetNameScope(bindable);
						var found = scope?.FindByName(name);
						if (found != null)
							return found;
					}
				}
				return null;
			}
		}
    }
}
