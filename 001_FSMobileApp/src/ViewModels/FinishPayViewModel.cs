/*
 * Backs a finish-and-pay screen for one work ticket. Initialize loads the ticket and its priced
 * items from local storage, runs the ticket service's calculations and derives TotalAmount and
 * BalanceDue. The payment, total-paid, discount and tax screens, and the approved-items cell,
 * report changes back through the MessagingCenter subscriptions set up in the constructor. Most of
 * those handlers update WorkOrderData, rerun PerformedCalculations, recompute TotalAmount and set
 * IsSaveVisible, which Save treats as its dirty flag. Save and CompleteWorkOrderClicked copy the
 * working signatures into the payment, refresh item status IDs and build a DB ticket. They send it
 * to the server when online or queue an offline transaction, then update or delete the local copy.
 * The tap counters start at 1 and are cleared by Initialize, so the guarded commands and the
 * delete handler do nothing until loading has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Validations;
using SignaturePad.Forms;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using System.IO;
using Newtonsoft.Json;
using FSMobileApp.Helpers;
using FSMobileApp.ViewModels.Base;
using EvleLio;
using EvleLio.Utils;
using EvleLio.Entity.FS;
using FSMobileApp.Views.Templates.Cells;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Extension;
using EvleLio.Models;
using EvleLio.Extension;
using PaidDetail = FSMobileApp.Models.Ticket.PaidDetail;
using Discount = FSMobileApp.Models.Ticket.Discount;
using Payment = FSMobileApp.Models.Ticket.Payment;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// Holds one ticket at a time in WorkOrderData. Initialize replaces it on each load, and Save
    /// replaces it again after a successful local update. The commands, message handlers and
    /// property setters below all read and write that shared object in place.
    /// </summary>
    public class FinishPayViewModel : ViewModelBase
    {
        #region  Private Variables

        /// <summary>
        /// The signature
        /// </summary>
        /// 
        private SignaturePadView Signature;

        /// <summary>
        /// The work ticket service
        /// </summary>
        private readonly IWorkTicketService workTicketService;

        /// <summary>
        /// Supplies GetSubTotalFromDB and PerformedCalculations. After each call, the code reads
        /// TotalApprovedPrice, TaxedAmount and TotalDiscount back from the same Payment object. It
        /// therefore relies on the call having updated those fields in place.
        /// </summary>
        private readonly ITicketService ticketService;

        /// <summary>
        /// The mock approved items
        /// </summary>
        private ObservableCollection<WorkTicketItem> mockApprovedItems = new ObservableCollection<WorkTicketItem>();

        /// <summary>
        /// The complete taps
        /// </summary>
        private int completeTaps, backTaps, saveTaps, payTaps, taxTaps, discountTaps, TotalPaidTap, deleteTaps, emailTaps, DocsTaps, warrantyTaps;
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="FinishPayViewModel"/> class.
        /// </summary>
        /// <param name="workService">The work service.</param>
        public FinishPayViewModel(IWorkTicketService workService, ITicketService ticketService)
        {
            workTicketService = workService;
            this.ticketService = ticketService;

            // Every guard counter starts at 1. Any guarded command, or a DeletedTotalPaids
            // message, that arrives before Initialize finishes therefore returns at once.
            // Initialize sets all of them to 0 at its end, which enables them.
            completeTaps = backTaps = saveTaps = payTaps = taxTaps = discountTaps = TotalPaidTap = deleteTaps = emailTaps = DocsTaps = warrantyTaps = 1;

            // Each subscription is keyed by this instance as subscriber and by the sender type in
            // the generic arguments. A message with the same name sent under a different sender
            // type does not reach these handlers.
            MessagingCenter.Unsubscribe<PaymentViewModel, PaidDetail>(this, "AddPayment");
            // The handler awaits AddPayment. That method appends the received PaidDetail, re-sums
            // TotalPaid and recomputes BalanceDue.
            MessagingCenter.Subscribe<PaymentViewModel, PaidDetail>(this, "AddPayment", async (sender, arg) =>
            {
                await AddPayment(arg);
            });

            MessagingCenter.Unsubscribe<ApprovedItemsCell, bool>(this, "ApprovedItemWorkStatusChanged");
            // The cell's boolean is copied straight into IsSaveVisible. A false argument therefore
            // hides the save button again, whatever other edits are pending.
            MessagingCenter.Subscribe<ApprovedItemsCell, bool>(this, "ApprovedItemWorkStatusChanged", (sender, arg) =>
            {
                IsSaveVisible = arg;
            });
            //DeletedTotalPaids
            MessagingCenter.Unsubscribe<TotalPaidViewModel, List<PaidDetail>>(this, "DeletedTotalPaids");
            // The handler is guarded by deleteTaps. The first message after TotalPaidClicked
            // resets the counter raises it to 1, and later messages are dropped until the next
            // reset.
            MessagingCenter.Subscribe<TotalPaidViewModel, List<PaidDetail>>(this, "DeletedTotalPaids", async (sender, arg) =>
            {
                if (deleteTaps == 0)
                    deleteTaps += 1;
                else
                    return;


                // A null list, or one with no items, changes nothing and leaves IsSaveVisible
                // untouched.
                if (arg != null)
                {
                    var paidDetails = arg;
                    if (paidDetails.Count > 0)
                    {
                        IsSaveVisible = true;
                        foreach (var item in paidDetails)
                        {
                            // Remove matches by the collection's equality. A received detail that
                            // is neither the same instance nor equal by Equals stays in
                            // PaidDetails.
                            WorkOrderData.Payment.PaidDetails.Remove(item);
                        }
                        // TotalPaid is re-summed from the details that remain. For example,
                        // details of 40 and 60 with the 60 removed leave TotalPaid at 40.
                        WorkOrderData.Payment.TotalPaid = WorkOrderData.Payment.PaidDetails.Sum(x => x.Amount);

                        ticketService.PerformedCalculations(WorkOrderData.Payment, WorkOrderData.Discount, MockApprovedItems.ToList());
                        TotalAmount = Convert.ToDouble(WorkOrderData?.Payment?.TotalApprovedPrice) + Convert.ToDouble(WorkOrderData?.Payment?.TaxedAmount) - Convert.ToDouble(WorkOrderData?.Payment?.TotalDiscount);
                    }
                }
            });

            //CommentEdited
            MessagingCenter.Unsubscribe<TotalPaidViewModel, bool>(this, "CommentEdited");
            // Only a true argument marks the screen dirty. A false one is ignored, and never
            // clears IsSaveVisible.
            MessagingCenter.Subscribe<TotalPaidViewModel, bool>(this, "CommentEdited", async (sender, arg) =>
            {
                if (arg)
                {
                    IsSaveVisible = true;
                }
            });

            //DiscountObject
            MessagingCenter.Unsubscribe<DiscountSelectorViewModel, Discount>(this, "DiscountObject");
            // A null discount is ignored. Otherwise the received object replaces the ticket's
            // whole Discount before the totals are recalculated with it.
            MessagingCenter.Subscribe<DiscountSelectorViewModel, Discount>(this, "DiscountObject", (sender, arg) =>
            {
                if (arg != null)
                {
                    var discount = arg;
                    IsSaveVisible = true;
                    WorkOrderData.Discount = discount;
                    ticketService.PerformedCalculations(WorkOrderData.Payment, WorkOrderData.Discount, MockApprovedItems.ToList());
                    TotalAmount = Convert.ToDouble(WorkOrderData?.Payment?.TotalApprovedPrice) + Convert.ToDouble(WorkOrderData?.Payment?.TaxedAmount) - Convert.ToDouble(WorkOrderData?.Payment?.TotalDiscount);
                }
            });

            //NetTaxableObject
            MessagingCenter.Unsubscribe<TaxSelectorViewModel, TaxGroupDTO>(this, "NetTaxableObject");
            // Both the tax group object and its ID are stored on the payment, and the totals are
            // then recomputed with the new group. A null argument is ignored.
            MessagingCenter.Subscribe<TaxSelectorViewModel, TaxGroupDTO>(this, "NetTaxableObject", (sender, arg) =>
            {
                if (arg != null)
                {
                    var taxGroupDTO = arg;
                    IsSaveVisible = true;
                    WorkOrderData.Payment.TaxGroup = taxGroupDTO;
                    WorkOrderData.Payment.TaxGroupID = arg.ID;
                    ticketService.PerformedCalculations(WorkOrderData.Payment, WorkOrderData.Discount, MockApprovedItems.ToList());
                    TotalAmount = Convert.ToDouble(WorkOrderData?.Payment?.TotalApprovedPrice) + Convert.ToDouble(WorkOrderData?.Payment?.TaxedAmount) - Convert.ToDouble(WorkOrderData?.Payment?.TotalDiscount);
                }
            });
        }

        #region Public properties

        /// <summary>
        /// Gets or sets the ticket identifier.
        /// </summary>
        /// <value>
        /// The ticket identifier.
        /// </value>
        private Guid ticketID;
        /// <summary>
        /// Set by Initialize from the navigation WorkOrder. It is the key for every DataManager
        /// lookup of items, materials, attachments and the ticket itself.
        /// </summary>
        public Guid TicketID
        {
            get { return ticketID; }
            set
            {
                ticketID = value;
                RaisePropertyChanged(() => TicketID);
            }
        }

        /// <summary>
        /// Gets or sets the type of the work order.
        /// </summary>
        /// <value>
        /// The type of the work order.
        /// </value>
        private Ticket workOrderData;
        /// <summary>
        /// Most handlers and setters dereference WorkOrderData.Payment without a null test. They
        /// rely on Initialize having loaded a ticket and ensured a Payment exists.
        /// </summary>
        public Ticket WorkOrderData
        {
            get { return workOrderData; }
            set
            {
                workOrderData = value;
                RaisePropertyChanged(() => WorkOrderData);
            }
        }

        /// <summary>
        /// The ticket number
        /// </summary>
        private string ticketNumber;
        /// <summary>
        /// A display string built by Initialize from the ticket number and the job site's display
        /// name.
        /// </summary>
        public string TicketNumber
        {
            get { return ticketNumber; }
            set
            {
                ticketNumber = value;
                RaisePropertyChanged(() => TicketNumber);
            }
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        private WorkOrderMode mode;
        /// <summary>
        /// Taken from the WorkOrder in Initialize. Editable is derived from it, and View mode makes
        /// the back action leave without saving.
        /// </summary>
        public WorkOrderMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        /// <summary>
        /// Gets or sets the mock items.
        /// </summary>
        /// <value>
        /// The mock items.
        /// </value>
        public ObservableCollection<WorkTicketItem> MockApprovedItems
        {
            get { return mockApprovedItems; }
            set
            {
                mockApprovedItems = value;
                // A null collection gives a count of 0. Only replacing the collection updates
                // ItemsCount; adding or removing items in place leaves the count unchanged.
                ItemsCount = mockApprovedItems?.Count ?? 0;
                RaisePropertyChanged(() => MockApprovedItems);
            }
        }

        /// <summary>
        /// The items count
        /// </summary>
        private int itemsCount;
        public int ItemsCount
        {
            get { return itemsCount; }
            set
            {
                itemsCount = value;
                RaisePropertyChanged(() => ItemsCount);

            }
        }

        /// <summary>
        /// The signature popup
        /// </summary>
        private bool signaturePopup;
        /// <summary>
        /// Shows or hides the signature pad popup. The open, cancel and accept handlers toggle it.
        /// </summary>
        public bool SignaturePopup
        {
            get { return signaturePopup; }
            set
            {
                signaturePopup = value;
                RaisePropertyChanged(() => SignaturePopup);
            }
        }

        /// <summary>
        /// The is customer
        /// </summary>
        private bool isCustomer;
        /// <summary>
        /// Selects which party the shared pad writes for. StrokeComplete and ClearSignatureClicked
        /// test IsCustomer first, so with both flags set the customer branch wins.
        /// </summary>
        public bool IsCustomer
        {
            get { return isCustomer; }
            set
            {
                isCustomer = value;
                RaisePropertyChanged(() => IsCustomer);
            }
        }


        /// <summary>
        /// The is technician
        /// </summary>
        private bool isTechnician;
        /// <summary>
        /// The technician counterpart of IsCustomer. The signature popup handlers set it and clear
        /// it as a pair with IsCustomer.
        /// </summary>
        public bool IsTechnician
        {
            get { return isTechnician; }
            set
            {
                isTechnician = value;
                RaisePropertyChanged(() => IsTechnician);
            }
        }

        /// <summary>
        /// The signature popup title
        /// </summary>
        private string signaturePopupTitle;
        public string SignaturePopupTitle
        {
            get { return signaturePopupTitle; }
            set
            {
                signaturePopupTitle = value;
                RaisePropertyChanged(() => SignaturePopupTitle);
            }
        }

        /// <summary>
        /// The issues found
        /// </summary>
        private string issuesFound;
        public string IssuesFound
        {
            get { return issuesFound; }
            set
            {
                issuesFound = value;
                RaisePropertyChanged(() => IssuesFound);
            }
        }

        /// <summary>
        /// The customer name
        /// </summary>
        private string customerName;

        public string CustomerName
        {
            get { return customerName; }
            set
            {
                // Values over 100 characters are cut to the first 100. For example, a
                // 130-character name gives overLength 30, and Remove(100) keeps characters 0 to
                // 99.
                if (value?.Length > 100)
                {
                    int overLength = (value.Length - 100);
                    customerName = value = value?.Remove(value.Length - (overLength));
                }
                customerName = value;
                // The payment is updated, and the screen marked dirty, only when the value
                // differs. When Initialize loads a stored name of 100 characters or fewer, nothing
                // is marked. A longer stored name is truncated and so does mark the screen dirty.
                if (WorkOrderData.Payment.CustomerName != value)
                {
                    IsSaveVisible = true;
                    WorkOrderData.Payment.CustomerName = value;
                }
                RaisePropertyChanged(() => CustomerName);
            }
        }

        /// <summary>
        /// The total amount
        /// </summary>
        private double totalAmount;
        public double TotalAmount
        {
            get { return totalAmount; }
            set
            {
                totalAmount = value;
                RaisePropertyChanged(() => TotalAmount);
            }
        }

        /// <summary>
        /// The signature function
        /// </summary>
        private Func<Task<string>> signatureFunc;

        public Func<Task<string>> SignatureFunc
        {
            // With no function assigned, the getter returns one that yields an empty string.
            // Callers therefore get a usable delegate even before the first stroke.
            get { return signatureFunc ?? (async () => await Task.Run(() => { return string.Empty; })); }
            set
            {
                signatureFunc = value;
                RaisePropertyChanged(() => SignatureFunc);
            }
        }

        /// <summary>
        /// The signature text
        /// </summary>
        private string signatureText;
        public string SignatureText
        {
            get { return signatureText; }
            set
            {
                signatureText = value;
                RaisePropertyChanged(() => SignatureText);
            }
        }


        /// <summary>
        /// The customer sign btn title
        /// </summary>
        private string customerSignBtnTitle = AppResources.MBSignatureClickTitle;
        public string CustomerSignBtnTitle
        {
            get { return customerSignBtnTitle; }
            set
            {
                customerSignBtnTitle = value;
                // The mapping is inverted. A non-empty button title empties the validatable value.
                // An empty title, which SignatureAcceptPopupClicked and AlreadySaveSignatures set
                // once a signature exists, puts the click-title text in. This lets the not-empty
                // rule pass after signing.
                CustSignature.Value = !string.IsNullOrEmpty(customerSignBtnTitle) ? "" : AppResources.MBSignatureClickTitle;
                RaisePropertyChanged(() => CustomerSignBtnTitle);
            }
        }

        /// <summary>
        /// The technician sign btn title
        /// </summary>
        private string technicianSignBtnTitle = AppResources.MBSignatureClickTitle;
        public string TechnicianSignBtnTitle
        {
            get { return technicianSignBtnTitle; }
            set
            {
                technicianSignBtnTitle = value;
                // Mirrors the customer setter. Clearing the button title after a technician
                // signature is accepted fills the validatable value, so its not-empty rule passes.
                TechSignature.Value = !string.IsNullOrEmpty(technicianSignBtnTitle) ? "" : AppResources.MBSignatureClickTitle;
                RaisePropertyChanged(() => TechnicianSignBtnTitle);
            }
        }

        /// <summary>
        /// The tech sign image
        /// </summary>
        private ImageSource techSignImage;
        public ImageSource TechSignImage
        {
            get { return techSignImage; }
            set
            {
                techSignImage = value;
                RaisePropertyChanged(() => TechSignImage);
            }
        }

        /// <summary>
        /// The customer sign image
        /// </summary>
        private ImageSource customerSignImage;
        public ImageSource CustomerSignImage
        {
            get { return customerSignImage; }
            set
            {
                customerSignImage = value;
                RaisePropertyChanged(() => CustomerSignImage);
            }
        }


        /// <summary>
        /// Replaced by AddValidations on each Initialize. Any binding to the earlier object is
        /// refreshed through the property change notification.
        /// </summary>
        private ValidatableObject<string> _techSignature = new ValidatableObject<string>();
        public ValidatableObject<string> TechSignature
        {
            get { return _techSignature; }
            set
            {
                _techSignature = value;
                RaisePropertyChanged(() => TechSignature);
            }
        }

        private ValidatableObject<string> _CustSignature = new ValidatableObject<string>();
        public ValidatableObject<string> CustSignature
        {
            get { return _CustSignature; }
            set
            {
                _CustSignature = value;
                RaisePropertyChanged(() => CustSignature);
            }
        }

        /// <summary>
        /// The is all checked completed
        /// </summary>
        private bool isAllCheckedCompleted;
        /// <summary>
        /// Reflects the all-completed checkbox. CheckedClicked sets it true after marking every
        /// item, or false on cancel or when called with true.
        /// </summary>
        public bool IsAllCheckedCompleted
        {
            get { return isAllCheckedCompleted; }
            set
            {
                isAllCheckedCompleted = value;
                RaisePropertyChanged(() => IsAllCheckedCompleted);

            }
        }

        /// <summary>
        /// The note text
        /// </summary>
        private string noteText;
        public string NoteText
        {
            get { return noteText; }
            set
            {
                noteText = value;
                RaisePropertyChanged(() => NoteText);
            }
        }

        /// <summary>
        /// The note popup
        /// </summary>
        private bool notePopup;
        public bool NotePopup
        {
            get { return notePopup; }
            set
            {
                notePopup = value;
                RaisePropertyChanged(() => NotePopup);
            }
        }

        /// <summary>
        /// The is save visible
        /// </summary>
        private bool isSaveVisible;
        /// <summary>
        /// Works as the dirty flag. Save returns at once while it is false, and the back action
        /// leaves without saving in that case.
        /// </summary>
        public bool IsSaveVisible
        {
            get { return isSaveVisible; }
            set
            {
                isSaveVisible = value;
                RaisePropertyChanged(() => IsSaveVisible);
            }
        }

        private bool editable;
        /// <summary>
        /// True only in Edit mode. It gates editing commands, the signature popups and the save
        /// before navigation.
        /// </summary>
        public bool Editable
        {
            get { return editable; }
            set
            {
                editable = value;
                RaisePropertyChanged(() => Editable);
            }
        }

        /// <summary>
        /// The edit text popup
        /// </summary>
        private bool editTextPopup;
        public bool EditTextPopup
        {
            get { return editTextPopup; }
            set
            {
                editTextPopup = value;
                RaisePropertyChanged(() => EditTextPopup);
            }
        }

        /// <summary>
        /// The invoice comment
        /// </summary>
        private string invoiceComment;
        public string InvoiceComment
        {
            get { return invoiceComment; }
            set
            {
                invoiceComment = value;
                // The payment is written, and the screen marked dirty, only on a real change.
                // Initialize assigns the stored comment back, so that assignment does not mark it.
                if (WorkOrderData?.Payment?.InvoiceComment != value)
                {
                    IsSaveVisible = true;
                    WorkOrderData.Payment.InvoiceComment = value;
                }
                RaisePropertyChanged(() => InvoiceComment);
            }
        }

        /// <summary>
        /// The popup title
        /// </summary>
        private string popupTitle;
        public string PopupTitle
        {
            get { return popupTitle; }
            set
            {
                popupTitle = value;
                RaisePropertyChanged(() => PopupTitle);
            }
        }

        /// <summary>
        /// The popup long text
        /// </summary>
        private string popupLongText;
        public string PopupLongText
        {
            get { return popupLongText; }
            set
            {
                popupLongText = value;
                RaisePropertyChanged(() => PopupLongText);
            }
        }

        /// <summary>
        /// The is popup editable
        /// </summary>
        private bool isPopupEditable;
        public bool IsPopupEditable
        {
            get { return isPopupEditable; }
            set
            {
                isPopupEditable = value;
                RaisePropertyChanged(() => IsPopupEditable);
            }
        }

        private bool isWarrantyTermsExist;
        /// <summary>
        /// Set by Initialize when the payment's warranty tracker matches a term with non-empty
        /// content.
        /// </summary>
        public bool IsWarrantyTermsExist
        {
            get { return isWarrantyTermsExist; }
            set
            {
                isWarrantyTermsExist = value;
                RaisePropertyChanged(() => IsWarrantyTermsExist);
            }
        }

        private string totalSavings;
        /// <summary>
        /// Holds the formatted savings text, or an empty string when savings are hidden or zero.
        /// </summary>
        public string TotalSavings
        {
            get { return totalSavings; }
            set
            {
                totalSavings = value;
                RaisePropertyChanged(() => TotalSavings);
            }
        }
        public double EPSILON { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes the specified navigation data.
        /// </summary>
        /// <param name="navigationData">The navigation data.</param>
        /// <returns></returns>
        public async override Task Initialize(object navigationData)
        {
            // Busy is raised for the whole load and lowered just before the base initialization
            // runs.
            IsBusy = true;
            // Anything other than a WorkOrder becomes null here. The loading block is then
            // skipped, but the counters are still reset and the base initialization still runs.
            var workOrder = navigationData as WorkOrder;

            if (workOrder != null)
            {
                this.Mode = workOrder.WorkOrderMode;
                // Only Edit mode makes the screen editable. Other modes leave editing, payments,
                // signatures and saving before navigation disabled.
                this.Editable = this.Mode == WorkOrderMode.Edit;

                // The two height flags are opposite. An estimate ticket shows the estimate option
                // row and turns the other menu flag off, and other ticket types do the reverse.
                this.EstimateOptionRowHeight = workOrder.WorkOrderType == WorkOrderType.Estimate;
                this.MenuHeightForEstimateWorkOrder = workOrder.WorkOrderType != WorkOrderType.Estimate;
                this.MenuHeighForEstimateForCustomer = false;

                // For a helper, the complete option is enabled only when no queued offline
                // transaction of type Complete exists for this appointment and ticket. Once a
                // completion is queued offline, the option is turned off.
                if (GlobalUserAppointment.IsHelper)
                {
                    var offlineTransactions = await DataManager.Instance.OfflineTransactionService.Get();
                    this.EnableCompleteMenuOption = (offlineTransactions.FirstOrDefault(x => (x.TransactionType == "Complete") && GlobalUserAppointment.ID == x.UserAppointmentID && x.WorkTicketID == workOrder.TicketID)) == null;
                }

                // The complete option shows in Edit mode, or for a helper in any mode.
                this.ShowCompleteMenuOption = this.Mode == WorkOrderMode.Edit || GlobalUserAppointment.IsHelper;
                TicketID = workOrder.TicketID;
                // Runs before loading, so the validatable signature objects are fresh before
                // AlreadySaveSignatures sets the button titles that write into them.
                AddValidations();
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(TicketID);
                if (workTicket != null)
                {
                    WorkOrderData = workTicket.ToAutoMap<Ticket>();
                    if (WorkOrderData != null)
                    {
                        IssuesFound = WorkOrderData.Issue;
                        //Ticket Number
                        TicketNumber = WorkOrderData.TicketNumber;
                        // A separator is added only when a number exists. Number "T1" and display
                        // name "Main" give "T1 - Main". An empty number gives just "Main", and a
                        // null job site gives "T1 - ".
                        TicketNumber = TicketNumber + (string.IsNullOrEmpty(TicketNumber) ? string.Empty : " - ");
                        TicketNumber = TicketNumber + Convert.ToString(WorkOrderData.JobSite?.DisplayName);

                        //Taken from Payment
                        if (WorkOrderData.Payment == null)
                            WorkOrderData.Payment = new Payment();
                        // The Temp fields hold the working signatures for this screen. Save and
                        // CompleteWorkOrderClicked copy them back into the stored fields.
                        WorkOrderData.Payment.TempTechnicianSignImg = WorkOrderData?.Payment?.TechnicianSignImg;
                        WorkOrderData.Payment.TempCustomerSignImg = WorkOrderData.Payment?.CustomerSignImg;

                        //Work Order Items
                        {
                            // Reset first, so a ticket with no items shows an empty list and
                            // ItemsCount becomes 0.
                            MockApprovedItems = new ObservableCollection<WorkTicketItem>();
                            var workTicketItems = await DataManager.Instance.WorkTicketService.GetWorkTicketPriceBookItemByTicketID(TicketID);
                            if (workTicketItems.Count > 0)
                            {
                                // Items are shown in LineCounter order. Replacing the collection
                                // through the setter also updates ItemsCount.
                                MockApprovedItems = workTicketItems.ToAutoMap<List<WorkTicketItem>>().OrderBy(x => x.LineCounter).ToObservableCollection();

                                foreach (var item in MockApprovedItems)
                                {
                                    // Labor items are forced to Completed on every load. Their
                                    // work status code, work status ID and status ID are looked up
                                    // to match.
                                    if (item.ItemType == (int)ConstantVariables.PriceBookItemType.LaborItem)
                                    {
                                        item.WorkStatusName = "Completed";
                                        item.WorkStatusCode = ConstantVariables.GetStatus(item.WorkStatusName);
                                        item.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(item.WorkStatusName);
                                        item.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
                                    }

                                    // Each item's selling price is recomputed from its own data
                                    // before any totals are calculated.
                                    item.ActualSellingPrice = item.CalculateSellingPrice();
                                }

                                ItemsCount = MockApprovedItems?.Count ?? 0;

                                // Savings appear only when the job site's flag is true and the sum
                                // is above 0. For example, 12.5 is formatted into the savings
                                // text, while 0 gives an empty string.
                                decimal savings = Utility.GetTotalSavings(MockApprovedItems?.ToList());
                                var showTotalSaving = ((workTicket?.JobSite?.ShowTotalSaving) ?? false) && savings > 0;
                                this.TotalSavings = (showTotalSaving) ? string.Format(AppResources.TotalSavingsText, savings) : string.Empty;
                            }
                        }

                        if (WorkOrderData.Payment == null)
                            WorkOrderData.Payment = new Payment();
                        // Guarantees a collection exists, because AddPayment and the delete
                        // handler read and change PaidDetails directly.
                        if (WorkOrderData.Payment.PaidDetails == null)
                            WorkOrderData.Payment.PaidDetails = new ObservableCollection<PaidDetail>();

                        // The subtotal is fetched from the database first. PerformedCalculations
                        // then works from that result and the current items.
                        await ticketService.GetSubTotalFromDB(WorkOrderData.Payment, WorkOrderData.Discount, MockApprovedItems?.ToList());
                        ticketService.PerformedCalculations(WorkOrderData.Payment, WorkOrderData.Discount, MockApprovedItems.ToList());
                        // Set only after Payment is known to exist, because the setter writes into
                        // WorkOrderData.Payment.
                        CustomerName = WorkOrderData.Payment.CustomerName;
                        TotalAmount = Convert.ToDouble(WorkOrderData?.Payment?.TotalApprovedPrice) + Convert.ToDouble(WorkOrderData?.Payment?.TaxedAmount) - Convert.ToDouble(WorkOrderData?.Payment?.TotalDiscount);
                        // Balance is total minus paid minus credit. For example, 98 − 50 − 8 gives
                        // 40. A null paid or credit counts as 0.
                        WorkOrderData.Payment.BalanceDue = Convert.ToDecimal(TotalAmount - Convert.ToDouble(WorkOrderData?.Payment?.TotalPaid) - Convert.ToDouble(WorkOrderData?.Payment?.AppliedCredit));
                        // Shows stored signature images and clears the sign buttons' titles for
                        // any party already signed.
                        AlreadySaveSignatures();
                        InvoiceComment = WorkOrderData?.Payment?.InvoiceComment;

                    }
                }

                // Fetched even when no ticket loaded. IsWarrantyTermsExist changes only when a
                // tracker ID is set and terms exist; otherwise it keeps its earlier value across
                // reloads.
                var warrentyTerms = await DataManager.Instance.WarrentyTermService.Get();
                if (WorkOrderData?.Payment?.WarrantyTrackerID != null)
                {
                    if (warrentyTerms?.Count > 0)
                    {
                        IsWarrantyTermsExist = !string.IsNullOrEmpty(warrentyTerms.FirstOrDefault(x => x.ID == WorkOrderData.Payment.WarrantyTrackerID)?.Content);
                    }
                }
            }

            // Clears every guard, which enables the commands. Save calls Initialize after a local
            // update, so this also clears the guards mid-save.
            completeTaps = backTaps = saveTaps = payTaps = taxTaps = discountTaps = TotalPaidTap = deleteTaps = emailTaps = DocsTaps = warrantyTaps = 0;
            IsBusy = false;
            await base.Initialize(navigationData);
        }


        public async override Task SaveDataBeforeNavigation(object navigationData)
        {
            // Runs on every navigation away. The menu message is sent under the FinishPayViewModel
            // sender type, and a save happens only when editable, with its result ignored.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            MessagingCenter.Send<FinishPayViewModel, bool>(this, "MenuOption", true);
            if (Editable)
            {
                await Save();
            }
        }


        /// <summary>
        /// Gets the customer signature pop up command.
        /// </summary>
        /// <value>
        /// The customer signature pop up command.
        /// </value>
        public ICommand CustomerSignaturePopUpCommand => new Command(() => { CustomerSignatureClicked(); });

        /// <summary>
        /// Gets the technician signature pop up command.
        /// </summary>
        /// <value>
        /// The technician signature pop up command.
        /// </value>
        public ICommand TechnicianSignaturePopUpCommand => new Command(() => { TechnicianSignatureClicked(); });
        /// <summary>
        /// Gets the back pressed.
        /// </summary>
        /// <value>
        /// The back pressed.
        /// </value>
        public ICommand BackPressed => new Command(async () => await BackToHomePressed());

        /// <summary>
        /// Gets the warranty command.
        /// </summary>
        /// <value>
        /// The warranty command.
        /// </value>
        public ICommand WarrantyCommand => new Command(() => { WarrantyClicked(); });

        /// <summary>
        /// Gets the clear signature command.
        /// </summary>
        /// <value>
        /// The clear signature command.
        /// </value>
        public ICommand ClearSignatureCommand => new Command(() => { ClearSignatureClicked(); });

        /// <summary>
        /// Gets the signature cancel pop up command.
        /// </summary>
        /// <value>
        /// The signature cancel pop up command.
        /// </value>
        public ICommand SignatureCancelPopupCommand => new Command(() => { SignatureCancelPopupClicked(); });

        /// <summary>
        /// Gets the signature accept pop up command.
        /// </summary>
        /// <value>
        /// The signature accept pop up command.
        /// </value>
        public ICommand SignatureAcceptPopupCommand => new Command(() => { SignatureAcceptPopupClicked(); });

        /// <summary>
        /// Gets the complete work order command.
        /// </summary>
        /// <value>
        /// The complete work order command.
        /// </value>
        public ICommand CompleteWorkOrderCommand => new Command(async () => await CompleteWorkOrderClicked());

        /// <summary>
        /// Gets the pay command.
        /// </summary>
        /// <value>
        /// The pay command.
        /// </value>
        public ICommand PayCommand => new Command(() => { PayClicked(); });

        /// <summary>
        /// Gets the email command.
        /// </summary>
        /// <value>
        /// The email command.
        /// </value>
        public ICommand EmailCommand => new Command(() => { EmailClicked(); });


        /// <summary>
        /// Gets the documents command.
        /// </summary>
        /// <value>
        /// The documents command.
        /// </value>
        public ICommand DocumentsCommand => new Command(() => { DocsClicked(); });

        /// <summary>
        /// Gets the open note command.
        /// </summary>
        /// <value>
        /// The open note command.
        /// </value>
        public ICommand OpenNoteCommand => new Command<WorkTicketItem>((item) => OpenNotePopup(item));

        /// <summary>
        /// Gets the edit command.
        /// </summary>
        /// <value>
        /// The edit command.
        /// </value>
        public ICommand EditCommand => new Command<string>((type) => EditPopup(type));

        /// <summary>
        /// Gets the tax label command.
        /// </summary>
        /// <value>
        /// The tax label command.
        /// </value>
        public ICommand TaxLabelCommand => new Command(async () => await TaxLabelClicked());

        /// <summary>
        /// Gets the discount selection command.
        /// </summary>
        /// <value>
        /// The discount selection command.
        /// </value>
        public ICommand DiscountSelectionCommand => new Command(() => DiscountClicked());

        /// <summary>
        /// Gets the total paid command.
        /// </summary>
        /// <value>
        /// The total paid command.
        /// </value>
        public ICommand TotalPaidCommand => new Command(async () => await TotalPaidClicked());

        /// <summary>
        /// Gets all checked command.
        /// </summary>
        /// <value>
        /// All checked command.
        /// </value>
        public ICommand AllCheckedCommand => new Command<bool>(async (IsSelected) => await CheckedClicked(IsSelected));

        /// <summary>
        /// Gets the command executed when the Hamburger(&#9776;) item number 1 is pressed.
        /// </summary>
        /// <value>
        /// The mb customer information command.
        /// </value>
        public ICommand MBCustomerInformationCommand => new Command(async () => await NavigateToSpecificView(1));

        /// <summary>
        /// Gets the command executed when the Hamburger(&#9776;) item number 2 is pressed.
        /// </summary>
        /// <value>
        /// The mb work order details command.
        /// </value>
        public ICommand MBWorkOrderDetailsCommand => new Command(async () => await NavigateToSpecificView(2));

        /// <summary>
        /// Gets the command executed when the Hamburger(&#9776;) item number 3 is pressed.
        /// </summary>
        /// <value>
        /// The mb materials required command.
        /// </value>
        public ICommand MBMaterialsRequiredCommand => new Command(async () => await NavigateToSpecificView(3));

        /// <summary>
        /// Gets the command executed when the Complete Command(&#10004;) is pressed.
        /// </summary>
        /// <value>
        /// The mb complete command.
        /// </value>
        public ICommand MBCompleteCommand => new Command(async () => await CompleteWorkOrderClicked());

        #endregion

        #region Private methods



        /// <summary>
        /// Edits the popup.
        /// </summary>
        /// <param name="type">The type.</param>
        private void EditPopup(string type)
        {

            // Only the exact string "invoice" opens the invoice comment, which is editable when
            // the screen is. Any other value opens the issues text read-only, with null issues
            // shown as empty.
            if (type == "invoice")
            {
                IsPopupEditable = Editable;
                EditTextPopup = true;
                PopupTitle = AppResources.InvoiceCommentTitle;
                PopupLongText = InvoiceComment;
            }
            else
            {
                IsPopupEditable = false;
                EditTextPopup = true;
                PopupTitle = AppResources.IssueStaticLabel;
                PopupLongText = !string.IsNullOrEmpty(IssuesFound) ? IssuesFound : "";
            }
        }

        /// <summary>
        /// Taxes the label clicked.
        /// </summary>
        private async Task TaxLabelClicked()
        {
            // Blocks a second tap while the tax selector opens. The counter returns to 0 at the
            // end, whether or not the screen is editable.
            if (taxTaps == 0)
                taxTaps += 1;
            else
                return;


            if (Editable)
            {
                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Open Tax Selector");
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                // Passes the current tax group and net taxable amount. The chosen group comes back
                // through the NetTaxableObject message handled in the constructor.
                await NavigationService.NavigateToAsync<TaxSelectorViewModel>(new Tuple<TaxGroupDTO, decimal?>(WorkOrderData?.Payment?.TaxGroup, WorkOrderData?.Payment?.NetTaxable));
            }

            taxTaps = 0;
        }


        /// <summary>
        /// Discounts the clicked.
        /// </summary>
        private async void DiscountClicked()
        {
            // The same tap guard as the tax command, released at the end even when the screen is
            // not editable.
            if (discountTaps == 0)
                discountTaps += 1;
            else
                return;


            if (Editable)
            {
                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Open Discount Selector");
                // The selector opens when the approved price is 0 or more, or a discount already
                // exists. For example, approved −5 with discount 0 shows the alert, while approved
                // −5 with discount 3 opens the selector.
                if (WorkOrderData?.Payment?.TotalApprovedPrice >= 0 || WorkOrderData?.Payment?.TotalDiscount != 0)
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    // Sends the current discount, the job site's address and the approved price,
                    // with a null price converting to 0. The choice returns through the
                    // DiscountObject message.
                    await NavigationService.NavigateToAsync<DiscountSelectorViewModel>(Tuple.Create(WorkOrderData?.Discount, WorkOrderData?.JobSite?.CustomerStreetUnitAddress, Convert.ToDecimal(WorkOrderData?.Payment?.TotalApprovedPrice)));
                }
                else
                    await DialogService?.ShowAlertAsync(AppResources.NotApplyDiscount, "", AppResources.OkButtonTitle);
            }

            discountTaps = 0;
        }

        /// <summary>
        /// Checkeds the clicked.
        /// </summary>
        private async Task CheckedClicked(bool IsSelected)
        {
            // A false argument marks every item completed. A true argument only clears
            // IsAllCheckedCompleted and leaves the items unchanged.
            LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "All Approved");
            if (!IsSelected)
            {
                // Warns when any material linked to one of these items still has quantity
                // outstanding. For example, Required 5 and Issue 3 leave 2 and trigger the prompt.
                // A material with no parent ID is compared as Guid.Empty.
                List<Guid> priceBookItemIds = MockApprovedItems?.Select(x => x.ID)?.ToList();
                var TicketMaterialItems = await DataManager.Instance.TicketMaterialItemService.GetAllWithChildren(x => x.TicketID == TicketID, 1);
                if (TicketMaterialItems?.Count > 0)
                {
                    if (TicketMaterialItems?.Any(mat => priceBookItemIds.Contains(mat.ParentPriceBookItemID ?? Guid.Empty) && (mat.Required - mat.Issue) > 0) == true)
                    {
                        // Cancelling the prompt unticks the checkbox and returns before any item
                        // changes.
                        if (!await DialogService?.ShowOptionsAlertAsync(string.Format(AppResources.IndividualMarkApprovedMessage, AppResources.CompletedCheckBoxTitle ?? ""),
                            AppResources.Warning, AppResources.OkButtonTitle, AppResources.CancelNavTitle))
                        {
                            IsAllCheckedCompleted = false;
                            return;
                        }
                    }
                }
                // ForEach does not await the async lambdas. The status ID lookups can therefore
                // finish after the flags below are set and this method has returned.
                MockApprovedItems?.ForEach(async obj =>
                {
                    // Name and code are first set to the completed title. Because the name is then
                    // non-empty, the code is recomputed through GetStatus, and the work status ID
                    // is looked up by name.
                    obj.WorkStatusName = AppResources.CompletedCheckBoxTitle;
                    obj.WorkStatusCode = AppResources.CompletedCheckBoxTitle;

                    if (!string.IsNullOrEmpty(obj.WorkStatusName))
                    {
                        obj.WorkStatusCode = ConstantVariables.GetStatus((obj.WorkStatusName));
                        obj.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(obj.WorkStatusName);
                    }

                    obj.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();

                });

                IsAllCheckedCompleted = true;
                IsSaveVisible = true;

            }
            else
            {
                IsAllCheckedCompleted = false;
            }
        }

        /// <summary>
        /// Totals the paid clicked.
        /// </summary>
        private async Task TotalPaidClicked()
        {
            // Guards the total-paid screen against a second tap while it opens.
            if (TotalPaidTap == 0)
                TotalPaidTap += 1;
            else
                return;


            LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Open Total Paid");
            // The screen opens only when something has been paid, meaning TotalPaid is above 0.
            // Otherwise the tap just logs.
            if (WorkOrderData?.Payment?.TotalPaid > 0)
            {
                await NavigationService.NavigateToAsync<TotalPaidViewModel>(new Tuple<Models.Ticket.Ticket, WorkOrderMode>(WorkOrderData, Mode));
            }

            // Resetting deleteTaps here lets the next DeletedTotalPaids message from that screen
            // be handled once.
            TotalPaidTap = deleteTaps = 0;
        }


        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Save()
        {

            // The result stays true on several paths, including re-entry, nothing to save, the
            // materials warning, the negative-total alert and a server-handled save. Callers that
            // navigate on true will navigate after those paths as well.
            bool isSuccess = true;

            if (saveTaps == 0)
                saveTaps += 1;
            else
                return isSuccess;

            // Nothing is dirty, so the guard is released and nothing is written.
            if (!IsSaveVisible)
            {
                saveTaps = 0;
                return isSuccess;
            }

            IsBusy = true;

            //Check quantity
            List<MaterialsRequired> materialsRequireds = new List<MaterialsRequired>();

            //Completing
            {
                // Materials come from the first element of the returned tuple. They are mapped
                // only when that list has items, and otherwise stay as an empty list.
                var priceBookItems = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(TicketID);

                if (priceBookItems?.Item1?.Count > 0)
                {
                    materialsRequireds = priceBookItems?.Item1?.ToAutoMap<List<MaterialsRequired>>().ToList();
                }
            }

            // Saving stops when any non-returnable material has a negative issued quantity. Their
            // item numbers are listed comma-separated, for example "A1, B2".
            if (materialsRequireds?.Any(x => x.Returnable == false && x.Issue < 0) == true)
            {
                saveTaps = 0;
                IsBusy = false;

                //Warning
                {
                    List<string> itemNumbers = materialsRequireds?.Where(x => x.Returnable == false && x.Issue < 0)?.Select(x => x.ItemNo)?.ToList();

                    await DialogService?.ShowAlertAsync(string.Join(", ", itemNumbers), "", AppResources.OkButtonTitle);
                }


            }
            else if (TotalAmount >= 0)
            {
                // The upper bound is exclusive. A total equal to TotalMax gets the too-large
                // alert.
                if (TotalAmount < ConstantVariables.TotalMax)
                {
                    if (WorkOrderData.Payment == null)
                    {
                        WorkOrderData.Payment = new Payment();
                    }

                    // The working signatures become the stored ones. A cleared or cancelled Temp
                    // value therefore overwrites a stored signature with an empty one.
                    WorkOrderData.Payment.TechnicianSignImg = WorkOrderData.Payment?.TempTechnicianSignImg;
                    WorkOrderData.Payment.CustomerSignImg = WorkOrderData.Payment?.TempCustomerSignImg;

                    // Refreshes every item's work status and status IDs before the items are
                    // copied for the save.
                    await UpdateStatusIds();
                    // Only space characters are trimmed from each end. Tabs and line breaks are
                    // kept.
                    WorkOrderData.Payment.InvoiceComment = WorkOrderData?.Payment?.InvoiceComment?.TrimStart(' ');
                    WorkOrderData.Payment.InvoiceComment = WorkOrderData?.Payment?.InvoiceComment?.TrimEnd(' ');

                    // The one-second pause follows UpdateStatusIds, which awaits each item's
                    // lookups. The items are copied for the save only after this pause.
                    await Task.Delay(1000);

                    //Work Order Items
                    List<WorkTicketItem> workTicketItems = MockApprovedItems?.ToList();

                    //Work Order Attachments
                    List<FileData> fileDatas = new List<FileData>();
                    {
                        // Attachments are reread from local storage so the outgoing ticket carries
                        // them unchanged.
                        var workAttachments = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByTicketID(TicketID);

                        if (workAttachments?.Count > 0)
                        {
                            fileDatas = workAttachments.ToAutoMap<List<FileData>>();
                        }
                    }

                    //////To DB WorkOrder
                    var workTicketData = await this.WorkOrderData.ToDBWorkTicket(workTicketItems, materialsRequireds, fileDatas);

                    // Online saves go to the server first. Offline saves skip it and only queue a
                    // transaction before the local update.
                    if (this.IsInternetAvailable)
                    {
                        var workTicketResult = await this.workTicketService.PutSubWorkTicketAsync(workTicketData, ConstantVariables.OperationType.Save, WorkOrderSubEntity.Payment, false);
                        // When the second tuple value is true, the method returns at once. The
                        // local copy is not updated, Initialize is not rerun and IsSaveVisible
                        // stays true.
                        if (workTicketResult.Item2)
                        {
                            this.saveTaps = 0;
                            this.IsBusy = false;

                            return isSuccess;
                        }
                        else
                        {
                            // Otherwise the server's returned ticket replaces the one sent. A null
                            // result leads to the failure alert below.
                            workTicketData = workTicketResult.Item1;
                        }
                    }
                    else
                    {
                        // The transaction is queued by ticket ID before the local update, so the
                        // save is recorded as pending for later sending.
                        await this.workTicketService.SaveOfflineTransactions(workTicketData.ID, ConstantVariables.OperationType.Save, WorkOrderSubEntity.Payment, false);
                    }

                    //to Local DB
                    if (workTicketData != null)
                    {
                        try
                        {
                            // The local ticket is updated, remapped and reloaded through
                            // Initialize. The reload resets the guard counters and IsBusy before
                            // the save finishes.
                            await DataManager.Instance.WorkTicketService.UpdateWorkTicket(workTicketData, false);
                            WorkOrderData = workTicketData.ToAutoMap<Ticket>();

                            await Initialize(ConfigurationService.WorkOrder);
                            IsSaveVisible = false;
                            this.DialogService.ShowToast(AppResources.SaveSuccessAlert, ConstantVariables.ToastDuration);
                        }
                        catch (Exception ex)
                        {
                            // A local failure logs the error, marks the save failed and shows the
                            // failure alert with the ticket number.
                            workTicketData = null;
                            isSuccess = false;
                            LoggerService.Info("WORK ORDER:Save:Local Database >> " + ex.Message);
                            LoggerService.ACTrackError(ex, new Dictionary<string, string>
                                {
                                    { "Method", "FinishPayViewModel >> Save"},
                                });
                            await this.DialogService.ShowAlertAsync(string.Format(AppResources.SaveFailAlert, WorkOrderData.TicketNumber), AppResources.SuccessTitle, AppResources.OkButtonTitle);
                        }
                    }
                    else
                    {
                        // A null ticket, from a failed server response, shows the same failure
                        // alert, while isSuccess stays true.
                        await this.DialogService.ShowAlertAsync(string.Format(AppResources.SaveFailAlert, WorkOrderData.TicketNumber), AppResources.SuccessTitle, AppResources.OkButtonTitle);
                    }
                }
                else
                {
                    // A total at or above TotalMax fails the save after the alert.
                    isSuccess = false;
                    await this.DialogService?.ShowAlertAsync(AppResources.TotalMaxAmount, "", AppResources.OkButtonTitle);
                }
            }
            else
            {
                // A negative total shows an alert. The result is not set to false on this path.
                await this.DialogService?.ShowAlertAsync(AppResources.SaveNegativeAmount, "", AppResources.OkButtonTitle);
            }

            // Shared exit for the paths that do not return early. It releases the guard and clears
            // busy.
            saveTaps = 0;
            IsBusy = false;

            return isSuccess;
        }

        /// <summary>
        /// Items are processed one after another, each awaiting its own lookups. The work status ID
        /// is looked up by code here, where Initialize and CheckedClicked look it up by name.
        /// </summary>
        private async Task UpdateStatusIds()
        {
            foreach (var obj in MockApprovedItems)
            {
                if (!string.IsNullOrEmpty(obj.WorkStatusName))
                {
                    obj.WorkStatusCode = ConstantVariables.GetStatus((obj.WorkStatusName));
                    obj.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(obj.WorkStatusCode);
                }
                // Every item gets the same StatusID lookup, including items with no work status
                // name.
                obj.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();

            }
        }

        /// <summary>
        /// Backs to home pressed.
        /// </summary>
        public async Task BackToHomePressed()
        {
            // The keyboard is hidden on every tap, even one the guard then drops.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (backTaps == 0)
                backTaps += 1;
            else
                return;

            LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Back");

            // View mode, or a screen with nothing dirty, returns to the dashboard without saving.
            // Otherwise BackToHomePage saves first.
            if (this.Mode == WorkOrderMode.View)
            {
                await this.NavigationService.NavigateToPopAsync<DashboardViewModel>();
            }
            else if (!IsSaveVisible)
            {
                await NavigationService.NavigateToPopAsync<DashboardViewModel>();
            }
            else
            {
                await this.BackToHomePage();
            }
            backTaps = 0;
        }

        /// <summary>
        /// Backs to home page.
        /// </summary>
        private async Task BackToHomePage()
        {
            // A non-editable screen skips the save and navigates. An editable one navigates only
            // if Save returns true.
            bool isSuccess = true;

            if (Editable)
            {
                isSuccess = await this.Save();
            }
            if (isSuccess)
            {
                await NavigationService.NavigateToPopAsync<DashboardViewModel>();
            }
        }

        /// <summary>
        /// Adds the payment.
        /// </summary>
        /// <param name="paidDetail">The paid detail.</param>
        private async Task AddPayment(PaidDetail paidDetail)
        {
            // A null detail is ignored and the screen is not marked dirty.
            if (paidDetail != null)
            {
                IsSaveVisible = true;

                // Name and code are copied from the payment type. A null type leaves both null and
                // skips the type ID lookup.
                paidDetail.PaymentTypeName = paidDetail?.PaymentType?.Description;
                paidDetail.PaymentTypeCode = paidDetail?.PaymentType?.Code;
                // Links the detail to the ticket's payment. A new random ID is used only when no
                // payment object exists.
                paidDetail.PaymentID = WorkOrderData.Payment != null ? WorkOrderData.Payment.ID : Guid.NewGuid();
                if (paidDetail?.PaymentType != null)
                    paidDetail.PaymentTypeID = await DataManager.Instance.PaidDetailService.GetPaymentTypeID(paidDetail.PaymentType.Code);
                ObservableCollection<PaidDetail> paidDetails = WorkOrderData.Payment.PaidDetails;
                if (paidDetails != null)
                {
                    // The same instance, or an equal detail, is not added twice when a message
                    // repeats.
                    if (!paidDetails.Contains(paidDetail))
                    {
                        paidDetails?.Add(paidDetail);
                    }

                    WorkOrderData.Payment.PaidDetails = paidDetails;
                    // The payer name goes to the ticket's CustomerName, not to the payment's
                    // CustomerName that the text field edits.
                    WorkOrderData.CustomerName = paidDetail.PayerName;
                    // TotalPaid is the sum of all details. For example, 30 and 20 give 50.
                    WorkOrderData.Payment.TotalPaid = paidDetails.Sum(x => x.Amount);

                    ticketService.PerformedCalculations(WorkOrderData.Payment, WorkOrderData.Discount, MockApprovedItems.ToList());
                    // TotalAmount is not recomputed here, so the balance uses the last total. For
                    // example, 98 − 50 − 0 gives 48.
                    WorkOrderData.Payment.BalanceDue = Convert.ToDecimal(TotalAmount - Convert.ToDouble(WorkOrderData?.Payment?.TotalPaid) - Convert.ToDouble(WorkOrderData?.Payment?.AppliedCredit));
                }
            }
        }

        /// <summary>
        /// Opens the note popup.
        /// </summary>
        /// <param name="item">The item.</param>
        private void OpenNotePopup(WorkTicketItem item)
        {
            // Shows the item's note in the note popup.
            NoteText = item.Note;
            NotePopup = true;
        }

        /// <summary>
        /// Customers the signature clicked.
        /// </summary>
        private void CustomerSignatureClicked()
        {

            if (Editable)
            {
                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Open Customer Signature popup");
                // The flags are set before ClearSignatureClicked, so the clear empties only the
                // customer's working signature. The stored one stays until an accept or a save
                // copies Temp over it.
                IsCustomer = true;
                IsTechnician = false;
                SignaturePopup = true;
                ClearSignatureClicked();
            }
        }

        /// <summary>
        /// Technicians the signature clicked.
        /// </summary>
        private void TechnicianSignatureClicked()
        {
            if (Editable)
            {
                // Mirrors the customer popup. The technician flag is set first, so only the
                // technician's working signature is cleared.
                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Open Technician Signature popup");
                IsCustomer = false;
                IsTechnician = true;
                SignaturePopup = true;
                ClearSignatureClicked();
            }
        }

        /// <summary>
        /// Strokes the complete asynchronous.
        /// </summary>
        /// <param name="signaturePadView">The signature pad view.</param>
        public async Task StrokeComplete(SignaturePadView signaturePadView)
        {
            // Keeps the pad so that ClearSignatureClicked can clear it and the signature function
            // can read its points.
            Signature = signaturePadView;

            // Rebuilt on each stroke. It renders the whole pad as a PNG and returns it
            // base64-encoded, or an empty string when no points exist.
            SignatureFunc = async () =>
            {
                if (Signature.Points != null && Signature?.Points?.Count() > 0)
                {
                    using (var stream = await Signature?.GetImageStreamAsync(SignatureImageFormat.Png))
                    {
                        return Convert.ToBase64String(await Views.ImageConverter.ReadFully(stream));
                    }
                }
                return await Task.Run(() => { return string.Empty; });
            };

            // The encoded pad becomes the working text that the accept handler checks and decodes.
            SignatureText = await SignatureFunc?.Invoke();

            // The text is stored for the active party only. With neither flag set it is kept in
            // SignatureText but not written to the payment.
            if (IsCustomer)
            {
                WorkOrderData.Payment.TempCustomerSignImg = SignatureText;
            }
            else if (IsTechnician)
            {
                WorkOrderData.Payment.TempTechnicianSignImg = SignatureText;
            }
        }

        /// <summary>
        /// Clears the signature clicked.
        /// </summary>
        private void ClearSignatureClicked()
        {
            // Only the active party's working signature is emptied. The shared text is cleared and
            // the pad wiped whichever party is active.
            if (IsCustomer)
            {
                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Clear Customer Signature");
                WorkOrderData.Payment.TempCustomerSignImg = string.Empty;
            }
            else if (IsTechnician)
            {
                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Clear Technician Signature");
                WorkOrderData.Payment.TempTechnicianSignImg = string.Empty;
            }

            SignatureText = string.Empty;
            Signature?.Clear();
        }

        /// <summary>
        /// Signatures the cancel pop up clicked.
        /// </summary>
        private void SignatureCancelPopupClicked()
        {
            // The log text is built before ClearSignatureClicked so it still names the active
            // party. That call empties its working signature, which the next save copies into the
            // stored field.
            LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Cancel " + (IsCustomer ? "Customer" : "Technician") + " Signature popup");
            ClearSignatureClicked();
            IsCustomer = false;
            IsTechnician = false;
            SignaturePopup = false;
        }

        /// <summary>
        /// Signatures the accept pop up clicked.
        /// </summary>
        private async void SignatureAcceptPopupClicked()
        {
            // An empty pad blocks the accept. The popup stays open with both flags unchanged.
            if (string.IsNullOrEmpty(SignatureText))
            {
                string customerOrTechnician = IsCustomer ? "Customer" : "Technician";
                await this.DialogService.ShowAlertAsync($"{customerOrTechnician} signature cannot be empty.", "", "Ok");
                return;
            }
            LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Accept " + (IsCustomer ? "Customer" : "Technician") + " Signature popup");
            // The toggle hides the open popup, and the same flag is set false again below.
            SignaturePopup = !SignaturePopup;
            // Both parties' working signatures are copied to the stored fields, not just the
            // active one.
            WorkOrderData.Payment.CustomerSignImg = WorkOrderData.Payment.TempCustomerSignImg;
            WorkOrderData.Payment.TechnicianSignImg = WorkOrderData.Payment.TempTechnicianSignImg;

            if (IsCustomer)
            {
                // The lambda reads SignatureText each time the image opens its stream, not when
                // this line runs.
                CustomerSignImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(SignatureText)));
                // An empty title puts the click-title text into the validatable value, which
                // satisfies its not-empty rule.
                CustomerSignBtnTitle = string.Empty;
            }
            else if (IsTechnician)
            {
                TechSignImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(SignatureText)));
                TechnicianSignBtnTitle = string.Empty;
            }
            IsCustomer = false;
            IsTechnician = false;
            SignaturePopup = false;
            // Accepting a signature marks the screen dirty, so leaving will save it.
            IsSaveVisible = true;
        }

        /// <summary>
        /// Alreadies the save signatures.
        /// </summary>
        private void AlreadySaveSignatures()
        {
            // Images are built only for stored signatures that are non-empty base64 text. Each
            // lambda reads the payment's field when its stream is opened.
            if (!string.IsNullOrEmpty(WorkOrderData.Payment.CustomerSignImg))
            {
                CustomerSignImage = ImageSource.FromStream(() => (new MemoryStream(Convert.FromBase64String(WorkOrderData.Payment.CustomerSignImg))));
                CustomerSignBtnTitle = string.Empty;
                IsCustomer = false;
            }
            if (!string.IsNullOrEmpty(WorkOrderData.Payment.TechnicianSignImg))
            {
                TechSignImage = ImageSource.FromStream(() => (new MemoryStream(Convert.FromBase64String(WorkOrderData.Payment.TechnicianSignImg))));
                TechnicianSignBtnTitle = string.Empty;
                IsTechnician = false;
            }
        }

        /// <summary>
        /// Warranties the clicked.
        /// </summary>
        private async void WarrantyClicked()
        {
            // Works only when editable. The event is logged before the guard, so a dropped second
            // tap is still logged.
            if (Editable)
            {
                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Open Warranty");
                if (warrantyTaps == 0)
                    warrantyTaps += 1;
                else
                    return;

                IsBusy = true;

                var result = await DataManager.Instance.WarrentyTermService.Get();
                List<EvleLio.Entity.FS.WarrentyTerm> warrentyTerms = result;

                if (warrentyTerms?.Count > 0)
                {
                    // The term is matched by the payment's tracker ID. No match or empty content
                    // still opens the screen with an empty string; only an empty term list shows
                    // the alert.
                    string content = warrentyTerms.FirstOrDefault(x => x.ID == WorkOrderData.Payment.WarrantyTrackerID)?.Content;
                    content = !string.IsNullOrEmpty(content) ? content : string.Empty;
                    await NavigationService.NavigateToAsync<WarrantyTermsViewModel>(content);
                }
                else
                {
                    await DialogService.ShowAlertAsync(AppResources.NoWarrantyTerms, "", AppResources.OkButtonTitle);
                }
                IsBusy = false;
            }
            // Released here on every pass that gets past the guard, and also when the screen is
            // not editable.
            warrantyTaps = 0;
        }

        /// <summary>
        /// Pays the clicked.
        /// </summary>
        private async void PayClicked()
        {
            // Works only when editable, with the guard inside that check. New payments come back
            // through the AddPayment message.
            if (Editable)
            {
                if (payTaps == 0)
                    payTaps += 1;
                else
                    return;


                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Open Payment");
                // Passes the payment, the current total and false to the payment screen.
                await NavigationService.NavigateToAsync<PaymentViewModel>(new Tuple<Models.Ticket.Payment, double, bool>(WorkOrderData.Payment, TotalAmount, false));
                payTaps = 0;
            }
        }

        /// <summary>
        /// Emails the clicked.
        /// </summary>
        private async void EmailClicked()
        {
            if (Editable)
            {
                // Offline taps show an alert before the guard is touched, so the counter stays at
                // 0.
                if (!IsInternetAvailable)
                {
                    await this.DialogService.ShowAlertAsync(AppResources.EmailOffline, "", "Ok");
                    return;
                }

                if (emailTaps == 0)
                    emailTaps += 1;
                else
                    return;


                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Open Email");

                // The save result is ignored, and the email screen opens with the ticket ID either
                // way.
                await this.Save();
                await NavigationService.NavigateToAsync<EmailViewModel>(this.WorkOrderData.ID);

                emailTaps = 0;
            }
        }

        /// <summary>
        /// Opens the documents.
        /// </summary>
        private async void DocsClicked()
        {
            if (Editable)
            {
                if (!IsInternetAvailable)
                {
                    await this.DialogService.ShowAlertAsync(AppResources.EmailOffline, "", "Ok");
                    return;
                }

                if (DocsTaps == 0)
                    DocsTaps += 1;
                else
                    return;

                bool isSuccess = true;

                if (Editable)
                {
                    // Navigation to documents happens only when the save returns true.
                    isSuccess = await this.Save();
                }

                if (isSuccess)
                {
                    // Worked is false if any item has no work status code or still has the
                    // approved status. For example, one approved item among three completed gives
                    // false. An empty list gives true.
                    bool isWorked = true;
                    if (MockApprovedItems != null && MockApprovedItems.Any())
                    {
                        if (MockApprovedItems.Any(x => string.IsNullOrEmpty(x.WorkStatusCode) || x.WorkStatusName == AppResources.ApprovedStatus))
                            isWorked = false;
                    }


                    await NavigationService.NavigateToAsync<DocumentsViewModel>(new Tuple<Guid, string, bool>(this.WorkOrderData.ID, this.WorkOrderData.TicketNumber, isWorked));
                }

                DocsTaps = 0;
            }
        }
        /// <summary>
        /// Adds the validations.
        /// </summary>
        private void AddValidations()
        {
            // New objects replace the old ones, so rules do not pile up when Initialize runs
            // again.
            CustSignature = new ValidatableObject<string>();
            TechSignature = new ValidatableObject<string>();

            CustSignature?.Validations?.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.CustomerSignatureError });
            TechSignature?.Validations?.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.TechnicianSignatureError });
        }


        /// <summary>
        /// Completes the work order clicked.
        /// </summary>
        private async Task CompleteWorkOrderClicked()
        {
            // Blocks a second completion while one is in progress. It is released on each exit
            // path.
            if (completeTaps == 0)
                completeTaps += 1;
            else
                return;

            // Helpers may complete even when the screen is not editable.
            if (Editable || GlobalUserAppointment.IsHelper)
            {
                LoggerService.ACTrackEvent(TicketUsageEvents.FINISH_AND_PAY, "Complete Work Order");
                MessagingCenter.Send<ViewModelBase, bool>(this, "MenuOption", true);

                // Counts helpers whose appointment is not both completed and readyForReview. For
                // example, two helpers, one of them completed and ready for review, give 1.
                var helperCount = WorkOrderData?.UserAppointments
                 ?.Count(x => x.IsHelper == true && !(x.Status == "completed" && x.SubStatus == "readyForReview"));
                // A non-helper user with pending helpers sees the helper warning, online or
                // offline text. Everyone else, or a null count, gets the plain confirmation.
                string message = (helperCount > 0 && !GlobalUserAppointment.IsHelper) ? (IsInternetAvailable ? AppResources.HelperWarningMessage : AppResources.HelperWarningMessageOffline) : AppResources.CompleteOrderConfirmation;
                if (await this.DialogService.ShowOptionsAlertAsync(message, string.Empty, AppResources.Yes, AppResources.No))
                {
                    IsBusy = true;
                    // Non-helpers need a balance and total of 0 or more, so a balance of −5 is
                    // refused. A null balance also fails. Helpers skip both tests.
                    if ((WorkOrderData?.Payment?.BalanceDue >= 0 && TotalAmount >= 0) || GlobalUserAppointment.IsHelper)
                    {
                        // The same exclusive TotalMax limit as Save, skipped for helpers.
                        if (TotalAmount < ConstantVariables.TotalMax || GlobalUserAppointment.IsHelper)
                        {
                            // A false result has already shown its alert. The method then falls
                            // through to clear busy and release the guard.
                            if ((await IsRequestValidated()) == true)
                            {
                                IsBusy = true;
                                // The working signatures become the stored ones before the
                                // outgoing ticket is built.
                                WorkOrderData.Payment.TechnicianSignImg = WorkOrderData.Payment?.TempTechnicianSignImg;
                                WorkOrderData.Payment.CustomerSignImg = WorkOrderData.Payment?.TempCustomerSignImg;

                                await UpdateStatusIds();
                                WorkOrderData.Payment.InvoiceComment = WorkOrderData?.Payment?.InvoiceComment?.TrimStart(' ');
                                WorkOrderData.Payment.InvoiceComment = WorkOrderData?.Payment?.InvoiceComment?.TrimEnd(' ');

                                await Task.Delay(1000);

                                //Work Order Items
                                List<WorkTicketItem> workTicketItems = MockApprovedItems?.ToList();

                                //Materials Required
                                List<MaterialsRequired> materialsRequired = new List<MaterialsRequired>();
                                {
                                    // The materials feed both the outgoing ticket and the
                                    // inventory update after a successful completion.
                                    var priceBookItems = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(TicketID);
                                    if (priceBookItems != null)
                                    {
                                        if (priceBookItems.Item1?.Count > 0)
                                        {
                                            materialsRequired = priceBookItems?.Item1?.ToAutoMap<List<MaterialsRequired>>().ToList();
                                        }
                                    }
                                }

                                //Work Order Attachments
                                List<FileData> fileDatas = new List<FileData>();
                                {
                                    var workAttachments = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByTicketID(TicketID);

                                    if (workAttachments.Count > 0)
                                    {
                                        fileDatas = workAttachments.ToAutoMap<List<FileData>>();
                                    }
                                }

                                //////To DB WorkOrder
                                var workTicketData = await this.WorkOrderData.ToDBWorkTicket(workTicketItems, materialsRequired, fileDatas);

                                if (this.IsInternetAvailable)
                                {
                                    var workTicketResult = await this.workTicketService.PutSubWorkTicketAsync(workTicketData, ConstantVariables.OperationType.Complete, WorkOrderSubEntity.Payment, false);
                                    // When the second tuple value is true, the method returns with
                                    // no success alert, no inventory update and no navigation.
                                    if (workTicketResult.Item2)
                                    {
                                        this.completeTaps = 0;
                                        this.IsBusy = false;

                                        return;
                                    }
                                    else
                                    {
                                        // Otherwise the server's returned ticket is used. A null
                                        // result shows the completion failure alert.
                                        workTicketData = workTicketResult.Item1;
                                    }
                                }

                                //to Local DB
                                if (workTicketData != null)
                                {
                                    try
                                    {
                                        // Online, the local ticket and its children are deleted
                                        // once the server has accepted the completion. Offline,
                                        // the ticket is updated locally and a Complete transaction
                                        // is queued after that update.
                                        if (this.IsInternetAvailable)
                                        {
                                            await DataManager.Instance.WorkTicketService.DeleteWorkTicketWithChildren(workTicketData.ID);
                                        }
                                        else
                                        {
                                            await DataManager.Instance.WorkTicketService.UpdateWorkTicket(workTicketData, false);
                                            await this.workTicketService.SaveOfflineTransactions(workTicketData.ID, ConstantVariables.OperationType.Complete, WorkOrderSubEntity.Payment, false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggerService.Info("FINISH AND PAY:Complete Order:Local Database >> " + ex.Message);

                                        LoggerService.ACTrackError(ex, new Dictionary<string, string>
                                        {
                                            { "Method", "FinishPayViewModel >> CompleteWorkOrderClicked"},
                                        });
                                        // Online, the server already holds the completion;
                                        // offline, the failed local write or queue stops here.
                                        if (!this.IsInternetAvailable)
                                        {
                                            await this.DialogService.ShowAlertAsync(AppResources.CompleteFailAlert, "", AppResources.OkButtonTitle);
                                            IsBusy = false;
                                            completeTaps = 0;
                                            return;
                                        }
                                    }

                                    // Reached after a local step succeeds, and also online after a
                                    // failed delete.
                                    await this.DialogService.ShowAlertAsync(AppResources.CompleteSuccessAlert, "", AppResources.OkButtonTitle);

                                    //Update Local Database Inventory
                                    await FSMobileApp.ViewModels.Base.Utility.UpdateOrRevertInventoryInFS_IM(materialsRequired, false);

                                    // Goes to the dashboard without triggering a save, then
                                    // removes this screen from the back stack.
                                    await NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
                                    await NavigationService.RemoveLastFromBackStackAsync();
                                }
                                else
                                    await this.DialogService.ShowAlertAsync(AppResources.CompleteFailAlert, "", AppResources.OkButtonTitle);
                            }
                        }
                        else
                        {
                            // Besides the alert, the menu container is hidden through a message
                            // sent under this class's sender type.
                            await this.DialogService?.ShowAlertAsync(AppResources.TotalMaxAmount, "", AppResources.OkButtonTitle);
                            MessagingCenter.Send<FinishPayViewModel, bool>(this, "HideMenuContainer", true);
                        }
                    }
                    else
                    {
                        await this.DialogService?.ShowAlertAsync(AppResources.CompleteWONegativeAmount, "", AppResources.OkButtonTitle);
                    }
                    // Clears busy after any outcome of the confirmed branch. The early returns
                    // clear it themselves.
                    IsBusy = false;
                }
            }

            // Releases the guard on every path that does not return early, including a No answer
            // and a non-editable, non-helper user.
            completeTaps = 0;
        }

        /// <summary>
        /// Determines whether every approved item has a work status set.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> IsRequestValidated()
        {

            // A null or empty list passes, and helpers skip the check. Otherwise any item with no
            // code or with the approved status name blocks completion with an alert.
            if (MockApprovedItems != null && MockApprovedItems.Any())
            {
                if (!GlobalUserAppointment.IsHelper)
                {
                    if (MockApprovedItems.Any(x => string.IsNullOrEmpty(x.WorkStatusCode) || x.WorkStatusName == AppResources.ApprovedStatus))
                    {
                        await this.DialogService.ShowAlertAsync(AppResources.WorkStatusAlert, "", AppResources.OkButtonTitle);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Navigates to the selected section of the work order.
        /// </summary>
        /// <returns></returns>
        public async Task NavigateToSpecificView(int option)
        {
            // Each option saves first when editable and moves on only if Save returns true. It
            // then removes this screen from the back stack, so back does not return here.
            bool isSuccess = true;

            switch (option)
            {
                //Customer Information
                case 1:
                    if (Editable)
                    {
                        isSuccess = await this.Save();
                    }
                    if (isSuccess)
                    {
                        await NavigationService.NavigateToAsync<CustomerInfoViewModel>(ConfigurationService?.WorkOrder, true);
                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                    break;
                //Work Order Details
                case 2:
                    if (Editable)
                    {
                        isSuccess = await this.Save();
                    }
                    if (isSuccess)
                    {
                        await NavigationService.NavigateToAsync<WorkOrderDetailsViewModel>(ConfigurationService?.WorkOrder, true);
                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                    break;
                //Materials Required
                case 3:
                    if (Editable)
                    {
                        isSuccess = await this.Save();
                    }
                    if (isSuccess)
                    {
                        await NavigationService.NavigateToAsync<MaterialsRequiredViewModel>(ConfigurationService?.WorkOrder, true);
                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                    break;
                // Any number other than 1 to 3 shows an alert and stays on this screen. The bound
                // menu commands pass only 1, 2 and 3.
                default:
                    await DialogService?.ShowAlertAsync("Invalid Option", "", AppResources.Yes);
                    break;
            }
            // Runs after every option, including failed saves and the invalid case, so the
            // keyboard and menu are hidden even when no navigation happened.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            MessagingCenter.Send<FinishPayViewModel, bool>(this, "HideMenuContainer", true);
        }
        #endregion
    }
}
