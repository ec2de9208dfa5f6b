/*
 * Sync contract that fetches each lookup and catalog list as a list of library entities, covering
 * tax, pricing, item, inventory, user, equipment and service agreement data; it also exposes a
 * transaction sync call and several operations on a single WorkTicket.
 */
using EvleLio.Entity.Common;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.SyncService
{
    using Discount = EvleLio.Entity.FS.Discount;
    public interface ISyncService
    {
        Task<List<TaxGroup>> GetTaxGroups();

        Task<List<TaxCode>> GetTaxCodes();

        Task<List<CodeType>> GetAllCodeTypes();
        
        /// <summary>
        /// Discount here is the alias declared above, so the list holds EvleLio.Entity.FS.Discount,
        /// not the ticket model that the ticket service aliases to the same name.
        /// </summary>
        Task<List<Discount>> GetDiscounts();

        Task<List<PriorityLookup>> GetPriorityLookups();

        Task<List<EstimateServiceType>> GetServiceType();

        Task<List<WarrentyTerm>> GetWarrantyTerms();

        Task<List<ProductCategory>> GetProductCategories();

        Task<List<PricebookItemView>> GetPricebookItemView();

        Task<List<PricebookItem>> GetPricebookItems();

        Task<List<ServiceItem>> GetServiceItems();

        Task<List<LaborItem>> GetLaborItems();

        Task<List<MaterialItem>> GetMaterialItems();

        Task<List<Item>> GetItems();

        Task<List<Inventory>> GetInventories();

        Task<List<ServiceItemLabor>> GetServiceItemLabors();

        Task<List<ServiceItemMaterial>> GetServiceItemMaterials();
        
        Task<List<PriceBucket>> GetPriceBuckets();

        Task<List<PricebookItemPrice>> GetPricebookItemPrices();
        
        Task<List<ItemAttachments>> GetItemAttachments();

        /// <summary>
        /// Returns the same ItemAttachments type as GetItemAttachments, so the two lists can't be
        /// told apart by type alone.
        /// </summary>
        Task<List<ItemAttachments>> GetServiceItemAttachments();

        Task<List<WorkOrderAttachmentLite>> GetWorkOrderAttachments();

        Task<List<ItemAlias>> GetItemAliases();

        Task<List<Users>> GetUsers();

        Task<List<WarrantyTypes>> GetWarrantyTypes();

        Task<List<EvleLio.Entity.FS.Departments>> GetDepartments();

        Task<List<EvleLio.Entity.FS.EquipmentCategory>> GetEquipmentCategories();

        Task<List<EvleLio.Entity.FS.EquipmentManufacturers>> GetEquipmentManufacturers();

        Task SyncTransactions();

        /// <summary>
        /// This call and the next two each take one WorkTicket and return a plain Task with no
        /// result value.
        /// </summary>
        Task GetTotalPaidsFromDB(EvleLio.Entity.FS.WorkTicket WorkOrderData);

        Task PerformedCalculations(EvleLio.Entity.FS.WorkTicket WorkOrderData);

        Task AttachItemLinkedEquipment(EvleLio.Entity.FS.WorkTicket workTicket);
        /// <summary>
        /// Service agreement items, categories and attachments are fetched as separate lists, like
        /// the other lookups.
        /// </summary>
        Task<List<ServiceAgreementItem>> GetServiceAgreementItems();
        Task<List<ServiceAgreementItemCategory>> GetServiceAgreementItemCategory();
        Task<List<ServiceAgreementItemAttachment>> GetServiceAgreementItemAttachments();
        Task<List<EstimateTermsAndConditionTracker>> GetWarrantyTermsTracker();
        Task<List<PromisedTimeType>> GetPromisedTimeType();
    }
}
