/*
 * Keeps locally stored estimates in step with incoming estimate lists and answers queries over
 * them. Save inserts unknown estimates or updates known ones, passes linked records to the
 * services on DataManager.Instance, rebuilds options, and can then prune stored estimates missing
 * from the incoming list. Deletion goes through an estimate's related rows in a fixed order before
 * removing the estimate. Other methods create two SQL views, look up status codes, run formatted
 * queries, and build the per-user list of dispatched estimates. Storage comes from the inherited
 * Repository members (Get, Insert, Update, GetWithChildren, DeleteWithChildren and the db
 * connection).
 */
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Extension;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateService : Repository<Entity.FS.Estimate.Estimate>
    {
        /// <summary>
        /// Estimates are handled one at a time and every step is awaited, so an exception stops the
        /// loop and the estimates before it stay saved. An ID not yet stored takes the insert
        /// branch. A stored ID is updated unless its appointment sub-status is "readyForReview".
        /// Either way, AddChildRecords then runs. Pruning runs once, after the loop, and only when
        /// shouldDeleteEstimates is true.
        /// </summary>
        public async Task Save(List<Entity.FS.Estimate.Estimate> estimates, bool shouldDeleteEstimates = false)
        {
            foreach (var estimate in estimates)
            {
                // Matching is by ID only, so an incoming estimate with a new ID takes the insert
                // branch even if a stored estimate has the same EstimateNo.
                var dbEstimate = await Get(x => x.ID == estimate.ID);

                if (dbEstimate == null)
                {
                    // The timestamp is set only here; UpdateEstimate does not copy DateTime, so a
                    // stored estimate keeps its first value.
                    estimate.DateTime = DateTime.Now;

                    // Each present child gets the estimate's ID before Insert and before the
                    // service calls below; a null child is skipped.
                    if (estimate.JobSite != null) estimate.JobSite.EstimateID = estimate.ID;
                    if (estimate.Contact != null) estimate.Contact.EstimateID = estimate.ID;
                    if (estimate.Priority != null) estimate.Priority.EstimateID = estimate.ID;
                    if (estimate.ServiceType != null) estimate.ServiceType.EstimateID = estimate.ID;
                    if (estimate.PromisedTime != null) estimate.PromisedTime.EstimateID = estimate.ID;
                    if (estimate.Customer != null)
                    {
                        estimate.Customer.EstimateID = estimate.ID;

                        // The customer's contact is linked to the customer through Customer.ID,
                        // not to the estimate.
                        if (estimate.Customer.Contact != null)
                            estimate.Customer.Contact.CustomerID = estimate.Customer.ID;
                    }

                    if (estimate.Payment != null) estimate.Payment.EstimateID = estimate.ID;

                    await Insert(estimate);

                    // After the insert, each present child goes to its own service with the
                    // estimate ID and IsEstimate set to true. A null child is skipped, and so is a
                    // null or empty UserAppointments list.
                    if (estimate.Contact != null) { await DataManager.Instance.ContactService.Update(estimate.Contact, null, estimateID: estimate.ID, IsEstimate: true); };
                    if (estimate.Priority != null) { await DataManager.Instance.PriorityService.Update(estimate.Priority, null, estimateID: estimate.ID, IsEstimate: true); };
                    if (estimate.ServiceType != null) { await DataManager.Instance.ServiceTypeService.Update(estimate.ServiceType, null, estimateID: estimate.ID, IsEstimate: true); };
                    if (estimate.Customer != null) { await DataManager.Instance.CustomerService.Save(estimate.Customer, null, estimateID: estimate.ID, IsEstimate: true); };

                    if (estimate.JobSite != null) { await DataManager.Instance.JobSiteService.Save(estimate.JobSite, null, estimateID: estimate.ID, IsEstimate: true); }
                    if (estimate.UserAppointments?.Count > 0) { await DataManager.Instance.UserAppointmentService.Save(estimate.UserAppointments, null, estimateId: estimate.ID, IsEstimate: true); }

                    // The payment is replaced rather than merged: a payment already stored for
                    // this estimate ID is deleted with its children before the incoming one is
                    // saved.
                    if (estimate.Payment != null)
                    {
                        var paymentdbEstimate = await DataManager.Instance.EstimatePaymentService.Get(x => x.EstimateID == estimate.ID);
                        if (paymentdbEstimate != null)
                        {
                            await DataManager.Instance.EstimatePaymentService.DeleteWithChildren(paymentdbEstimate);
                        }

                        await DataManager.Instance.EstimatePaymentService.Save(estimate.Payment, estimate.ID);
                    }
                }
                else if (!String.Equals((await DataManager.Instance.UserAppointmentService.Get(x => x.EstimateID == dbEstimate.ID))?.SubStatus, "readyForReview"))
                {
                    // A stored estimate reaches this call when the appointment found for it has
                    // any sub-status other than "readyForReview". If no appointment is found,
                    // SubStatus is null, the comparison is false, and the update still runs. A
                    // "readyForReview" estimate keeps its stored fields but still goes through
                    // AddChildRecords below.
                    await UpdateEstimate(estimate);
                }

                // Runs for inserted, updated and skipped estimates alike, and changes nothing when
                // the estimate's Options is null or empty.
                await AddChildRecords(estimate);
            }

            if (shouldDeleteEstimates)
            {
                await DeleteEstimatesNotOnServer(estimates);
            }
        }
        /// <summary>
        /// This overload takes (Guid, string, Guid). Unlike the (string, Guid, Guid) overload at
        /// the end, it also updates EstimateLiteService, and that call runs even when no estimate
        /// row has this ID. Both overloads take the same three types, so the order of the arguments
        /// decides which one runs.
        /// </summary>
        public async Task UpdateEstimateStatusLocally(Guid statusID, string status, Guid estimateId)
        {
            // Update estimate
            var estimate = await Get(x => x.ID == estimateId);

            if (estimate != null)
            {
                estimate.Status = status;
                estimate.StatusID = statusID;
                await Update(estimate);
            }

            await DataManager.Instance.EstimateLiteService.UpdateEstimateStatusLocally(status, estimateId);
        }
        /// <summary>
        /// Compares every stored estimate with the incoming list by EstimateNo, not by ID. Example:
        /// stored numbers 101, 102 and 103 with incoming 101 and 103 make 102 a candidate, and an
        /// empty incoming list makes every stored estimate a candidate. A candidate is deleted only
        /// when its lite record exists and IsCreatedByTechInCurrentSession is false. If the lite
        /// record is missing, the null-conditional gives null, which is not equal to false, so that
        /// estimate is kept, as is one created in the current session.
        /// </summary>
        private async Task DeleteEstimatesNotOnServer(List<Entity.FS.Estimate.Estimate> estimates)
        {
            var result = await Get();
            var estimateNumbers = estimates.Select(x => x.EstimateNo)
                    .ToArray();
            var estimatesToBeDeleted = result.Where(x => !estimateNumbers.Contains(x.EstimateNo)).ToList();
            // Each deletion is awaited in turn, so this method returns after the deletions finish
            // and their exceptions reach the caller.
            foreach (var estimate in estimatesToBeDeleted)
            {
                var estimateLiteData = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == estimate.ID);
                if (estimateLiteData?.IsCreatedByTechInCurrentSession == false)
                    await DeleteEstimateWithChildren(estimate.ID);
            }
        }

        /// <summary>
        /// Deletes the estimate and all associated children over the estimate recursively
        /// </summary>
        /// <param name="estimateID">The id of the estimate to delete</param>
        public async Task DeleteEstimateWithChildren(Guid estimateID)
        {
            // All three related sets are loaded before anything is deleted. Deletion then removes
            // payments, each appointment's appointment users, the user appointments, and for each
            // option its items and attachments before the option itself. The estimate goes last,
            // so rows that point at a parent are removed before that parent.
            var estimateOptions = await DataManager.Instance.EstimateOptionService.GetAllWithChildren(x => x.EstimateID == estimateID);
            var estimatePayment = await DataManager.Instance.EstimatePaymentService.GetAllWithChildren(x => x.EstimateID == estimateID);
            var userAppointments = await DataManager.Instance.UserAppointmentService.GetAllWithChildren(x => x.EstimateID == estimateID);

            if (estimatePayment?.Count() > 0)
            {
                await DataManager.Instance.EstimatePaymentService.DeleteAllWithChildren(estimatePayment);
            }
            if (userAppointments?.Count() > 0)
            {
                foreach (var item in userAppointments)
                {

                    // Appointment users are found per appointment through UserAppointmentID and
                    // are removed before the appointment rows they reference.
                    var appointmentUsers = await DataManager.Instance.AppointmentUserService.GetAllWithChildren(x => x.UserAppointmentID == item.ID);
                    await DataManager.Instance.AppointmentUserService.DeleteAllWithChildren(appointmentUsers);
                }
                await DataManager.Instance.UserAppointmentService.DeleteAllWithChildren(userAppointments);
            }

            // Each option is deleted and awaited in turn before the estimate itself is deleted below.
            foreach (var option in estimateOptions ?? new List<EstimateOption>())
            {
                var estimateItems = await DataManager.Instance.EstimateItemService.GetAllWithChildren(x => x.EstimateOptionID == option.ID);
                var estimateAttachments = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == option.ID);

                if (estimateItems?.Count() > 0) { await DataManager.Instance.EstimateItemService.DeleteAllWithChildren(estimateItems); }
                if (estimateAttachments?.Count() > 0) { await DataManager.Instance.EstimateAttachmentService.DeleteAllWithChildren(estimateAttachments); }

                // The option is reloaded by ID with its children instead of reusing the instance
                // from the earlier list, and it is deleted only if it is still found.
                var optionModel = await DataManager.Instance.EstimateOptionService.GetWithChildren(option.ID);
                if (optionModel != null) { await DataManager.Instance.EstimateOptionService.DeleteWithChildren(optionModel); }
            }

            var estimateModel = await DataManager.Instance.EstimateService.GetWithChildren(estimateID);
            // An ID with no stored estimate skips this last delete without error.
            if (estimateModel != null) { await DataManager.Instance.EstimateService.DeleteWithChildren(estimateModel); }
        }
        /// <summary>
        /// Copies a fixed list of fields from the incoming estimate onto the stored row and saves
        /// it. Fields not listed, such as DateTime, keep their stored values. Linked records are
        /// then sent to their services much as in the insert branch of Save. PromisedTime is also
        /// sent, and several calls pass the stored row's ID instead of the incoming one.
        /// </summary>
        public async Task UpdateEstimate(Entity.FS.Estimate.Estimate estimate)
        {
            var dbEstimate = await Get(x => x.ID == estimate.ID);

            if (dbEstimate != null)
            {
                dbEstimate.TicketNumber = estimate.TicketNumber;
                dbEstimate.DispatchComment = estimate.DispatchComment;
                dbEstimate.Issue = estimate.Issue;
                dbEstimate.PromisedDate = estimate.PromisedDate;
                dbEstimate.DispatchedStartDate = estimate.DispatchedStartDate;
                dbEstimate.DispatchedEndDate = estimate.DispatchedEndDate;
                dbEstimate.RequestedBy = estimate.RequestedBy;
                dbEstimate.CustomerPO = estimate.CustomerPO;
                dbEstimate.StatusID = estimate.StatusID;
                dbEstimate.Status = estimate.Status;
                dbEstimate.SubStatusID = estimate.SubStatusID;
                dbEstimate.CustomerName = estimate.CustomerName;
                dbEstimate.Customer = estimate.Customer;
                dbEstimate.IsDownloadedFromServer = estimate.IsDownloadedFromServer;
                dbEstimate.IsUsedToCreateWorkTicket = estimate.IsUsedToCreateWorkTicket;
                dbEstimate.JobSiteID = estimate.JobSiteID;
                dbEstimate.EstimateNo = estimate.EstimateNo;
                dbEstimate.Description = estimate.Description;
                dbEstimate.OriginWorkTicketID = estimate.OriginWorkTicketID;
                dbEstimate.ServiceTypeID = estimate.ServiceTypeID;
                dbEstimate.DepartmentID = estimate.DepartmentID;
                dbEstimate.StatusID = estimate.StatusID;
                dbEstimate.OwnerUserID = estimate.OwnerUserID;
                dbEstimate.PriorityID = estimate.PriorityID;
                dbEstimate.Duration = estimate.Duration;
                dbEstimate.ExpirationDate = estimate.ExpirationDate;
                dbEstimate.CustomerSignImg = estimate.CustomerSignImg;
                dbEstimate.CustomerSignText = estimate.CustomerSignText;
                dbEstimate.TermsAndConditionTrackerID = estimate.TermsAndConditionTrackerID;
                dbEstimate.AccountingIntegrationID = estimate.AccountingIntegrationID;
                dbEstimate.ModifyDate = estimate.ModifyDate;
                dbEstimate.InternalNote = estimate.InternalNote;
                dbEstimate.ExternalNote = estimate.ExternalNote;
                dbEstimate.Total = estimate.Total;
                dbEstimate.UserAppointmentId = estimate.UserAppointmentId;

                await Update(dbEstimate);
            }

            if (estimate.Payment != null) estimate.Payment.EstimateID = estimate.ID;
            if (estimate.PromisedTime != null) { await DataManager.Instance.PromisedTimeService.Update(estimate.PromisedTime, null, estimateID: dbEstimate.ID, IsEstimate: true); };
            if (estimate.JobSite != null) { await DataManager.Instance.JobSiteService.Update(estimate.JobSite, null, estimateID: dbEstimate.ID, IsEstimate: true); };
            if (estimate.Contact != null) { await DataManager.Instance.ContactService.Update(estimate.Contact, null, estimateID: dbEstimate.ID, IsEstimate: true); };
            if (estimate.Priority != null) { await DataManager.Instance.PriorityService.Update(estimate.Priority, null, estimateID: estimate.ID, IsEstimate: true); };
            if (estimate.ServiceType != null) { await DataManager.Instance.ServiceTypeService.Update(estimate.ServiceType, null, estimateID: estimate.ID, IsEstimate: true); };
            if (estimate.Customer != null) { await DataManager.Instance.CustomerService.Save(estimate.Customer, null, estimateID: dbEstimate.ID, IsEstimate: true); };
            if (estimate.UserAppointments?.Count > 0) { await DataManager.Instance.UserAppointmentService.Save(estimate.UserAppointments, null, estimateId: estimate.ID, IsEstimate: true); }

            // As in Save, any payment already stored for this estimate ID is deleted with its
            // children before the incoming payment is saved.
            if (estimate.Payment != null)
            {
                var dbPayment = await DataManager.Instance.EstimatePaymentService.Get(x => x.EstimateID == estimate.ID);
                if (dbPayment != null)
                {
                    await DataManager.Instance.EstimatePaymentService.DeleteWithChildren(dbPayment);
                }

                await DataManager.Instance.EstimatePaymentService.Save(estimate.Payment, estimate.ID);
            }
        }
        /// <summary>
        /// Rebuilds an estimate's options only when the incoming estimate has at least one option;
        /// null or empty Options leaves the stored options in place. Existing options are found by
        /// loading every option and filtering in memory by EstimateID. They are deleted with their
        /// children, and the incoming options are saved under the estimate ID. Attachments are
        /// added for each option only after all options are saved.
        /// </summary>
        public async Task AddChildRecords(Entity.FS.Estimate.Estimate estimate)
        {
            if (estimate.Options?.Count > 0)
            {
                var existingOptions = (await DataManager.Instance.EstimateOptionService.Get())?.Where(x => x.EstimateID == estimate.ID)?.ToList();
                if (existingOptions != null && existingOptions.Count() > 0)
                {

                    await DataManager.Instance.EstimateOptionService.DeleteAllWithChildren(existingOptions);

                }

                await DataManager.Instance.EstimateOptionService.Save(estimate.Options, estimate.ID);

                foreach (var option in estimate.Options)
                {
                    await DataManager.Instance.EstimateOptionService.AddChildAttachmentsRecords(option);

                }

            }
        }
        /// <summary>
        /// Creates V_EstimatePriceItem, which joins each estimate line to its price book item and
        /// to the item table of its kind. Rows are tagged with ItemType 1 for material, 3 for
        /// service, 2 for labor and 4 for service agreement items. Inner joins leave out a line
        /// whose price book item has no row in any of the four tables, and UNION ALL lists a line
        /// once per branch it matches. Because of IF NOT EXISTS, a database that already has the
        /// view keeps its old definition when this SQL changes.
        /// </summary>
        public async Task CreateEstimatePriceItemView()
        {
            await db.ExecuteAsync($@"
                    CREATE VIEW IF NOT EXISTS V_EstimatePriceItem
                    AS
                    SELECT TI.ID, TI.TicketID, TI.EstimateOptionID , TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice, TI.Quantity, TI.Total AS TotalPrice, TI.Note, 
                    1 AS ItemType, TI.PriceBookItemID, TI.ConvertedFromEstimateID, I.ImagePath, I.OriginalImageFilePath, I.ID AS ItemID, I.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM EstimateItem TI                   
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemID
                    INNER JOIN MaterialItem MI ON MI.PriceBookItemId = PBI.ID
                    INNER JOIN Item I ON I.ID = MI.ItemId
                    UNION ALL
                    SELECT TI.ID, TI.TicketID, TI.EstimateOptionID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice , TI.Quantity, TI.Total AS TotalPrice, TI.Note, 
                    3 AS ItemType, TI.PriceBookItemId,TI.ConvertedFromEstimateID, SI.ImagePath AS ImagePath, SI.OriginalImageFilePath AS OriginalImageFilePath, SI.ID as ItemID, SI.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM EstimateItem TI 
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemID
                    INNER JOIN ServiceItem SI ON SI.PriceBookItemId = PBI.ID
                    UNION ALL
                    SELECT TI.ID, TI.TicketID, TI.EstimateOptionID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice , TI.Quantity, TI.Total AS TotalPrice, TI.Note, 
                    2 AS ItemType, TI.PriceBookItemId, TI.ConvertedFromEstimateID,'' AS ImagePath, '' AS OriginalImageFilePath, LI.ID as ItemID, LI.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM EstimateItem TI 
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemID
                    INNER JOIN LaborItem LI ON LI.PriceBookItemId = PBI.ID
                    UNION ALL
                    SELECT TI.ID, TI.TicketID, TI.EstimateOptionID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice , TI.Quantity, TI.Total AS TotalPrice, TI.Note, 
                    4 AS ItemType, TI.PriceBookItemId,TI.ConvertedFromEstimateID, SAI.ImagePath AS ImagePath, SAI.OriginalImageFilePath AS OriginalImageFilePath, SAI.ID as ItemID, SAI.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM EstimateItem TI 
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemID
                    INNER JOIN ServiceAgreementItem SAI ON SAI.PriceBookItemID = TI.PriceBookItemID");
            
        }
        /// <summary>
        /// Loads the estimate with its children, then replaces Options with the option list loaded
        /// with their own children. When no estimate is found, null is returned and options are not
        /// queried.
        /// </summary>
        public async Task<Entity.FS.Estimate.Estimate> GetEstimateWithOptions(Guid? estimateId)
        {
            var estimate = await DataManager.Instance.EstimateService.GetWithChildren(estimateId);

            if (estimate != null)
            {
                var options = await DataManager.Instance.EstimateOptionService.GetAllWithChildren(x => x.EstimateID == estimate.ID);

                estimate.Options = options;
            }

            return estimate;
        }
        public async Task<List<Entity.FS.Estimate.Estimate>> GetEstimatesForJobSite(Guid? jobsiteID)
        {
            // The ID is placed into a query template with string.Format, so a null ID becomes an
            // empty string in the SQL text.
            string query = string.Format(Queries.GetEstimatesForJobSite, jobsiteID);
            return await db.QueryAsync<Entity.FS.Estimate.Estimate>(query);
        }
        public async Task<List<Entity.FS.Estimate.Estimate>> GetEstimatesForWorkOrder(Guid? workOrderId)
        {
            // Works like GetEstimatesForJobSite, with a work order ID placed into its own
            // template.
            string query = string.Format(Queries.GetEstimatesForWorkOrder, workOrderId);
            return await db.QueryAsync<Entity.FS.Estimate.Estimate>(query);
        }
        /// <summary>
        /// Creates V_EstimateMaterialItems with left outer joins, so every EstimateMaterialItem row
        /// appears. Parent line, price book or unit-of-measure columns are NULL when nothing
        /// matches. Required is rounded to a whole number, and the parent line is found by matching
        /// EstimateItem.ID to ParentPriceBookItemID. LocationStock adds no columns, but a location
        /// with several stock rows repeats the material row once per stock row. IF NOT EXISTS
        /// leaves an existing view unchanged.
        /// </summary>
        public async Task CreateEstimateMaterialItemView()
        {
            await db.ExecuteAsync($@"
                    CREATE VIEW IF NOT EXISTS V_EstimateMaterialItems
                    AS
                    SELECT TMI.ID, TMI.ItemNo, TMI.EstimateOptionID, TMI.Description, TMI.Location, TMI.LocationMnemonic, TMI.LocationID, ROUND(TMI.Required,0) AS Required, TMI.Note, TMI.LineCounter, TMI.Returnable, TMI.ItemId, TMI.UOMID , IUOM.Name AS UOMName, 
                    IUOM.Code AS UOMCode, EI.LineCounter AS ParentLineCounter, EI.description AS ParentDescription,
                    PPBI.ItemNumber AS ParentItemNo, PBI.IsDescriptionEditAllowed, TMI.ParentPriceBookItemID
                    FROM EstimateMaterialItem TMI
                    LEFT OUTER JOIN EstimateItem EI ON EI.ID = TMI.ParentPriceBookItemID
                    LEFT OUTER jOIN MaterialItem MI ON MI.Itemid = TMI.ItemId
                    LEFT OUTER JOIN PricebookItemView PBI ON PBI.ID = MI.PriceBookItemID
                    LEFT OUTER JOIN PricebookItemView PPBI ON PPBI.ID = EI.PriceBookItemId
                    LEFT OUTER JOIN LocationStock LS ON LS.LocationId = TMI.LocationID
                    LEFT OUTER JOIN FS_CodeTypeSystem IUOM ON IUOM.ID = TMI.UOMID");
        }
        /// <summary>
        /// Looks for codes whose code type contains "EstimateStatus" and whose own code contains
        /// the given text. The text is bound as a parameter wrapped in %, so "Open" also matches
        /// any longer code containing "Open". Only the first row is returned, and with no ORDER BY
        /// which match comes first is not fixed. Returns null when nothing matches.
        /// </summary>
        public async Task<CodeTypeSystem> GetEstimateStatus(string type)
        {
            string query = "SELECT CTS.ID, CTS.Code, CTS.Description, CTS.Name FROM FS_CodeTypeSystem CTS INNER JOIN FS_CodeType CT ON CT.ID = CTS.CodeTypeID WHERE CT.Code LIKE '%EstimateStatus%' AND CTS.Code LIKE ?";
            var result = await db.QueryAsync<CodeTypeSystem>(query, $"%{type}%");
            return result?.FirstOrDefault();
        }
        /// <summary>
        /// Same substring lookup, against code types whose code contains "WorkTicketSubStatus".
        /// </summary>
        public async Task<CodeTypeSystem> GetEstimateUserAppointmentSubStatus(string type)
        {
            string query = "SELECT CTS.ID, CTS.Code, CTS.Description, CTS.Name FROM FS_CodeTypeSystem CTS INNER JOIN FS_CodeType CT ON CT.ID = CTS.CodeTypeID WHERE CT.Code LIKE '%WorkTicketSubStatus%' AND CTS.Code LIKE ?";
            var result = await db.QueryAsync<CodeTypeSystem>(query, $"%{type}%");
            return result?.FirstOrDefault();
        }
        /// <summary>
        /// Builds the list of estimates for one user. Only estimates not downloaded from the server
        /// and whose first appointment belongs to that user are considered. Each of the user's
        /// appointments then qualifies when the estimate status is in statusList, the appointment
        /// status is "open" or "completed", and its sub-status is in subStatusList. Each qualifying
        /// appointment adds one entry, so an estimate with two qualifying appointments is added
        /// twice, each entry mapped after that appointment's values are set.
        /// </summary>
        public async Task<List<Entity.FS.Estimate.Estimate>> GetAllEstimateWithChildren(Guid UserID)
        {
            List<Entity.FS.Estimate.Estimate> Estimates = new List<Entity.FS.Estimate.Estimate>();
            var result = (await GetAllWithChildren(x => x.IsDownloadedFromServer == false))?.Where(x => x.UserAppointments?.FirstOrDefault()?.User?.ID == UserID)?.ToList();

            var estimates = result.ToList();
            if (estimates?.Count > 0)
            {
                // Both lists and the status checks below compare strings case-sensitively.
                // Estimate statuses are capitalised, while appointment statuses and sub-statuses
                // are lower-case or camelCase, so "open" as an estimate status would not match.
                List<string> subStatusList = new List<string>() { "dispatched", "techReceived", "working", "readyForReview" };
                List<string> statusList = new List<string>() { "Open", "Approved", "Submitted", "Declined", "Converted" };
                for (int mainCounter = 0; mainCounter < result.Count; mainCounter++)
                {
                    if (estimates[mainCounter].UserAppointments?.Count > 0)
                    {
                        var userAppointments = estimates[mainCounter].UserAppointments?.Where(x => x.User?.ID == UserID)?.ToList();
                        if (userAppointments?.Count > 0)
                        {
                            for (int counter = 0; counter < userAppointments.Count; counter++)
                            {
                                if (statusList.Contains(estimates[mainCounter].Status))
                                {
                                    if (userAppointments[counter].Status == "open" || userAppointments[counter].Status == "completed")
                                    {
                                        if (subStatusList.Contains(userAppointments[counter].SubStatus))
                                        {
                                            estimates[mainCounter].UserAppointmentId = userAppointments[counter].ID;
                                            // A null time counts as midnight. Example: StartTime
                                            // "08:30:00" and EndTime "10:00:00" add 8 h 30 min and
                                            // 10 h to AppointmentDate. A string that
                                            // TimeSpan.Parse cannot read throws FormatException
                                            // and ends the whole call.
                                            TimeSpan startTime = TimeSpan.Parse(userAppointments[counter]?.StartTime ?? "00:00:00");
                                            TimeSpan endTime = TimeSpan.Parse(userAppointments[counter]?.EndTime ?? "00:00:00");

                                            estimates[mainCounter].DispatchedStartDate = userAppointments[counter].AppointmentDate + startTime;
                                            estimates[mainCounter].DispatchedEndDate = userAppointments[counter].AppointmentDate + endTime;

                                            // The loaded estimate is changed in place before
                                            // mapping, so after the loop it holds the values of
                                            // its last qualifying appointment.
                                            Estimates.Add(estimates[mainCounter].ObjectMapping<Entity.FS.Estimate.Estimate>());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return Estimates;
        }
        /// <summary>
        /// This overload updates only the estimate row, not the lite record, and does nothing when
        /// no estimate has this ID.
        /// </summary>
        public async Task UpdateEstimateStatusLocally(string status, Guid statusID, Guid estimateId)
        {
            var estimate = await Get(x => x.ID == estimateId);

            if (estimate != null)
            {
                estimate.StatusID = statusID;
                estimate.Status = status;
                await Update(estimate);
            }

        }
    }
}
