using EvleLio.Entity.Common;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EvleLio.Utils
{
    /// <summary>
    /// Async SQLite repository contract; recIteration defaults to 1 on every call.
    /// </summary>
    public interface IRepository<T> where T : class, new()
    {
        Task<List<T>> Get(int recIteration = 1);
        Task<T> Get(object pk, int recIteration = 1);
        /// <summary>
        /// Both predicate and orderBy are optional, so a bare call can return the whole table.
        /// </summary>
        Task<List<T>> Get<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null, int recIteration = 1);
        Task<T> Get(Expression<Func<T, bool>> predicate, int recIteration = 1);
        AsyncTableQuery<T> AsQueryable();
        Task<int> Insert(T entity, int recIteration = 1);
        Task<int> Update(T entity, int recIteration = 1);
        Task<int> Delete(T entity, int recIteration = 1);
        Task DeleteAllFromTable(int recIteration = 1);
        /// <summary>
        /// The WithChildren members also handle related entities, which the plain Insert, Update
        /// and Delete calls do not.
        /// </summary>
        Task InsertWithChildren(T entity, int recIteration = 1);
        Task<T> GetWithChildren(object pk, int recIteration = 1);
        Task UpdateWithChildren(T entity, int recIteration = 1);
        Task<List<T>> GetAllWithChildren(Expression<Func<T, bool>> filter, int recIteration = 1);
        Task DeleteWithChildren(T entity, int recIteration = 1);
        Task DeleteAllWithChildren(IEnumerable<T> entities, int recIteration = 1);
    }
    public enum WorkOrderSubEntity
    {
        WorkOrderDetails = 0,
        MaterialReqired = 1,
        Approval = 2,
        Total = 3,
        PayAndComplete = 4,
        Payment,
        Task,
        WorkItem,
        ReleaseBack,
        WorkOrder,
        NONE,
        WorkTicket_ALL,
        WorkTicketAttachment_ALL,
        MaterialsRequired_ALL,
        AddItem,
        // The names the work-order screens save under, for the parts WorkTicketService's
        // UpdateWorkTicketByEntity refreshes: the details page's lines (AddItem) and their
        // materials, the materials page's lines (MaterialReqired).
        Default = AddItem,
        Master = MaterialReqired,
        Parts = MaterialReqired
    }

    /// <summary>
    /// The numeric values are stored in Setting.SyncType, so they must stay as they are once rows
    /// exist; All (6) is also written as a row of its own.
    /// </summary>
    public enum SyncType
    {
        SystemTables = 1,
        Categories = 2,
        Pricebook = 3,
        Catalog = 4,
        BuisnessEntities = 5,
        All = 6,
        // Written: each group of the sync screen (SyncApiViewModel; its PriceBook group is
        // Pricebook), WebAPI once every group has synced, items after a background sync.
        SystemTablesWeb = 9,
        CategoriesWeb = 10,
        PriceBookWeb = Pricebook,
        CatalogWeb = 12,
        BusinessEntitiesWeb = 13,
        WebAPI = 14,
        items = 21,
        // Read: each name is the date written for what its reader asks. Store (sign-in: first-time
        // setup done), AllWithOutImages (settings: last sync time) and ExportImport (system tables
        // and catalog, two groups) are the last complete sync; FieldService, Default and Estimate
        // are the groups that fetch those lists.
        Store = WebAPI,
        AllWithOutImages = WebAPI,
        ExportImport = WebAPI,
        FieldService = Pricebook,
        Default = CategoriesWeb,
        Estimate = BusinessEntitiesWeb,
        ItemMaster = 19,
        GetSyncList = 20,
        UpdateEstimate = 22,
        AppointmentService = 23
    }
}
