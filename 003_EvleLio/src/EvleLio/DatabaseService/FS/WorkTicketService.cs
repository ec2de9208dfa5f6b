/*
 * Stores and reads work tickets and their child records in the local SQLite database through
 * sqlite-net async calls, and hands each child type to its own service on DataManager.Instance.
 * Save inserts a ticket that is not stored yet. If the ticket is already stored, it goes to
 * UpdateWorkTicket, which copies selected columns and then replaces or updates the children. The
 * narrower update methods touch only the parts picked by a WorkOrderSubEntity value. The view
 * methods create SQL views that the read queries select from, so the views must be created before
 * GetWorkTicketPriceBookItemByTicketID or GetWorkTicketMaterialItemByTicketID runs. Deletion goes
 * through DeleteWorkTicketWithChildren, which removes the children before the ticket row.
 */
using EvleLio.Entity.FS;
using EvleLio.Extension;
using EvleLio.Models;
using EvleLio.Utils;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// Repository for WorkTicket rows; the inherited Get, Update, InsertWithChildren,
    /// GetAllWithChildren and db members supply the base data access used throughout.
    /// </summary>
    public class WorkTicketService : Repository<WorkTicket>
    {
        /// <summary>
        /// Each ticket is looked up by ID one at a time, so a list of n tickets costs n lookups
        /// plus the writes. shouldDeleteTickets treats the list as the complete set of tickets to
        /// keep locally.
        /// </summary>
        public async Task Save(List<WorkTicket> workTickets, bool deleteAttachments = false , bool shouldDeleteTickets = false)
        {
            foreach (WorkTicket ticket in workTickets)
            {
                // A null result means the ticket is new and takes the insert path; any match sends
                // the incoming object to UpdateWorkTicket instead, so duplicate IDs in one list
                // insert once and then update.
                if(await Get(x => x.ID == ticket.ID) == null)
                {
                    // Foreign keys on the one-to-one children are set before InsertWithChildren so
                    // that the rows written with the ticket already point at its ID.
                    if (ticket.Payment != null)
                        ticket.Payment.TicketID = ticket.ID;
                    if (ticket.JobSite != null)
                        ticket.JobSite.TicketID = ticket.ID;
                    if (ticket.Contact != null)
                        ticket.Contact.TicketID = ticket.ID;
                    if (ticket.Priority != null)
                        ticket.Priority.TicketID = ticket.ID;
                    if (ticket.PromisedTime != null)
                        ticket.PromisedTime.TicketID = ticket.ID;
                    if (ticket.Discount != null)
                        ticket.Discount.TicketID = ticket.ID;
                    if (ticket.Customer != null)
                    {
                        ticket.Customer.TicketID = ticket.ID;
                        // The customer's contact is keyed to the customer, not the ticket, so it
                        // gets Customer.ID.
                        if (ticket.Customer.Contact != null)
                            ticket.Customer.Contact.CustomerID = ticket.Customer.ID;
                    }
                    // Every child service call below runs after this insert, so the ticket row
                    // exists before its children are written through their own services.
                    await InsertWithChildren(ticket);
                    // PaymentID is assigned after the insert and uses the value Payment.ID holds
                    // at that point. A null Payment or PaidDetails, or an empty list, skips the
                    // block through the null-conditional count.
                    if (ticket.Payment?.PaidDetails?.Count > 0)
                    {
                        ticket.Payment.PaidDetails.ForEach(x => { x.PaymentID = ticket.Payment.ID; });
                        await DataManager.Instance.PaidDetailService.Save(ticket.Payment.PaidDetails);
                    }
                    if (ticket.Contact != null)
                        await DataManager.Instance.ContactService.Update(ticket.Contact, ticket.ID);
                    if (ticket.Payment != null)
                        await DataManager.Instance.PaymentService.Update(ticket.Payment, ticket.ID);
                    if (ticket.Discount != null)
                        await DataManager.Instance.TicketDiscountService.Update(ticket.Discount, ticket.ID);
                    if (ticket.Priority != null)
                        await DataManager.Instance.PriorityService.Update(ticket.Priority, ticket.ID);
                    if (ticket.ServiceType != null)
                        await DataManager.Instance.ServiceTypeService.Update(ticket.ServiceType, ticket.ID);
                    if (ticket.Customer != null)
                        await DataManager.Instance.CustomerService.Save(ticket.Customer, ticket.ID);
                    if (ticket.Items?.Count > 0)
                        await DataManager.Instance.TicketItemService.Save(ticket.Items, ticket.ID);
                    if (ticket.MaterialItems?.Count > 0)
                        await DataManager.Instance.TicketMaterialItemService.Save(ticket.MaterialItems, ticket.ID);
                    if (ticket.Attachments?.Count > 0)
                        await DataManager.Instance.TicketAttachmentsService.Save(ticket.Attachments, ticket.ID);
                    if (ticket.JobSite != null)
                        await DataManager.Instance.JobSiteService.Save(ticket.JobSite, ticket.ID);
                    if (ticket.UserAppointments?.Count > 0)
                        await DataManager.Instance.UserAppointmentService.Save(ticket.UserAppointments, ticket.ID);
                }
                else
                {
                    await UpdateWorkTicket(ticket, deleteAttachments);
                }
            }
            // This runs once after the loop, so it compares against the whole incoming list, not
            // per ticket.
            if (shouldDeleteTickets)
            {
                await DeleteCompletedTickets(workTickets);
            }
        }

        /// <summary>
        /// The children are written even when no stored row matches workTicket.ID, so the method
        /// can also be called for a ticket that is not in the table.
        /// </summary>
        public async Task UpdateWorkTicket(WorkTicket workTicket, bool deleteAttachments = false)
        {
            // Only the columns assigned below are overwritten on the stored row; every other
            // stored column keeps its value.
            var ticket = await Get(x => x.ID == workTicket.ID);
            if (ticket != null)
            {
                ticket.TicketNumber = workTicket.TicketNumber;
                ticket.DispatchComment = workTicket.DispatchComment;
                ticket.Issue = workTicket.Issue;
                ticket.PromisedDate = workTicket.PromisedDate;
                ticket.DispatchedStartDate = workTicket.DispatchedStartDate;
                ticket.DispatchedEndDate = workTicket.DispatchedEndDate;
                ticket.RequestedBy = workTicket.RequestedBy;
                ticket.CustomerPO = workTicket.CustomerPO;
                ticket.StatusID = workTicket.StatusID;
                ticket.SubStatusID = workTicket.SubStatusID;
                ticket.CustomerName = workTicket.CustomerName;
                // The assigned Customer reference is stored with the row through Update; the
                // customer's own record is written further down through CustomerService.
                ticket.Customer = workTicket.Customer;
                ticket.ConvertedFromEstimateID = workTicket.ConvertedFromEstimateID;
                await Update(ticket);
            }
            // When no row was found, the incoming object stands in, so every following call keys
            // children by workTicket.ID.
            ticket = ticket ?? workTicket;
            if (workTicket.PromisedTime != null)
                await DataManager.Instance.PromisedTimeService.Update(workTicket.PromisedTime, ticket.ID);
            if (workTicket.JobSite != null)
                await DataManager.Instance.JobSiteService.Update(workTicket.JobSite, ticket.ID);
            if (workTicket.Contact != null)
                await DataManager.Instance.ContactService.Update(workTicket.Contact, ticket.ID);
            if (workTicket.Payment != null)
                await DataManager.Instance.PaymentService.Update(workTicket.Payment, ticket.ID);
            if (workTicket.Discount != null)
                await DataManager.Instance.TicketDiscountService.Update(workTicket.Discount, ticket.ID);
            if (workTicket.Priority != null)
                await DataManager.Instance.PriorityService.Update(workTicket.Priority, ticket.ID);
            if (workTicket.ServiceType != null)
                await DataManager.Instance.ServiceTypeService.Update(workTicket.ServiceType, ticket.ID);
            if (ticket.Customer != null)
                await DataManager.Instance.CustomerService.Save(workTicket.Customer, ticket.ID, Guid.Empty);
            // Items are replaced, not merged: the stored items for the ticket are deleted first
            // and the incoming list is then written. A null or empty Items list leaves the stored
            // items as they are, because the count test fails.
            if (workTicket.Items?.Count > 0)
            {
                await DeleteItemsBeforeUpdating(ticket.ID);
                await DataManager.Instance.TicketItemService.Update(workTicket.Items, ticket.ID);
            }
            if (workTicket.MaterialItems?.Count > 0)
            {
                await DeleteMaterialItemsBeforeUpdating(ticket.ID);
                await DataManager.Instance.TicketMaterialItemService.Update(workTicket.MaterialItems, ticket.ID);
            }
            // Paid details are keyed by the payment's ID, not the ticket's.
            if (workTicket.Payment?.PaidDetails?.Count > 0)
                await DataManager.Instance.PaidDetailService.Update(workTicket.Payment.PaidDetails, workTicket.Payment.ID);
            if (workTicket.Attachments?.Count > 0)
            {
                // Stored attachments are cleared only when the caller asks for it; otherwise the
                // incoming attachments are passed to Update alongside the existing ones.
                if (deleteAttachments)
                    await DeleteAttachmentsBeforeUpdating(ticket.ID);
                await DataManager.Instance.TicketAttachmentsService.Update(workTicket.Attachments, ticket.ID);
            }
            if (workTicket.UserAppointments?.Count > 0)
                await DataManager.Instance.UserAppointmentService.Save(workTicket.UserAppointments, ticket.ID);

        }

        /// <summary>
        /// Applies only the part of the ticket chosen by entity: payment, discount and paid details
        /// for PayAndComplete, items and their companions for AddItem, and material items for
        /// MaterialReqired. Issue is written in every case.
        /// </summary>
        public async Task UpdateWorkTicketByEntity(WorkTicket workTicket, WorkOrderSubEntity entity)
        {
            var ticket = await Get(x => x.ID == workTicket.ID);
            if (ticket != null)
            {
                ticket.Issue = workTicket.Issue;
                await Update(ticket);
            }
            ticket = ticket ?? workTicket;

            if (workTicket.Payment != null && entity == WorkOrderSubEntity.PayAndComplete)
                await DataManager.Instance.PaymentService.Update(workTicket.Payment, ticket.ID);
            if (workTicket.Discount != null && entity == WorkOrderSubEntity.PayAndComplete)
                await DataManager.Instance.TicketDiscountService.Update(workTicket.Discount, ticket.ID);

            // This tests for null, not for a count. With AddItem, an empty Items list still
            // deletes every stored item of the ticket and writes nothing back, which clears the
            // ticket's items.
            if (workTicket.Items != null && entity == WorkOrderSubEntity.AddItem)
            {
                await DeleteItemsBeforeUpdating(ticket.ID);
                await DataManager.Instance.TicketItemService.Update(workTicket.Items, ticket.ID);
                // Attachments, job site and appointments are written only inside the AddItem
                // branch, and only when Items is non-null.
                if (workTicket.Attachments?.Count > 0)
                    await DataManager.Instance.TicketAttachmentsService.Update(workTicket.Attachments, ticket.ID);

                if (workTicket.JobSite != null)
                    await DataManager.Instance.JobSiteService.Update(workTicket.JobSite, ticket.ID, Guid.Empty);

                if (workTicket.UserAppointments?.Count > 0)
                    await DataManager.Instance.UserAppointmentService.Save(workTicket.UserAppointments, ticket.ID);
            }
            // As with items, a non-null but empty MaterialItems list under MaterialReqired removes
            // all stored material items of the ticket.
            if (workTicket.MaterialItems != null && entity == WorkOrderSubEntity.MaterialReqired)
            {
                await DeleteMaterialItemsBeforeUpdating(ticket.ID);
                await DataManager.Instance.TicketMaterialItemService.Update(workTicket.MaterialItems, ticket.ID);
            }
            if (workTicket.Payment?.PaidDetails?.Count > 0 && entity == WorkOrderSubEntity.PayAndComplete)
                await DataManager.Instance.PaidDetailService.Update(workTicket.Payment.PaidDetails, workTicket.Payment.ID);
        }

        /// <summary>
        /// Same pattern as UpdateWorkTicketByEntity, but every write requires entity to be Total.
        /// Any other value leaves only the rewrite of the stored row.
        /// </summary>
        public async Task UpdateWorkOrderTotal(WorkTicket workTicket, WorkOrderSubEntity entity)
        {
            var ticket = await Get(x => x.ID == workTicket.ID);
            if (ticket != null)
            {
                // No column is changed before this call, so the stored row is written back with
                // the values it already had.
                await Update(ticket);
            }
            ticket = ticket ?? workTicket;

            if (workTicket.Payment != null && entity == WorkOrderSubEntity.Total)
                await DataManager.Instance.PaymentService.Update(workTicket.Payment, ticket.ID);
            if (workTicket.Discount != null && entity == WorkOrderSubEntity.Total)
                await DataManager.Instance.TicketDiscountService.Update(workTicket.Discount, ticket.ID);

            // Under Total, a non-null Items list replaces the stored items; an empty list deletes
            // them all.
            if (workTicket.Items != null && (entity == WorkOrderSubEntity.Total))
            {
                await DeleteItemsBeforeUpdating(ticket.ID);
                await DataManager.Instance.TicketItemService.Update(workTicket.Items, ticket.ID);
            }
            if (workTicket.Payment?.PaidDetails?.Count > 0 && entity == WorkOrderSubEntity.Total)
                await DataManager.Instance.PaidDetailService.Update(workTicket.Payment.PaidDetails, workTicket.Payment.ID);
        }
        /// <summary>
        /// Loads every TicketItem row and filters in memory by TicketID, so the cost grows with the
        /// whole table, not with one ticket.
        /// </summary>
        private async Task DeleteItemsBeforeUpdating(Guid ticketID)
        {
            var ticketItems = await DataManager.Instance.TicketItemService.Get();
            ticketItems = ticketItems?.Where(x => x.TicketID == ticketID).ToList();
            if (ticketItems?.Count > 0)
            {
                await DataManager.Instance.TicketItemService.DeleteAllWithChildren(ticketItems);
            }
        }

        /// <summary>
        /// Same load-then-filter approach as DeleteItemsBeforeUpdating, applied to material items.
        /// </summary>
        private async Task DeleteMaterialItemsBeforeUpdating(Guid ticketID)
        {
            var materialItems = await DataManager.Instance.TicketMaterialItemService.Get();
            materialItems = materialItems?.Where(x => x.TicketID == ticketID).ToList();
            if (materialItems?.Count() > 0)
            {
                await DataManager.Instance.TicketMaterialItemService.DeleteAllWithChildren(materialItems);
            }
        }

        /// <summary>
        /// Filters attachment rows by WorkTicketID from WorkOrderAttachmentService and deletes the
        /// matches with their children; nothing is deleted when none match.
        /// </summary>
        private async Task DeleteAttachmentsBeforeUpdating(Guid ticketID)
        {
            var attachments = await DataManager.Instance.WorkOrderAttachmentService.Get();
            attachments = attachments?.Where(x => x.WorkTicketID == ticketID).ToList();
            if (attachments?.Count > 0)
            {
                await DataManager.Instance.WorkOrderAttachmentService.DeleteAllWithChildren(attachments);
            }
        }

        /// <summary>
        /// Keeps local tickets whose TicketNumber appears in the incoming list and deletes the
        /// rest. Example: stored numbers 100, 101 and 102 with an incoming list of 100 and 102
        /// delete ticket 101 with its children. An empty incoming list matches nothing, so every
        /// stored ticket is deleted.
        /// </summary>
        private async Task DeleteCompletedTickets(List<WorkTicket> workTickets)
        {
            var tickets = await Get();
            var ticketNumbers = workTickets.Select(x => x.TicketNumber).ToArray();
            // ToList materialises the set to delete before any deletion runs.
            foreach (var ticket in tickets.Where(x => !ticketNumbers.Contains(x.TicketNumber)).ToList())
            {
                await DeleteWorkTicketWithChildren(ticket.ID);
            }
        }

        #region Delete

        /// <summary>
        ///     Deletes a ticket with all its children
        /// </summary>
        /// <param name="ticketID">ID of the ticket to delete</param>
        /// <returns></returns>
        public async Task DeleteWorkTicketWithChildren(Guid ticketID)
        {
            // All four child sets are read before anything is deleted, and each one is filtered on
            // the ticket's ID column.
            var ticketItems = await DataManager.Instance.TicketItemService.GetAllWithChildren(x => x.TicketID == ticketID);
            var ticketMaterialItems = await DataManager.Instance.TicketMaterialItemService.GetAllWithChildren(x => x.TicketID == ticketID);
            var ticketAttachments = await DataManager.Instance.TicketAttachmentsService.GetAllWithChildren(x => x.WorkTicketID == ticketID);
            var ticketUserAppointments = await DataManager.Instance.UserAppointmentService.GetAllWithChildren(x => x.WorkTicketID == ticketID);

            if (ticketItems?.Count() > 0)
                await DataManager.Instance.TicketItemService.DeleteAllWithChildren(ticketItems);

            if (ticketMaterialItems?.Count() > 0)
                await DataManager.Instance.TicketMaterialItemService.DeleteAllWithChildren(ticketMaterialItems);

            if (ticketAttachments?.Count() > 0)
                await DataManager.Instance.TicketAttachmentsService.DeleteAllWithChildren(ticketAttachments);

            // Appointment users hang off each appointment, not the ticket, so they are deleted per
            // appointment before the appointments themselves.
            if (ticketUserAppointments?.Count() > 0)
            {
                foreach (var item in ticketUserAppointments)
                {
                    var appointmentUsers = await DataManager.Instance.AppointmentUserService.GetAllWithChildren(x => x.UserAppointmentID == item.ID);
                    await DataManager.Instance.AppointmentUserService.DeleteAllWithChildren(appointmentUsers);
                }
                await DataManager.Instance.UserAppointmentService.DeleteAllWithChildren(ticketUserAppointments);
            }

            // The ticket row goes last, after its children, and only if it still exists. A ticket
            // ID with no stored row leaves the ticket table unchanged after its children are
            // cleared.
            WorkTicket ticket = await DataManager.Instance.WorkTicketService.GetWithChildren(ticketID);
            if (ticket != null)
                await DataManager.Instance.WorkTicketService.DeleteWithChildren(ticket);

        }
        #endregion

        #region Ticket

        /// <summary>
        /// Builds a view of ticket price lines: one UNION ALL branch per catalogue table joined
        /// through the price book item. ItemType is 1 for a material item, 3 for a service item, 2
        /// for a labour item and 4 for a service agreement item. INNER JOINs mean a ticket line
        /// appears only if its StatusID exists in FS_CodeTypeSystem and its price book item joins
        /// one of these tables. A line matched by more than one branch appears once per branch. IF
        /// NOT EXISTS leaves an already created view unchanged, so edits to this SQL do not reach
        /// databases where the view exists.
        /// </summary>
        public async Task CreateWorkTicketPriceItemView()
        {
            await db.ExecuteAsync(@"
                    CREATE VIEW IF NOT EXISTS V_WorkTicketPriceItem
                    AS
                    SELECT TI.ID, TI.TicketID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice, TI.Quantity, TI.TotalPrice, TI.Note, 
                    TI.StatusID,TI.ConvertedFromEstimateID, S.Name AS StatusName, S.Code AS StatusCode, TI.WorkStatusID, WS.Name AS WorkStatusName, 
                    WS.Code AS WorkStatusCode, 1 AS ItemType, TI.PriceBookItemId, I.ImagePath, I.OriginalImageFilePath, I.ID AS ItemID, I.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM TicketItem TI 
                    INNER JOIN FS_CodeTypeSystem S ON S.ID = TI.StatusID                    
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemId
                    INNER JOIN MaterialItem MI ON MI.PriceBookItemId = PBI.ID
                    INNER JOIN Item I ON I.ID = MI.ItemId
					LEFT OUTER JOIN FS_CodeTypeSystem WS ON WS.ID = TI.WorkStatusID
                    UNION ALL
                    SELECT TI.ID, TI.TicketID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice , TI.Quantity, TI.TotalPrice, TI.Note, 
                    TI.StatusID,TI.ConvertedFromEstimateID, S.Name AS StatusName, S.Code AS StatusCode, TI.WorkStatusID, WS.Name WorkStatusName, 
                    WS.Code AS WorkStatusCode, 3 AS ItemType, TI.PriceBookItemId, SI.ImagePath AS ImagePath, SI.OriginalImageFilePath AS OriginalImageFilePath, SI.ID as ItemID, SI.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM TicketItem TI 
                    INNER JOIN FS_CodeTypeSystem S ON S.ID = TI.StatusID 
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemId
                    INNER JOIN ServiceItem SI ON SI.PriceBookItemId = PBI.ID
					LEFT OUTER JOIN FS_CodeTypeSystem WS ON WS.ID = TI.WorkStatusID
                    UNION ALL
                    SELECT TI.ID, TI.TicketID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice , TI.Quantity, TI.TotalPrice, TI.Note, 
                    TI.StatusID,TI.ConvertedFromEstimateID, S.Name AS StatusName, S.Code AS StatusCode, TI.WorkStatusID, WS.Name WorkStatusName, 
                    WS.Code AS WorkStatusCode, 2 AS ItemType, TI.PriceBookItemId, '' AS ImagePath, '' AS OriginalImageFilePath, LI.ID as ItemID, LI.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM TicketItem TI 
                    INNER JOIN FS_CodeTypeSystem S ON S.ID = TI.StatusID 
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemId
                    INNER JOIN LaborItem LI ON LI.PriceBookItemId = PBI.ID
                    LEFT OUTER JOIN FS_CodeTypeSystem WS ON WS.ID = TI.WorkStatusID
                    UNION ALL
                    SELECT TI.ID, TI.TicketID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice , TI.Quantity, TI.TotalPrice, TI.Note, 
                    TI.StatusID,TI.ConvertedFromEstimateID, S.Name AS StatusName, S.Code AS StatusCode, TI.WorkStatusID, WS.Name WorkStatusName, 
                    WS.Code AS WorkStatusCode, 4 AS ItemType, TI.PriceBookItemId, SAI.ImagePath AS ImagePath, SAI.OriginalImageFilePath AS OriginalImageFilePath, SAI.ID as ItemID, SAI.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM TicketItem TI 
                    INNER JOIN FS_CodeTypeSystem S ON S.ID = TI.StatusID 
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemId
                    INNER JOIN ServiceAgreementItem SAI ON SAI.PriceBookItemID = TI.PriceBookItemId
                    LEFT OUTER JOIN FS_CodeTypeSystem WS ON WS.ID = TI.WorkStatusID");
        }

        /// <summary>
        /// Get all ticket price items for particular ticket
        /// </summary>
        /// <param name="ticketID">the id of the ticket</param>
        /// <returns>List of ticket price items</returns>
        public async Task<List<WorkTicketItemModel>> GetWorkTicketPriceBookItemByTicketID(Guid ticketID)
        {
            // Reads from V_WorkTicketPriceItem, so CreateWorkTicketPriceItemView must have run
            // against this database first.
            return await db.QueryAsync<WorkTicketItemModel>("SELECT * FROM  V_WorkTicketPriceItem WHERE TicketID=?", ticketID);
        }

        public async Task<List<Customer>> GetWorkTicketCustomerByTicketID(Guid ticketID)
        {
            // Customer rows carry a TicketID column, set on insert by Save, which this filter
            // uses.
            return await db.QueryAsync<Customer>("SELECT * FROM  Customer WHERE TicketID=?", ticketID);
        }

        public async Task<List<Contact>> GetWorkTicketContactByTicketID(Guid ticketID)
        {
            return await db.QueryAsync<Contact>("SELECT * FROM Contact WHERE TicketID=?", ticketID);
        }
        /// <summary>
        /// Saves the all ticket price book items for a particular ticket id
        /// </summary>
        /// <param name="ticketID">ticket id</param>
        /// <param name="ticketItems">list of ticket price book items</param>
        /// <returns></returns>
        public async Task SaveWorkTicketPriceBookItemByTicketID(Guid ticketID, List<TicketItem> ticketItems)
        {
            // The DELETE statement runs through QueryAsync, and the returned list is discarded.
            await db.QueryAsync<WorkTicketItemModel>("Delete FROM  TicketItem WHERE TicketID=?", ticketID);
            if (ticketItems?.Count > 0)
                await DataManager.Instance.TicketItemService.Save(ticketItems, ticketID);
        }

        public async Task<List<WorkOrderAttachmentLite>> GetWorkTicketAttachmentsByTicketID(Guid ticketID)
        {
            // Rows flagged IsDeleted are excluded here, unlike the lookup by attachment ID below.
            return await db.QueryAsync<WorkOrderAttachmentLite>("SELECT * FROM FS_WorkOrderAttachmentLite WHERE WorkTicketID=? AND IsDeleted=0", ticketID);
        }

        public async Task<List<WorkOrderAttachmentLite>> GetWorkTicketAttachmentsByAttachmentID(Guid? id)
        {
            // A null id is sent as an empty string instead of null; a present id is sent as its
            // string form.
            return await db.QueryAsync<WorkOrderAttachmentLite>("SELECT * FROM FS_WorkOrderAttachmentLite WHERE ID=?", id?.ToString() ?? string.Empty);
        }
        #endregion

        #region WorkTicketMaterialItems
        /// <summary>
        /// Builds a view with one row per TicketMaterialItem, since every join is a LEFT OUTER
        /// JOIN. Required is rounded to a whole number, and parent line details come from the
        /// TicketItem whose ID equals ParentPriceBookItemID. If several LocationStock rows share
        /// the item's LocationID, the material row repeats once per match.
        /// </summary>
        public async Task CreateWorkTicketMaterialItemView()
        {
            await db.ExecuteAsync(@"
                    CREATE VIEW IF NOT EXISTS V_WorkTicketMaterialItems
                    AS
                    SELECT TMI.ID, TMI.ItemNo, TMI.description, TMI.Location, TMI.LocationMnemonic, TMI.LocationID, ROUND(TMI.Required,0) AS Required, TMI.Issue, TMI.IssuedQty, TMI.note, TMI.LineCounter, 
                    TMI.InitialRequired, TMI.Returnable, TMI.ItemId, TMI.TicketID, TMI.UOMID , IUOM.Name AS UOMName, 
                    IUOM.Code AS UOMCode, TI.LineCounter AS ParentLineCounter, TI.description AS ParentDescription,
                    PPBI.ItemNumber AS ParentItemNo, PBI.IsDescriptionEditAllowed, TMI.ParentPriceBookItemID
                    FROM TicketMaterialItem TMI
                    LEFT OUTER JOIN TicketItem TI ON TI.ID = TMI.ParentPriceBookItemID
                    LEFT OUTER jOIN MaterialItem MI ON MI.Itemid = TMI.ItemId
                    LEFT OUTER JOIN PricebookItemView PBI ON PBI.ID = MI.PriceBookItemID
                    LEFT OUTER JOIN PricebookItemView PPBI ON PPBI.ID = TI.PriceBookItemId
                    LEFT OUTER JOIN LocationStock LS ON LS.LocationId = TMI.LocationID
                    LEFT OUTER JOIN FS_CodeTypeSystem IUOM ON IUOM.ID = TMI.UOMID");
        }

        /// <summary>
        /// Returns the material items that can be issued, plus two text lists of item numbers:
        /// those whose location has no bins assigned and is not "Free Issue", and those whose
        /// chosen location has no inventory row. Each item runs one inventory query, so n material
        /// items cost n extra queries.
        /// </summary>
        public async Task<Tuple<List<WorkTicketMaterialItemModel>, string, string>> GetWorkTicketMaterialItemByTicketID(Guid ticketID)
        {
            //1. Get each material item from ticket parts table
            var dbRecords = await db.QueryAsync<WorkTicketMaterialItemModel>("SELECT * FROM  V_WorkTicketMaterialItems WHERE TicketID=?", ticketID);
            // Names are appended as "ItemNo, ". Example: items A1 and B2 with no matching location
            // give "A1, B2, ", trailing separator included. Both strings stay empty when every
            // item is kept.
            var notFoundMaterialItemName = string.Empty;
            var notAssignedBinLocationName = string.Empty;

            //2. create an array of records
            var tickets = new List<WorkTicketMaterialItemModel>();

            //3. loop through dbRecords and add into an array of ticket and retrive the romaining of the information
            if (dbRecords?.Count > 0)
            {
                foreach (var material in dbRecords)
                {
                    // Loads the per-location stock for the item and then sorts it by location name
                    // before the material's own location is looked up.
                    material.LocationStockInfo = (await GetWorkTicketMaterialItemInventory(material.ItemId));
                    material.LocationStockInfo = material.LocationStockInfo?.OrderBy(x => x.Name)?.ToList();
                    // The match is on the location stored on the material line. An item stocked
                    // only at other locations still counts as not found.
                    var location = material.LocationStockInfo?.FirstOrDefault(x => x.LocationId == material.LocationID);
                    if (location != null)
                    {
                        material.Min = location.Min;
                        material.Max = location.Max;
                        material.ROQ = location.ROQ;
                        material.Critical = location.Critical;
                        material.OpenRestockQuantity = location.OpenRestockQuantity;
                        material.OpenIssueQuantity = location.OpenIssueQuantity;
                        material.OpenTransferQuantityIn = location.OpenTransferQuantityIn;
                        material.OpenTransferQuantityOut = location.OpenTransferQuantityOut;
                        // AreBinAssigned is a nullable comparison, so null counts as not assigned;
                        // a location typed exactly "Free Issue" is accepted whether or not bins
                        // are assigned.
                        if (location.AreBinAssigned == true || location.LocationType == "Free Issue")
                        {
                            //add to the list
                            tickets.Add(material);
                        }
                        else
                        {
                            notAssignedBinLocationName = notAssignedBinLocationName + material.ItemNo + ", ";
                        }
                    }
                    else
                    {
                        notFoundMaterialItemName = notFoundMaterialItemName + material.ItemNo + ", ";
                    }
                }
            }
            return Tuple.Create<List<WorkTicketMaterialItemModel>, string, string>(tickets, notAssignedBinLocationName, notFoundMaterialItemName);
        }

        /// <summary>
        /// Converts each inventory row of the item into a LocationStock with quantities in issue
        /// units. The SQL divides each stock level by IssueConversionFactor and casts the result to
        /// INT, which truncates: Min 25 with a factor of 12 gives 2. A zero or null factor makes
        /// SQLite's division yield NULL, which ifnull turns into 0.
        /// </summary>
        public async Task<List<LocationStock>> GetWorkTicketMaterialItemInventory(Guid? itemID)
        {
            // The INNER JOIN drops inventory rows whose location has no LocationStock entry, and
            // the LEFT JOIN keeps rows with no unit of measure, leaving the UOM fields null.
            var inventories = await db.QueryAsync<InventoryModel>("SELECT I.*,CAST( ifnull((I.Critical/I.IssueConversionFactor),0) AS INT) AS Critical,\n            CAST( ifnull((I.Min / I.IssueConversionFactor), 0) AS INT) AS Min,\n            CAST( ifnull((I.Max / I.IssueConversionFactor), 0) AS INT) AS Max,\n            CAST( ifnull((I.ROQ / I.IssueConversionFactor), 0) AS INT) AS ROQ,\n            CAST( ifnull((I.OpenRestockQuantity / I.IssueConversionFactor), 0) AS INT) AS OpenRestockQuantity,\n            CAST( ifnull((I.OpenIssueQuantity / I.IssueConversionFactor), 0) AS INT) AS OpenIssueQuantity,\n            CAST( ifnull((I.OpenTransferQuantityIn / I.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityIn,\n            CAST( ifnull((I.OpenTransferQuantityOut / I.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityOut, " +
                    "I.InventoryLocationID AS LocationID, IL.Name As LocationName, IL.LocationType, CTS.Name As IssueUOMName , CTS.Code As IssueUOMCode FROM FS_Inventory I\n                                INNER JOIN LocationStock IL ON I.InventoryLocationID = IL.LocationId\n                                LEFT OUTER JOIN FS_CodeTypeSystem CTS ON CTS.ID = I.IssueUOMID where ItemID = ?", itemID?.ToString() ?? string.Empty);
            var LocationStockInfo = new List<LocationStock>();
            inventories?.ForEach(inventory =>
            {
                var stock = new LocationStock();
                stock.LocationId = inventory.LocationID;
                stock.LocationType = inventory.LocationType;
                // The issue unit is packed into a CodeTypeSystem built from the joined ID, name
                // and code.
                stock.UOM = new CodeTypeSystem { ID = inventory.IssueUOMID, Name = inventory.IssueUOMName, Code = inventory.IssueUOMCode };
                stock.Name = inventory.LocationName;
                // Unlike the SQL columns, QOH is divided in C#, so its rounding follows the
                // property types, not the INT cast.
                stock.QOH = inventory.Quantity / inventory.IssueConversionFactor;
                stock.AreBinAssigned = inventory.IsBinAssigned;
                stock.Min = inventory.Min;
                stock.Max = inventory.Max;
                stock.ROQ = inventory.ROQ;
                stock.Critical = inventory.Critical;
                stock.OpenRestockQuantity = inventory.OpenRestockQuantity;
                stock.OpenIssueQuantity = inventory.OpenIssueQuantity;
                stock.OpenTransferQuantityIn = inventory.OpenTransferQuantityIn;
                stock.OpenTransferQuantityOut = inventory.OpenTransferQuantityOut;
                LocationStockInfo.Add(stock);
            });
            return LocationStockInfo;
        }
        #endregion

        /// <summary>
        /// Loads every ticket with children and keeps those where the user has an open appointment
        /// in one of the listed sub-statuses. One entry is added per qualifying appointment, so a
        /// ticket with two such appointments for the user appears twice.
        /// </summary>
        public async Task<List<WorkTicket>> GetAllTicketWithChildren(Guid UserID)
        {
            List<WorkTicket> WorkTickets = new List<WorkTicket>();
            var tickets = (await GetAllWithChildren())?.ToList();
            if (tickets?.Count > 0)
            {
                // Sub-status matching uses List.Contains, which is exact and case-sensitive:
                // "Working" would not match "working".
                var filterSubStatus = new List<String> { "dispatched", "techReceived", "working" };
                for (int i = 0; i < tickets.Count; i++)
                {
                    // Appointments are matched on the nested User's ID, so an appointment with no
                    // loaded User never matches.
                    var allAppointments = tickets[i].UserAppointments?.Count > 0 ? tickets[i].UserAppointments?.Where(x => x.User?.ID == UserID)?.ToList() : null;
                    if (allAppointments?.Count > 0)
                    {
                        for (int j = 0; j < allAppointments.Count; j++)
                        {
                            if (allAppointments[j].Status == "open" && filterSubStatus.Contains(allAppointments[j].SubStatus))
                            {
                                // The ticket's fields are overwritten with this appointment's
                                // values right before it is mapped, so each added entry carries
                                // the appointment that qualified it.
                                tickets[i].UserAppointmentId = allAppointments[j].ID;
                                tickets[i].UserAppointmentType = allAppointments[j].AppointmentType;
                                // Missing times default to midnight, so the dispatched dates fall
                                // at the start of AppointmentDate. TimeSpan.Parse throws
                                // FormatException on text it cannot read. A StartTime of
                                // "09:30:00" adds nine and a half hours to AppointmentDate.
                                TimeSpan startTime = TimeSpan.Parse(allAppointments[j]?.StartTime ?? "00:00:00");
                                TimeSpan endTime = TimeSpan.Parse(allAppointments[j]?.EndTime ?? "00:00:00");
                                tickets[i].DispatchedStartDate = allAppointments[j].AppointmentDate + startTime;
                                tickets[i].DispatchedEndDate = allAppointments[j].AppointmentDate + endTime;
                                WorkTickets.Add(tickets[i].ObjectMapping<WorkTicket>());
                            }
                        }
                    }
                }
            }
            return WorkTickets;
        }

        /// <summary>
        /// Uses the same test as GetAllTicketWithChildren on a single ticket. It returns true at
        /// the first open appointment of the user in a listed sub-status, and false when the ticket
        /// does not exist or none qualifies.
        /// </summary>
        public async Task<bool> AnyPendingOpenWorkOrder(Guid UserID, Guid TicketID)
        {
            var workTicket = await GetWithChildren(TicketID);
            if (workTicket != null)
            {
                var filterSubStatus = new List<String> { "dispatched", "techReceived", "working" };
                if (workTicket.UserAppointments?.Count > 0)
                {
                    var allAppointments = workTicket.UserAppointments?.Where(x => x.User?.ID == UserID)?.ToList();
                    if (allAppointments?.Count > 0)
                    {
                        for (int j = 0; j < allAppointments.Count; j++)
                        {
                            if (allAppointments[j].Status == "open" && filterSubStatus.Contains(allAppointments[j].SubStatus))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public async Task<CodeTypeSystem> GetWorkTicketStatus(string type)
        {
            // Both LIKE patterns match partial codes, and SQLite's LIKE ignores case for ASCII
            // letters. The code type filter selects any code type whose code contains
            // WorkTicketStatus.
            var sql = "SELECT CTS.ID, CTS.Code, CTS.Description, CTS.Name FROM FS_CodeTypeSystem CTS INNER JOIN FS_CodeType CT ON CT.ID = CTS.CodeTypeID WHERE CT.Code LIKE '%WorkTicketStatus%' AND CTS.Code LIKE ?";
            // The argument is wrapped in %, so "open" would match any status code containing it. A
            // null type becomes "%%" through string concatenation and matches every status. Only
            // the first row returned is used.
            var statuses = await db.QueryAsync<CodeTypeSystem>(sql, "%" + type + "%");
            return statuses?.FirstOrDefault();
        }

        public async Task<CodeTypeSystem> GetWorkTicketSubStatus(string type)
        {
            // Same lookup as GetWorkTicketStatus, run against the code types whose code contains
            // WorkTicketSubStatus.
            var sql = "SELECT CTS.ID, CTS.Code, CTS.Description, CTS.Name FROM FS_CodeTypeSystem CTS INNER JOIN FS_CodeType CT ON CT.ID = CTS.CodeTypeID WHERE CT.Code LIKE '%WorkTicketSubStatus%' AND CTS.Code LIKE ?";
            var statuses = await db.QueryAsync<CodeTypeSystem>(sql, "%" + type + "%");
            // Returns null when nothing matches, since FirstOrDefault on an empty list gives the
            // default.
            return statuses?.FirstOrDefault();
        }
    }
}
