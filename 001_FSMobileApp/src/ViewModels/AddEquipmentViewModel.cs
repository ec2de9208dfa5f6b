/*
 * Backs the page where one piece of jobsite equipment is added, edited, duplicated or only viewed
 * for a work ticket or an estimate. Initialize takes a (work order, equipment, duplicate flag)
 * tuple, loads the dropdown lists, works out the three edit flags, loads the parent estimate or
 * work ticket, fills the selections and attaches validators, in that order. The warranty list is
 * changed through the selection popup and a delete confirmation. DoneClicked copies the selections
 * into Equipment, validates, saves online or queues an offline transaction, saves locally and pops
 * back. Back navigation asks for confirmation when IsPageDirty finds changes against the equipment
 * first passed in.
 */
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Services.Equipments;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Models;
using EvleLio.Utils;
using EvleLio.Extension;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Equipment = FSMobileApp.Models.Ticket.Equipment;

namespace FSMobileApp.ViewModels
{
    public class AddEquipmentViewModel : Base.ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Re-entry guard for BackToEquipmentsView: 0 when idle, 1 while a back navigation is
        /// running, so a second tap is ignored until it finishes.
        /// </summary>
        int backTaps;
        /// <summary>
        /// Re-entry guard for DoneClicked, used the same way as backTaps; it goes back to 0 on each
        /// validation failure and at the end of a save.
        /// </summary>
        int doneTaps;

        Models.Ticket.WorkOrder workOrder;
        readonly IEquipmentService equipmentService;
        /// <summary>
        /// Keeps the navigation tuple as received, so IsPageDirty can compare the edited Equipment
        /// against Item2, the equipment first passed in.
        /// </summary>
        Tuple<Models.Ticket.WorkOrder, Models.Ticket.Equipment, bool> SelectedEquipmentTuple;
        Models.Ticket.Equipment equipment;
        Models.Ticket.WorkOrderMode mode;
        Guid ticketID;
        EvleLio.Entity.FS.WorkTicket workTicket;
        EvleLio.Entity.FS.Estimate.Estimate estimate;

        ObservableCollection<Models.Ticket.WarrantyType> warrantyCategories;
        ObservableCollection<Models.Ticket.WarrantyType> allWarrantyCategories;
        ObservableCollection<Models.Ticket.WarrantyType> selectedWarranties;

        ObservableCollection<Models.Ticket.CodeTypeSystem> users;
        ObservableCollection<Models.Ticket.EquipmentCategory> manufactureres;
        ObservableCollection<Models.Ticket.EquipmentCategory> categoryTypes;
        string selectedWarranty;
        Models.Ticket.EquipmentCategory selectedManufacturer;
        Models.Ticket.EquipmentCategory selectedType;
        Models.Ticket.CodeTypeSystem selectedUser;
        DateTime expirationDate;

        bool openPopup;
        bool showDeletePopup;
        string title;
        string message;
        Models.Ticket.WarrantyType itemToDelete;
        string cancelTitle;

        bool editable;
        bool equipmentEditable;
        bool equipmentDuplicate;
        #endregion

        #region Properties

        public Models.Ticket.Equipment Equipment
        {
            get => equipment;
            set
            {
                equipment = value;
                RaisePropertyChanged(() => Equipment);
            }
        }

        public Models.Ticket.WorkOrderMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        public Guid TicketID
        {
            get => ticketID;
            set
            {
                ticketID = value;
                RaisePropertyChanged(() => TicketID);
            }
        }

        public EvleLio.Entity.FS.WorkTicket WorkTicket
        {
            get => workTicket;
            set
            {
                workTicket = value;
                RaisePropertyChanged(() => WorkTicket);
            }
        }

        public EvleLio.Entity.FS.Estimate.Estimate Estimate
        {
            get => estimate;
            set
            {
                estimate = value;
                RaisePropertyChanged(() => Estimate);
            }
        }

        public ObservableCollection<Models.Ticket.WarrantyType> WarrantyCategories
        {
            get => warrantyCategories;
            set
            {
                warrantyCategories = value;
                RaisePropertyChanged(() => WarrantyCategories);
            }
        }

        public ObservableCollection<Models.Ticket.WarrantyType> AllWarrantyCategories
        {
            get => allWarrantyCategories;
            set
            {
                allWarrantyCategories = value;
                RaisePropertyChanged(() => AllWarrantyCategories);
            }
        }

        public ObservableCollection<Models.Ticket.WarrantyType> SelectedWarranties
        {
            get => selectedWarranties;
            set
            {
                selectedWarranties = value;
                // Each assignment renumbers AutomationIndex from 0 in list order. Add and Remove
                // on the collection don't pass through this setter, so SelectWarranty and Delete
                // renumber the items themselves.
                int automationIndex = 0;
                selectedWarranties?.ForEach(x =>
                {
                    x.AutomationIndex = automationIndex++;
                });
                RaisePropertyChanged(() => SelectedWarranties);
            }
        }

        public ObservableCollection<Models.Ticket.CodeTypeSystem> InstalledByUsers
        {
            get => users;
            set
            {
                users = value;
                RaisePropertyChanged(() => InstalledByUsers);
            }
        }

        public ObservableCollection<Models.Ticket.EquipmentCategory> Manufacturers
        {
            get => manufactureres;
            set
            {
                manufactureres = value;
                RaisePropertyChanged(() => Manufacturers);
            }
        }

        public ObservableCollection<Models.Ticket.EquipmentCategory> CategoryTypes
        {
            get => categoryTypes;
            set
            {
                categoryTypes = value;
                RaisePropertyChanged(() => CategoryTypes);
            }
        }

        public string SelectedWarranty
        {
            get => selectedWarranty;
            set
            {
                selectedWarranty = value;
                RaisePropertyChanged(() => SelectedWarranty);
            }
        }

        public Models.Ticket.EquipmentCategory SelectedManufacturer
        {
            get => selectedManufacturer;
            set
            {
                // Setting a manufacturer also writes its name into Equipment.ManufacturerName,
                // which is the field the manufacturer validator checks. A null selection clears
                // the name.
                selectedManufacturer = value;
                if (Equipment != null)
                {
                    Equipment.ManufacturerName = selectedManufacturer?.Name;
                }
                RaisePropertyChanged(() => SelectedManufacturer);
            }
        }

        public Models.Ticket.EquipmentCategory SelectedType
        {
            get => selectedType;
            set
            {
                // Also writes the category name into Equipment.EquipmentCategoryType, the field
                // the category validator checks and the field IsPageDirty compares.
                selectedType = value;
                if (Equipment != null)
                {
                    Equipment.EquipmentCategoryType = selectedType?.Name;
                }
                RaisePropertyChanged(() => SelectedType);
            }
        }

        public Models.Ticket.CodeTypeSystem SelectedUser
        {
            get => selectedUser;
            set
            {
                selectedUser = value;
                RaisePropertyChanged(() => SelectedUser);
            }
        }

        public DateTime ExpirationDate
        {
            get => expirationDate;
            set
            {
                expirationDate = value;
                RaisePropertyChanged(() => ExpirationDate);
            }
        }

        public bool OpenPopup
        {
            get => openPopup;
            set
            {
                openPopup = value;
                RaisePropertyChanged(() => OpenPopup);
            }
        }

        public bool ShowDeletePopup
        {
            get => showDeletePopup;
            set
            {
                showDeletePopup = value;
                RaisePropertyChanged(() => ShowDeletePopup);
            }
        }

        public string DeleteTitle
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged(() => DeleteTitle);
            }
        }

        public string DeleteMessage
        {
            get => message;
            set
            {
                message = value;
                RaisePropertyChanged(() => DeleteMessage);
            }
        }

        public Models.Ticket.WarrantyType ItemToDelete
        {
            get => itemToDelete;
            set
            {
                itemToDelete = value;
                RaisePropertyChanged(() => ItemToDelete);
            }
        }

        public string CancelTitle
        {
            get => cancelTitle;
            set
            {
                cancelTitle = value;
                RaisePropertyChanged(() => CancelTitle);
            }
        }

        public bool Editable
        {
            get => editable;
            set
            {
                editable = value;
                RaisePropertyChanged(() => Editable);
            }
        }

        public bool EquipmentEditable
        {
            get => equipmentEditable;
            set
            {
                equipmentEditable = value;
                RaisePropertyChanged(() => EquipmentEditable);
            }
        }

        public bool EquipmentDuplicate
        {
            get => equipmentDuplicate;
            set
            {
                equipmentDuplicate = value;
                RaisePropertyChanged(() => EquipmentDuplicate);
            }
        }
        #endregion
        #region Commands
        /// <summary>
        /// Each of these command properties builds a new Command every time it is read.
        /// </summary>
        public ICommand CancelBackCommand => new Command(() => BackToEquipmentsView());

        public ICommand DoneCommand => new Command(async () => await DoneClicked());

        public ICommand AddWarrantyCommand => new Command(() => AddWarratyClicked());

        public ICommand CloseCommand => new Command(() => CloseClicked());

        public ICommand DeleteWarrantyCommand => new Command<Models.Ticket.WarrantyType>((warranty) => RemoveWarranty(warranty));

        public ICommand CancelCommand => new Command(CancelDeletePopup);

        public ICommand DeleteCommand => new Command<object>(async (materialItem) => await Delete(materialItem));
        #endregion

        #region Constructor
        /// <summary>
        /// The injected service is used only for the online save and for queuing offline
        /// transactions. Every other read and write goes through DataManager.Instance.
        /// </summary>
        public AddEquipmentViewModel(IEquipmentService equipmentService) => this.equipmentService = equipmentService;
        #endregion

        /// <summary>
        /// GetAllDropDownsData must finish before PreFillData, because PreFillData matches IDs
        /// against those lists and ToWarrantyType looks names up in AllWarrantyCategories. If the
        /// navigation data is not the expected tuple, none of the flags, lists or Equipment are
        /// set.
        /// </summary>
        public async override Task Initialize(object navigationData)
        {
            IsBusy = true;
            var dataTuple = navigationData as Tuple<Models.Ticket.WorkOrder, Models.Ticket.Equipment, bool>;
            if (dataTuple != null)
            {
                await GetAllDropDownsData();

                workOrder = dataTuple.Item1;
                if (workOrder != null)
                {
                    // With no work order, Mode and TicketID keep their defaults. Editable is then
                    // false and the page is read-only.
                    Mode = workOrder.WorkOrderMode;
                    TicketID = workOrder.TicketID;
                }
                SelectedEquipmentTuple = dataTuple;
                Editable = Mode == Models.Ticket.WorkOrderMode.Edit;
                // EquipmentEditable means an existing equipment is being edited in place: one was
                // passed in, the duplicate flag (Item3) is off and the mode is Edit.
                // EquipmentDuplicate means Item3 is on in Edit mode. A null Item2 starts a blank
                // new equipment.
                EquipmentEditable = dataTuple.Item2 != null && !dataTuple.Item3 && Editable;
                Equipment = dataTuple.Item2 != null ? Base.Utility.GetEquipment(dataTuple.Item2) : new Models.Ticket.Equipment();
                EquipmentDuplicate = Equipment != null && dataTuple.Item3 && Editable;
                // Defaults the installer to the entry whose Code is "us". PreFillData overwrites
                // this when it runs.
                SelectedUser = InstalledByUsers?.FirstOrDefault(x => x.Code == "us");

                // TicketID names an estimate or a work ticket depending on the work order type.
                // Only one of Estimate and WorkTicket is loaded, and later code picks between them
                // by the same test.
                if (workOrder?.WorkOrderType == Models.Ticket.WorkOrderType.Estimate)
                {
                    Estimate = await DataManager.Instance.EstimateService.GetWithChildren(TicketID);
                }
                else
                {
                    WorkTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(TicketID);
                }
            }

            // Pre-filling runs when editing, duplicating or viewing. A new equipment in Edit mode
            // keeps its blank fields and the default installer.
            if (EquipmentEditable || EquipmentDuplicate || !Editable)
            {
                // PreFillData is async void and is not awaited. When it has to fetch warranties
                // from the service, AddValidations and IsBusy = false can run before
                // SelectedWarranties is filled.
                PreFillData();
            }

            AddValidations();

            IsBusy = false;

        }

        async Task GetAllDropDownsData()
        {
            // Every list is mapped to the page models and sorted by Name. A null service result
            // leaves that list null.
            Manufacturers = (await DataManager.Instance.EquipmentManufacturerService.Get(1))?.ToAutoMap<List<Models.Ticket.EquipmentCategory>>()?.OrderBy(x => x.Name).ToObservableCollection();
            CategoryTypes = (await DataManager.Instance.EquipmentCategoryService.Get(1))?.ToAutoMap<List<Models.Ticket.EquipmentCategory>>()?.OrderBy(x => x.Name).ToObservableCollection();

            int indexForCategories = 0;
            // Only this list gets AutomationIndex values here. It comes from the active-warranty
            // call, while the next list comes from the all-warranty call and is the one
            // ToWarrantyType searches for names and durations.
            WarrantyCategories = (await DataManager.Instance.WarrentyTypeService.GetActiveWarrantyModel())?.ToAutoMap<List<Models.Ticket.WarrantyType>>()?.OrderBy(x => x.Name).ToObservableCollection();
            WarrantyCategories?.ForEach(x =>
            {
                x.AutomationIndex = indexForCategories++;
            });

            AllWarrantyCategories = (await DataManager.Instance.WarrentyTypeService.GetAllWarrantyModel())?.ToAutoMap<List<Models.Ticket.WarrantyType>>()?.OrderBy(x => x.Name).ToObservableCollection();

            var codeType = await DataManager.Instance.CodeTypeService.Get(1);
            // Finds the code type whose Code is "InstalledBy" and loads only the entries under it
            // as the installer choices.
            var codeTypeId = codeType.Find(x => x.Code == "InstalledBy").ID;
            InstalledByUsers = (await DataManager.Instance.CodeTypeSystemService.GetAllWithChildren(x => x.CodeTypeID == codeTypeId, 1))?.ToAutoMap<List<Models.Ticket.CodeTypeSystem>>()?.OrderBy(x => x.Name).ToObservableCollection();
            // Starts with an empty warranty list so later code can call Any, Add and OrderBy on it
            // without a null check.
            SelectedWarranties = new ObservableCollection<Models.Ticket.WarrantyType>();
        }

        async void PreFillData()
        {
            if (Equipment != null)
            {
                // Resolves the stored IDs back to dropdown items. An ID with no match leaves that
                // selection null, and the setters then clear the matching name on Equipment.
                SelectedManufacturer = Manufacturers?.FirstOrDefault(x => x.ID == Equipment?.ManufacturerID);
                Equipment.ManufacturerName = SelectedManufacturer?.Name;

                SelectedType = CategoryTypes?.FirstOrDefault(x => x.ID == Equipment?.CategoryID);
                Equipment.EquipmentCategoryType = SelectedType?.Name;

                SelectedUser = InstalledByUsers?.FirstOrDefault(x => x.ID == Equipment?.InstalledByID);

                // When the equipment carries no warranties, they are fetched from the equipment
                // warranty service and filtered by Equipment.ID. A null list goes to the else
                // branch, where ToWarrantyType returns an empty list.
                if (Equipment?.EquipmentWarranties?.Count == 0)
                {
                    var response = await DataManager.Instance.EquipmentWarrantiesService.Get(1);
                    if (response?.Count() > 0)
                    {
                        var Equipmentwarranties = response.Where(x => x.EquipmentID == Equipment.ID).ToAutoMap<List<Models.Ticket.EquipmentWarranty>>();
                        if (Equipmentwarranties.Count > 0)
                        {
                            SelectedWarranties = new ObservableCollection<Models.Ticket.WarrantyType>(ToWarrantyType(Equipmentwarranties));
                        }
                    }
                }
                else
                {
                    SelectedWarranties = ToWarrantyType(Equipment.EquipmentWarranties).ToObservableCollection();
                }

                // A duplicate keeps its fields and warranties but gets an empty ID, an active
                // state and a blank serial number. The offline save then gives it a fresh Guid.
                // Its warranties are new links (empty IDs), not the original's warranty rows.
                if (EquipmentDuplicate)
                {
                    Equipment.ID = Guid.Empty;
                    SelectedWarranties?.ForEach(x => x.ID = Guid.Empty);
                    Equipment.IsActive = true;
                    Equipment.SerialNumber = string.Empty;
                }
                // Sorts the newest install date first through negated ticks; for example, ticks of
                // 300 and 100 become -300 and -100, so the first one comes first. Distinct then
                // drops repeats by the type's equality, and the reassignment renumbers
                // AutomationIndex through the setter.
                SelectedWarranties = SelectedWarranties.OrderBy(d => -d.InstallDate.Ticks).Distinct().ToObservableCollection();
            }
        }
        void AddWarratyClicked()
        {
            // Toggles the warranty selection popup. SelectWarranty and CloseClicked both close it.
            OpenPopup = !OpenPopup;
        }

        void RemoveWarranty(Models.Ticket.WarrantyType warranty)
        {
            // Only opens the confirmation popup. The removal happens in Delete, which runs when
            // the user confirms through DeleteCommand.
            LoggerService.ACTrackEvent($"Add Euipment", $"Remove Warraty");
            ItemToDelete = warranty;
            DeleteTitle = AppResources.DeleteItemTitle;
            CancelTitle = AppResources.CancelNavTitle;
            DeleteMessage = string.Format(AppResources.DeleteWarranty, warranty?.Name);
            ShowDeletePopup = true;
        }

        void CloseClicked()
        {
            OpenPopup = false;
            // Sends the popup's new state (false) so a subscriber can clear the popup's search
            // text.
            MessagingCenter.Send(this, "ClearSearchText", openPopup);
        }

        /// <summary>
        /// A warranty type whose WarrantyTypeID is already in the list is not added again; an alert
        /// shows instead. In both cases the list is renumbered and re-sorted and the popup closes.
        /// Anything that is not a WarrantyType is ignored.
        /// </summary>
        public async void SelectWarranty(object item)
        {
            if (item == null)
            {
                return;
            }

            var warranty = item as Models.Ticket.WarrantyType;
            if (warranty != null)
            {
                if (warranty != null)
                {
                    if (SelectedWarranties.Any(x => x.WarrantyTypeID == warranty.WarrantyTypeID))
                    {
                        await DialogService.ShowAlertAsync(string.Format(AppResources.DuplicateWarrantyAlert, warranty.Name), "", AppResources.OkButtonTitle);
                    }
                    else
                    {
                        DateTime expiryDate;
                        // The expiration date is the install date plus the duration, minus one
                        // day, so the last covered day is inclusive. A "months" warranty of 6
                        // installed on day 10 of a month expires on day 9, six months later. For
                        // "quarters" a value of 2 adds 6 months. Any other code gives the day
                        // before the install date.
                        switch (warranty.DurationCode)
                        {
                            case "days":
                                expiryDate = warranty.InstallDate;
                                expiryDate = expiryDate.AddDays(warranty.DurationValue);
                                warranty.ExpirationDate = expiryDate.Subtract(TimeSpan.FromDays(1));
                                break;
                            case "quarters":
                                expiryDate = warranty.InstallDate;
                                expiryDate = expiryDate.AddMonths(warranty.DurationValue * 3);
                                warranty.ExpirationDate = expiryDate.Subtract(TimeSpan.FromDays(1));
                                break;
                            case "months":
                                expiryDate = warranty.InstallDate;
                                expiryDate = expiryDate.AddMonths(warranty.DurationValue);
                                warranty.ExpirationDate = expiryDate.Subtract(TimeSpan.FromDays(1));
                                break;
                            case "years":
                                expiryDate = warranty.InstallDate;
                                expiryDate = expiryDate.AddYears(warranty.DurationValue);
                                warranty.ExpirationDate = expiryDate.Subtract(TimeSpan.FromDays(1));
                                break;
                            default:
                                expiryDate = warranty.InstallDate;
                                warranty.ExpirationDate = expiryDate.Subtract(TimeSpan.FromDays(1));
                                break;
                        }
                        // The expiration date is written onto the passed-in object itself before
                        // that object is added to the list.
                        SelectedWarranties?.Add(warranty);
                    }
                    int automationIndex = 0;
                    SelectedWarranties?.ForEach(x =>
                    {
                        x.AutomationIndex = automationIndex++;
                    });
                }
                // Reassigning through the setter renumbers AutomationIndex again after the sort.
                SelectedWarranties = SelectedWarranties.OrderBy(d => -d.InstallDate.Ticks).Distinct().ToObservableCollection();
                OpenPopup = false;
            }
        }

        public void CancelDeletePopup()
        {
            LoggerService.ACTrackEvent($"Add Euipment", $"Cancel Delete");
            ShowDeletePopup = false;
        }

        /// <summary>
        /// The item to remove comes in as the command parameter. IsBusy stays true across the
        /// half-second delay, so back and done taps are ignored during it. Non-warranty arguments
        /// remove nothing, but the list is still renumbered.
        /// </summary>
        public async Task Delete(object itemToDelete)
        {
            LoggerService.ACTrackEvent($"Add Euipment", $"Delete");
            ShowDeletePopup = false;
            IsBusy = true;
            await Task.Delay(500);
            if (itemToDelete is Models.Ticket.WarrantyType warranty)
            {
                if (!EquipmentEditable)
                {
                    SelectedWarranties?.Remove(warranty);
                }
                else
                {
                    SelectedWarranties?.Remove(warranty);
                }
            }

            int automationIndex = 0;
            SelectedWarranties?.ForEach(x =>
            {
                x.AutomationIndex = automationIndex++;
            });

            IsBusy = false;
        }

        /// <summary>
        /// The IsBusy check blocks back navigation during loading, saving and deleting. backTaps
        /// blocks a second tap while the navigation or confirmation dialog is pending. In View mode
        /// the page pops without asking.
        /// </summary>
        public async Task BackToEquipmentsView()
        {
            if (IsBusy)
                return;
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (backTaps == 0)
                backTaps++;
            else
                return;
            LoggerService.ACTrackEvent($"Add Euipment", $"Cancel/Back");
            if (Mode == Models.Ticket.WorkOrderMode.View)
            {
                await NavigationService.NavigateToPopAsync<EquipmentsViewModel>();
            }
            else
            {
                await BackToHomePage();
            }
            backTaps = 0;
        }

        async Task BackToHomePage()
        {
            bool isOk = true;
            // A duplicate always asks before leaving, because it is a new record even when no
            // field changed. Other edits ask only when IsPageDirty reports a change. Without a
            // prompt isOk stays true and the page pops.
            if (EquipmentDuplicate)
            {
                isOk = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            }
            else if (IsPageDirty())
            {
                isOk = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            }
            if (isOk)
            {
                await NavigationService.NavigateToPopAsync<EquipmentsViewModel>();
            }
        }

        /// <summary>
        /// IsBusy is set before the doneTaps check. Each early return on failed validation clears
        /// both guards so the user can correct the input and tap Done again.
        /// </summary>
        async Task DoneClicked()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            if (doneTaps == 0)
                doneTaps++;
            else
                return;

            LoggerService.ACTrackEvent($"Add Euipment", $"Done");

            // ValidateRequest also copies the dropdown selections, job site and warranties into
            // Equipment, so it has to run before Equipment is mapped to the entity below.
            if (!ValidateRequest())
            {
                await DialogService.ShowAlertAsync(AppResources.FillRequiredFieldAlert, "", AppResources.OkButtonTitle);
                doneTaps = 0;
                IsBusy = false;
                return;
            }

            System.Tuple<string, bool> validateApproximateYear = ValidateApproximateYear();
            if (!validateApproximateYear.Item2)
            {
                await DialogService.ShowAlertAsync(validateApproximateYear.Item1, "", AppResources.OkButtonTitle);
                doneTaps = 0;
                IsBusy = false;
                return;
            }

            bool equipmentSaved = false;
            if (EquipmentDuplicate && Equipment != null)
            {
                // A duplicate is saved as a fresh record, so it is not marked as linked from
                // before.
                Equipment.IsPreviouslyLinked = false;
            }

            EvleLio.Entity.FS.Equipment savedEquipment = Equipment?.ToAutoMap<EvleLio.Entity.FS.Equipment>();
            if (IsInternetAvailable)
            {
                // Online, the service result replaces the mapped entity, and a null result counts
                // as failure. The returned entity is what gets stored locally.
                savedEquipment = await equipmentService.SaveJobsiteEquipmentAsync(savedEquipment);
                equipmentSaved = savedEquipment != null;
            }
            else
            {
                string operationTypeStr = string.Empty;
                // Offline, an in-place edit is queued as EditEquipment; both a new equipment and a
                // duplicate are queued as AddEquipment.
                if (EquipmentEditable)
                    operationTypeStr = Base.ConstantVariables.OperationType.EditEquipment;
                else if (EquipmentDuplicate)
                    operationTypeStr = Base.ConstantVariables.OperationType.AddEquipment;
                else
                    operationTypeStr = Base.ConstantVariables.OperationType.AddEquipment;

                // A new or duplicated equipment has an empty ID here. A new Guid is given before
                // queuing, so the queued transaction and the local row refer to the same ID.
                if (savedEquipment.ID == Guid.Empty)
                {
                    savedEquipment.ID = Guid.NewGuid();
                }

                // The transaction is filed under the estimate or the work ticket, chosen by the
                // same work order type test used in Initialize.
                await equipmentService.SaveOfflineTransactions(workOrder?.WorkOrderType ==
                Models.Ticket.WorkOrderType.Estimate ? Estimate.ID : WorkTicket.ID, operationTypeStr, savedEquipment.ID);
                equipmentSaved = true;
            }

            if (savedEquipment != null)
            {
                try
                {
                    // The local save runs after both the online and the offline path. If it fails,
                    // the error is logged and savedEquipment is cleared, but equipmentSaved keeps
                    // its value, so the message below follows the online or offline step.
                    await DataManager.Instance.EquipmentService.Save(new List<EvleLio.Entity.FS.Equipment>() { savedEquipment });
                }
                catch (Exception ex)
                {
                    savedEquipment = null;
                    EvleLio.Utils.Common.PrintMessage($"WORK ORDER:SaveClicked:Local Database >> {ex.Message}");
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "WORK ORDER:SaveClicked:Local Database" } });
                }
            }

            // The result UI is dispatched to the main thread and not awaited, so doneTaps and
            // IsBusy are reset before the toast or alert appears.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (equipmentSaved)
                {
                    string successMessage = EquipmentEditable ? AppResources.EquipmentEditSuccessAlert : AppResources.EquipmentAddSuccessAlert;
                    DialogService.ShowToast(successMessage, ConstantVariables.ToastDuration);
                    await NavigationService.NavigateToPopAsync<EquipmentsViewModel>();
                    // After popping back, subscribers to "UpdateEquipments" receive the current
                    // work order from ConfigurationService so they can reload their list.
                    MessagingCenter.Send(this, "UpdateEquipments", ConfigurationService?.WorkOrder);
                }
                else
                {
                    string failureMessage = EquipmentEditable ? AppResources.EquipmentEditFailAlert : AppResources.EquipmentAddFailAlert;
                    // The failure text is formatted with the SelectedType object itself, so the
                    // format uses whatever its ToString returns.
                    await DialogService.ShowAlertAsync(string.Format(failureMessage, SelectedType), "", AppResources.OkButtonTitle);
                }
            });

            doneTaps = 0;
            IsBusy = false;

        }

        /// <summary>
        /// Fresh validators are built on each Initialize and attached to the current Equipment.
        /// ApproximateYear gets both a not-empty rule and a range rule; the other three fields get
        /// only the not-empty rule.
        /// </summary>
        void AddValidations()
        {
            Equipment.ManufacturerNameValidate = new Validations.ValidatableObject<string>();
            Equipment.ModelNumberValidate = new Validations.ValidatableObject<string>();
            Equipment.EquipmentCategoryTypeValidate = new Validations.ValidatableObject<string>();
            Equipment.ApproximateYearValidate = new Validations.ValidatableObject<string>();

            Equipment.ManufacturerNameValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.FillRequiredFieldAlert });
            Equipment.ModelNumberValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.FillRequiredFieldAlert });
            Equipment.EquipmentCategoryTypeValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.FillRequiredFieldAlert });
            Equipment.ApproximateYearValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.FillRequiredFieldAlert });
            Equipment.ApproximateYearValidate?.Validations?.Add(new Validations.IsRangeRule<string> { ValidationMessage = AppResources.IncorrectYearRange });
        }

        /// <summary>
        /// Returns true when Equipment is null. The three flags are true when their field fails
        /// validation, and the third flag checks the category type field. ApproximateYear is
        /// checked separately in ValidateApproximateYear.
        /// </summary>
        bool ValidateRequest()
        {

            if (Equipment != null)
            {
                // The job site comes from the loaded estimate or work ticket. A missing one leaves
                // JobSiteID null, and the check below then fails the request.
                Equipment.JobSiteID = workOrder?.WorkOrderType == Models.Ticket.WorkOrderType.Estimate ? Estimate?.JobSite?.ID : WorkTicket?.JobSite?.ID;
                Equipment.CategoryID = SelectedType?.ID;
                Equipment.InstalledByID = SelectedUser?.ID;
                Equipment.ManufacturerID = SelectedManufacturer?.ID;
                Equipment.DeleteDate = DateTime.UtcNow;
                Equipment.EquipmentWarranties = ToEquipmentWarranty(SelectedWarranties, Equipment.ID);

                Equipment.ManufacturerNameValidate.Value = Equipment.ManufacturerName;
                Equipment.ModelNumberValidate.Value = Equipment.ModelNumber;
                Equipment.EquipmentCategoryTypeValidate.Value = Equipment.EquipmentCategoryType;

                bool isManufacturerSelected = !Equipment.ManufacturerNameValidate.Validate();
                bool isModelNumberSelected = !Equipment.ModelNumberValidate.Validate();
                bool isApproximateYearSelected = !Equipment.EquipmentCategoryTypeValidate.Validate();

                if (isManufacturerSelected || isModelNumberSelected || isApproximateYearSelected)
                {
                    return false;
                }

                // A null InstalledByID passes this check. Only Guid.Empty is rejected.
                if (Equipment.JobSiteID == null || Equipment.JobSiteID == Guid.Empty || Equipment.InstalledByID == Guid.Empty)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first error message and false when the year fails the rules, and ("", true)
        /// otherwise. DoneClicked shows Item1 as the alert text.
        /// </summary>
        Tuple<string, bool> ValidateApproximateYear()
        {
            Equipment.ApproximateYearValidate.Value = Equipment.ApproximateYear;
            if (!Equipment.ApproximateYearValidate.Validate())
            {
                return Tuple.Create(Equipment.ApproximateYearValidate.Errors.FirstOrDefault(), false);
            }
            return Tuple.Create("", true);
        }

        /// <summary>
        /// Builds one link per entry in the SelectedWarranties property, each with IsDeleted false,
        /// DeleteDate null and the given equipment ID. For a duplicate the link IDs are empty
        /// because PreFillData cleared them.
        /// </summary>
        public List<Models.Ticket.EquipmentWarranty> ToEquipmentWarranty(ObservableCollection<Models.Ticket.WarrantyType> selectedWarrantyTypes, Guid? equipmentID)
        {
            List<Models.Ticket.EquipmentWarranty> warranties = new List<Models.Ticket.EquipmentWarranty>();

            SelectedWarranties?.ForEach(warranty =>
            {
                var equipmnetWarranty = new Models.Ticket.EquipmentWarranty()
                {
                    ID = warranty.ID,
                    InstallDate = warranty.InstallDate,
                    IsDeleted = false,
                    DeleteDate = null,
                    EquipmentID = equipmentID,
                    ExpirationDate = warranty.ExpirationDate,
                    WarrantyTypeID = warranty.WarrantyTypeID
                };
                warranties.Add(equipmnetWarranty);
            });

            return warranties;
        }

        public List<Models.Ticket.WarrantyType> ToWarrantyType(List<Models.Ticket.EquipmentWarranty> warranties)
        {
            List<Models.Ticket.WarrantyType> warrantyTypes = new List<Models.Ticket.WarrantyType>();

            // Links with a DeleteDate are left out, so removed warranties never reach the page
            // list.
            warranties = warranties?.Where(x => x.DeleteDate == null).ToList();
            warranties?.ForEach(warranty =>
            {
                // A null Guid? becomes an empty string through Convert.ToString, TryParse then
                // fails, and the value becomes Guid.Empty. For example, a link with no
                // WarrantyTypeID ends up with WarrantyTypeID Guid.Empty.
                Guid.TryParse(Convert.ToString(warranty.ID), out var id);
                Guid.TryParse(Convert.ToString(warranty.WarrantyTypeID), out var warrantyTypeID);
                // Matches the link's WarrantyTypeID against a category's ID. With no match, Name
                // and DurationCode are null, the flags are false, DurationValue is 0, and
                // DurationTypeID and UsedInID get new random Guids.
                var warrantyType = AllWarrantyCategories?.FirstOrDefault(x => x.ID == warranty.WarrantyTypeID);

                var warrantyTypeItem = new Models.Ticket.WarrantyType()
                {
                    ID = id,
                    InstallDate = warranty.InstallDate,
                    ExpirationDate = warranty.ExpirationDate,
                    WarrantyTypeID = warrantyTypeID,
                    Name = warrantyType?.Name,
                    DurationCode = warrantyType?.DurationCode,
                    LifetimeWarranty = warrantyType?.LifetimeWarranty ?? false,
                    DurationTypeID = warrantyType?.DurationTypeID ?? Guid.NewGuid(),
                    DurationType = warrantyType?.DurationType,
                    DurationValue = warrantyType?.DurationValue ?? 0,
                    UsedInID = warrantyType?.UsedInID ?? Guid.NewGuid(),
                    Description = warrantyType?.Description,
                    Active = warrantyType?.Active ?? false,
                    DeleteDate = warranty.DeleteDate
                };
                warrantyTypes.Add(warrantyTypeItem);
            });
            return warrantyTypes;
        }

        /// <summary>
        /// Compares the edited Equipment with the equipment first passed in. When editing or
        /// duplicating, an empty text field counts as unchanged. A new equipment counts as clean
        /// only while it is still blank.
        /// </summary>
        bool IsPageDirty()
        {
            bool isDirty = false;

            if (Equipment == null)
                return isDirty;

            if (EquipmentEditable || EquipmentDuplicate)
            {
                // Counts warranties present both in Equipment's list and on the page (matched by
                // ID) whose install day differs. Any such warranty makes the page dirty even when
                // both lists have the same count.
                var deferencesCount = Equipment.EquipmentWarranties.Join(
                                        SelectedWarranties,
                                        ew => ew.ID,
                                        sw => (Guid?)sw.ID,
                                        (ew, sw) => new { ew, sw }
                                        ).Where(selection => selection.sw.InstallDate.Date != selection.ew.InstallDate.Date)
                                        .Select(selection => selection.ew).Count();
                if (string.IsNullOrEmpty(Equipment.ManufacturerName) || string.Equals(Equipment.ManufacturerName, SelectedEquipmentTuple?.Item2?.ManufacturerName))
                {
                    if (string.IsNullOrEmpty(Equipment.ModelNumber) || string.Equals(Equipment.ModelNumber, SelectedEquipmentTuple?.Item2?.ModelNumber))
                    {
                        if (string.IsNullOrEmpty(Equipment.EquipmentCategoryType) || string.Equals(Equipment.EquipmentCategoryType, SelectedEquipmentTuple?.Item2?.EquipmentCategoryType))
                        {
                            if (string.IsNullOrEmpty(Equipment.SerialNumber) || string.Equals(Equipment.SerialNumber, SelectedEquipmentTuple?.Item2?.SerialNumber))
                            {
                                if (string.IsNullOrEmpty(Equipment.Size) || string.Equals(Equipment.Size, SelectedEquipmentTuple?.Item2?.Size))
                                {
                                    if (string.IsNullOrEmpty(Equipment.Location) || string.Equals(Equipment.Location, SelectedEquipmentTuple?.Item2?.Location))
                                    {
                                        if (Equipment.ApproximateYear == SelectedEquipmentTuple?.Item2?.ApproximateYear)
                                        {
                                            if (string.IsNullOrEmpty(Equipment.Note) || string.Equals(Equipment.Note, SelectedEquipmentTuple?.Item2?.Note))
                                            {
                                                // A null SelectedUser gives a null installer ID.
                                                var installedByID = SelectedUser?.ID;
                                                // The installer is compared through the current
                                                // selection, not through Equipment.InstalledByID,
                                                // which only ValidateRequest updates.
                                                if (installedByID == SelectedEquipmentTuple?.Item2?.InstalledByID)
                                                {
                                                    var installDate = Equipment.InstallDate.Date;
                                                    if (installDate == SelectedEquipmentTuple?.Item2?.InstallDate.Date)
                                                    {
                                                        // Clean only when the warranty counts match, no
                                                        // matched warranty changed its install day, and the
                                                        // active state is unchanged. Failing any check in
                                                        // this chain falls through to isDirty = true.
                                                        if (SelectedWarranties?.Count == Equipment.EquipmentWarranties?.Count && deferencesCount <= 0
                                                             && Equipment.IsActive == SelectedEquipmentTuple?.Item2?.IsActive)
                                                        {
                                                            return isDirty;
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                isDirty = true;
            }
            else if (string.IsNullOrEmpty(Equipment.ManufacturerName) && string.IsNullOrEmpty(Equipment.ModelNumber)
              && string.IsNullOrEmpty(Equipment.EquipmentCategoryType) && string.IsNullOrEmpty(Equipment.SerialNumber)
              && string.IsNullOrEmpty(Equipment.Size) && string.IsNullOrEmpty(Equipment.Location))
            {
                // A new equipment whose only entry is an approximate year equal to the current UTC
                // year still counts as clean. For example, with every field blank and
                // ApproximateYear equal to the current year, the next branch runs, and with no
                // note and no warranties the method returns false.
                if (!string.IsNullOrEmpty(Equipment.ApproximateYear) && Equipment.ApproximateYear != Convert.ToString(DateTime.UtcNow.Year))
                {
                    isDirty = true;
                }
                else if (string.IsNullOrEmpty(Equipment.Note) && !(Equipment.EquipmentWarranties?.Count > 0) && !(SelectedWarranties?.Count > 0))
                {
                    return isDirty;
                }
                else
                {
                    isDirty = true;
                }
            }
            else
            {
                isDirty = true;
            }

            return isDirty;
        }

    }
}
