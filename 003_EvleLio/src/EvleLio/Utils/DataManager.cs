/*
 * Keeps one process-wide object that holds a single instance of each database service used by the
 * app. Callers reach it through Instance, which builds the object on first use but leaves every
 * service field null. InitialiseDatabaseService must run before any field is used: it builds every
 * service, then blocks while the material item, work ticket and estimate views are created one
 * after another. ReIndexing can run at any time and does nothing until the pricebook item service
 * exists. All callers share the same object and its public fields, so anything one caller assigns
 * is seen by every other caller.
 */
using EvleLio.DatabaseService.Common;
using EvleLio.DatabaseService.FS;
using EvleLio.DatabaseService.FS.Estimate;
using EvleLio.DatabaseService.IM;
using System.Threading.Tasks;

namespace EvleLio.Utils
{
    /// <summary>
    /// Exposes the services as public fields rather than properties, so any caller can read or
    /// overwrite them. Creating the object sets up none of the services, and nothing stops a caller
    /// from reading a field before initialisation.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// Each service field stays null until InitialiseDatabaseService runs. Each later call to
        /// that method puts a new instance in every field, so references a caller saved earlier
        /// keep pointing at the old services.
        /// </summary>
        public ActiveSessionService ActiveSessionService;
        public SessionService SessionService;
        public SettingService SettingService;
        public IMUserService IMUserService;
        public CodeTypeService CodeTypeService;
        public CodeTypeSystemService CodeTypeSystemService;
        public DiscountService DiscountService;
        public InventoryService InventoryService;
        public ItemService ItemService;
        public ItemAliasService ItemAliasService;
        public LaborItemService LaborItemService;
        public MaterialItemService MaterialItemService;
        public PricebookItemPriceService PricebookItemPriceService;
        public PricebookItemService PricebookItemService;
        public PricebookItemViewService PricebookItemViewService;
        public PriceBucketService PriceBucketService;
        public ProductCategoryService ProductCategoryService;
        public ServiceItemLaborService ServiceItemLaborService;
        public ServiceItemMaterialService ServiceItemMaterialService;
        public TaxCodeService TaxCodeService;
        public TaxGroupService TaxGroupService;
        public WarrentyTermService WarrentyTermService;
        public UserService UserService;
        public CompanyService CompanyService;
        public SecurityRoleService SecurityRoleService;
        public LocationStockService LocationStockService;
        public ServiceItemService ServiceItemService;
        public ItemAttachmentService ItemAttachmentService;
        /// <summary>
        /// The field name is singular, but its type is WorkOrderAttachmentsService. Search for the
        /// type name when looking for where it is constructed.
        /// </summary>
        public WorkOrderAttachmentsService WorkOrderAttachmentService;
        public EquipmentCategoryService EquipmentCategoryService;
        public EquipmentManufacturerService EquipmentManufacturerService;
        public EquipmentService EquipmentService;
        public EquipmentWarrantiesService EquipmentWarrantiesService;
        public EquipmentAgreementService EquipmentAgreementService;
        public WarrentyTypeService WarrentyTypeService;
        public ItemLinkedEquipmentService ItemLinkedEquipmentService;
        public ServiceAgreementItemService ServiceAgreementItemService;
        public ServiceAgreementItemCategoryService ServiceAgreementItemCategoryService;
        public ServiceAgreementService ServiceAgreementService;
        public ServiceAgreementAttachmentService ServiceAgreementAttachmentService;
        public ServiceAgreementItemAttachmentService ServiceAgreementItemAttachmentService;
        public PromisedTimeService PromisedTimeService;
        public JobSiteService JobSiteService;
        public ContactService ContactService;
        public TicketItemService TicketItemService;
        public LocationStockInfoService LocationStockInfoService;
        public TicketMaterialItemService TicketMaterialItemService;
        public PaidDetailService PaidDetailService;
        public PaymentService PaymentService;
        public WorkTicketService WorkTicketService;
        public TicketDiscountService TicketDiscountService;
        public PriorityService PriorityService;
        public ServiceTypeService ServiceTypeService;
        public UserAppointmentService UserAppointmentService;
        public AppointmentUserService AppointmentUserService;
        public CustomerService CustomerService;
        public CustomerContactService CustomerContactService;
        public TicketAttachmentsService TicketAttachmentsService;
        public OfflineAttachmentsService OfflineAttachmentsService;
        public OfflineTransactionService OfflineTransactionService;
        public FailedTransactionService FailedTransactionService;
        /// <summary>
        /// The field name leaves out the "Db" in the type name. The same is true of
        /// IMInventoryService on the next line, which holds an IMInventoryDbService.
        /// </summary>
        public IMInventoryBinDbService IMInventoryBinService;
        public IMInventoryDbService IMInventoryService;
        public EstimateService EstimateService;
        public EstimateAttachmentService EstimateAttachmentService;
        public EstimateDiscountService EstimateDiscountService;
        public EstimateExternalAttachmentService EstimateExternalAttachmentService;
        public EstimateItemService EstimateItemService;
        public EstimateOptionService EstimateOptionService;
        public EstimateTermsAndConditionTrackerService EstimateTermsAndConditionTrackerService;
        /// <summary>
        /// Unlike the other fields, this one and its type have no "Service" suffix. It is still
        /// constructed together with the others in InitialiseDatabaseService.
        /// </summary>
        public EstimateItemLinkedEquipments EstimateItemLinkedEquipments;
        public EstimatePaymentService EstimatePaymentService;
        public EstimateServiceTypeService EstimateServiceTypeService;
        public PromisedTimeTypeService PromisedTimeTypeService;
        public EstimateMaterialItemService EstimateMaterialItemService;
        public EstimateLocationStockInfoService EstimateLocationStockInfoService;
        public PriorityLookupService PriorityLookupService;
        public DepartmentsService DepartmentsService;
        public EstimateLiteService EstimateLiteService;

        /// <summary>
        /// Stays null until Instance is first read, and is never reset, so the same object lives
        /// for the rest of the process.
        /// </summary>
        private static DataManager instance = null;
        /// <summary>
        /// Used only to make creating the single instance safe across threads. Reads after creation
        /// never take the lock.
        /// </summary>
        private static readonly object padlock = new object();
        /// <summary>
        /// Creates the instance lazily with double-checked locking. Only the first reader pays for
        /// the lock and the constructor, and the object it returns has no services yet.
        /// </summary>
        public static DataManager Instance
        {
            get
            {
                // This check runs without the lock, so once the instance exists every later read
                // returns right away.
                if (instance == null)
                {
                    // Only one thread at a time can run the creation block below, so two threads
                    // cannot both finish building an object.
                    lock (padlock)
                    {
                        // The check is repeated inside the lock for this case: threads A and B
                        // both see null above, and A takes the lock and creates the instance. When
                        // B then gets the lock, it sees the instance A created and does not build
                        // a second one.
                        if (instance == null)
                        {
                            // The constructor does nothing beyond the field defaults, so creating
                            // the object cannot throw here.
                            instance = new DataManager();
                        }
                    }
                }
                // Returns the shared object. Whether its services are built depends on whether
                // InitialiseDatabaseService has run.
                return instance;
            }
        }

        /// <summary>
        /// Builds every service and then the database views, and is synchronous from start to
        /// finish. The caller's thread blocks until all views are done, so calling it from a thread
        /// that must stay responsive will stall that thread.
        /// </summary>
        public void InitialiseDatabaseService()
        {
            // Apart from the view step at the end, none of these constructors reads another field
            // of this class. Their order therefore only matters if a service's own constructor
            // depends on work another one does.
            ActiveSessionService = new ActiveSessionService();
            SessionService = new SessionService();
            SettingService = new SettingService();
            IMUserService = new IMUserService();
            CodeTypeService = new CodeTypeService();
            CodeTypeSystemService = new CodeTypeSystemService();
            DiscountService = new DiscountService();
            InventoryService = new InventoryService();
            ItemService = new ItemService();
            ItemAliasService = new ItemAliasService();
            LaborItemService = new LaborItemService();
            MaterialItemService = new MaterialItemService();
            PricebookItemPriceService = new PricebookItemPriceService();
            PricebookItemService = new PricebookItemService();
            PricebookItemViewService = new PricebookItemViewService();
            PriceBucketService = new PriceBucketService();
            ProductCategoryService = new ProductCategoryService();
            ServiceItemLaborService = new ServiceItemLaborService();
            ServiceItemMaterialService = new ServiceItemMaterialService();
            TaxCodeService = new TaxCodeService();
            TaxGroupService = new TaxGroupService();
            WarrentyTermService = new WarrentyTermService();
            UserService = new UserService();
            CompanyService = new CompanyService();
            SecurityRoleService = new SecurityRoleService();
            LocationStockService = new LocationStockService();
            ServiceItemService = new ServiceItemService();
            UserAppointmentService = new UserAppointmentService();
            AppointmentUserService = new AppointmentUserService();
            ServiceAgreementItemService = new ServiceAgreementItemService();
            ServiceAgreementItemCategoryService = new ServiceAgreementItemCategoryService();
            PromisedTimeService = new PromisedTimeService();
            PromisedTimeTypeService = new PromisedTimeTypeService();
            JobSiteService = new JobSiteService();
            ContactService = new ContactService();
            TicketItemService = new TicketItemService();
            LocationStockInfoService = new LocationStockInfoService();
            TicketMaterialItemService = new TicketMaterialItemService();
            PaidDetailService = new PaidDetailService();
            PaymentService = new PaymentService();
            TicketDiscountService = new TicketDiscountService();
            PriorityService = new PriorityService();
            ServiceTypeService = new ServiceTypeService();
            WorkTicketService = new WorkTicketService();
            ItemAttachmentService = new ItemAttachmentService();
            WorkOrderAttachmentService = new WorkOrderAttachmentsService();
            TicketAttachmentsService = new TicketAttachmentsService();
            EquipmentCategoryService = new EquipmentCategoryService();
            EquipmentManufacturerService = new EquipmentManufacturerService();
            EquipmentService = new EquipmentService();
            EquipmentWarrantiesService = new EquipmentWarrantiesService();
            EquipmentAgreementService = new EquipmentAgreementService();
            WarrentyTypeService = new WarrentyTypeService();
            ItemLinkedEquipmentService = new ItemLinkedEquipmentService();
            ServiceAgreementService = new ServiceAgreementService();
            ServiceAgreementAttachmentService = new ServiceAgreementAttachmentService();
            ServiceAgreementItemAttachmentService = new ServiceAgreementItemAttachmentService();
            CustomerService = new CustomerService();
            CustomerContactService = new CustomerContactService();
            OfflineAttachmentsService = new OfflineAttachmentsService();
            OfflineTransactionService = new OfflineTransactionService();
            FailedTransactionService = new FailedTransactionService();
            IMInventoryBinService = new IMInventoryBinDbService();
            IMInventoryService = new IMInventoryDbService();
            EstimateService = new EstimateService();
            EstimateAttachmentService = new EstimateAttachmentService();
            EstimateDiscountService = new EstimateDiscountService();
            EstimateExternalAttachmentService = new EstimateExternalAttachmentService();
            EstimateItemService = new EstimateItemService();
            EstimateOptionService = new EstimateOptionService();
            EstimateTermsAndConditionTrackerService = new EstimateTermsAndConditionTrackerService();
            EstimateItemLinkedEquipments = new EstimateItemLinkedEquipments();
            EstimatePaymentService = new EstimatePaymentService();
            EstimateServiceTypeService = new EstimateServiceTypeService();
            EstimateMaterialItemService = new EstimateMaterialItemService();
            EstimateLocationStockInfoService = new EstimateLocationStockInfoService();
            PriorityLookupService = new PriorityLookupService();
            DepartmentsService = new DepartmentsService();
            EstimateLiteService = new EstimateLiteService();

            // The views are created last because InitialiseDatabaseViews reads
            // MaterialItemService, WorkTicketService and EstimateService. Moving this call above
            // their construction would throw a NullReferenceException. It runs on a pool thread
            // and is waited for, so the views exist when this returns.
            Task.Run(InitialiseDatabaseViews).Wait();
        }

        /// <summary>
        /// Each view is created only after the previous one completes. A failure is printed and
        /// stops the views that follow.
        /// </summary>
        private async Task InitialiseDatabaseViews()
        {
            // Exceptions from every view step end up in the single catch below. This is why the
            // Wait in InitialiseDatabaseService returns normally even when a view could not be
            // created.
            try
            {
                // The material item view comes first. If it fails, neither the work ticket views
                // nor the estimate views are attempted.
                await MaterialItemService.CreateMaterialItemView();
                // The work ticket price item view and the work ticket material item view are
                // created by the same service, one after the other.
                await WorkTicketService.CreateWorkTicketPriceItemView();
                await WorkTicketService.CreateWorkTicketMaterialItemView();
                // The estimate views come last, so they are skipped whenever any earlier view
                // throws.
                await EstimateService.CreateEstimatePriceItemView();
                await EstimateService.CreateEstimateMaterialItemView();
            }
            catch (System.Exception ex)
            {
                // Prints only the stack trace, not the exception message or type. The method then
                // finishes as if it had succeeded, so callers learn of the failure only from the
                // printed output.
                Common.PrintMessage("Exception in InitialiseDatabaseViews method -> " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs re-indexing on the pricebook item service alone. The caller awaits it, and it
        /// completes at once when there is nothing to re-index.
        /// </summary>
        public async Task ReIndexing()
        {
            // The field is null until InitialiseDatabaseService has run. In that case the method
            // skips re-indexing instead of throwing, and returns a task that is already complete.
            if (PricebookItemService != null)
                await PricebookItemService.ReIndexes();
        }
    }
}
