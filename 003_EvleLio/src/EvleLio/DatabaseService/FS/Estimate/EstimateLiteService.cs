/*
 * Keeps the stored EstimateLite summary rows keyed by EstimateID and scoped to a job site, and
 * reads them by job site or by originating work ticket. Existing rows are updated field by field.
 * New rows get the supplied job site ID before insert, and JobSiteID is never changed on an
 * existing row. The list Save also copies each EstimateNo onto the matching full estimate through
 * DataManager.Instance.EstimateService.
 */
using System;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateLiteService : Repository<EstimateLite>
    {
        public async Task Save(List<EstimateLite> estimatesMaps, Guid jobSiteID)
        {
            foreach (var estimatesMap in estimatesMaps)
            {
                var dbEstimateItem = await Get(x => x.EstimateID == estimatesMap.EstimateID);
                if (dbEstimateItem != null)
                {
                    var appointment=await DataManager.Instance.UserAppointmentService.Get(x=>x.EstimateID==estimatesMap.EstimateID);
                    // An existing row is not overwritten when the estimate's user appointment has
                    // SubStatus exactly "readyForReview", compared by ordinal and case-sensitive.
                    // A missing appointment gives a null SubStatus, which is not equal, so the
                    // update goes ahead.
                    if (!string.Equals(appointment?.SubStatus, "readyForReview"))
                    {
                        dbEstimateItem.EstimateID = estimatesMap.EstimateID;
                        dbEstimateItem.EstimateNo = estimatesMap.EstimateNo;
                        dbEstimateItem.AssignedUserID = estimatesMap.AssignedUserID;
                        dbEstimateItem.StatusCode = estimatesMap.StatusCode;
                        dbEstimateItem.OriginatingWorkTicketId = estimatesMap.OriginatingWorkTicketId;
                        dbEstimateItem.CreateDate = estimatesMap.CreateDate;
                        dbEstimateItem.CreatedByUserID = estimatesMap.CreatedByUserID;
                        dbEstimateItem.Description = estimatesMap.Description;
                        dbEstimateItem.Total = estimatesMap.Total;
                        dbEstimateItem.UserAppointmentStatusCode = estimatesMap.UserAppointmentStatusCode;
                        dbEstimateItem.UserAppointmentSubStatusCode = estimatesMap.UserAppointmentSubStatusCode;
                        await Update(dbEstimateItem);
                    }
                }
                else
                {
                    estimatesMap.JobSiteID = jobSiteID;
                    await Insert(estimatesMap);
                }

                // This sync runs for every item, including those whose summary update was skipped
                // for review.
                var estimate = await DataManager.Instance.EstimateService.Get(x => x.ID == estimatesMap.EstimateID);
                if (estimate != null)
                {
                    estimate.EstimateNo = estimatesMap.EstimateNo;
                    await DataManager.Instance.EstimateService.Update(estimate);
                }
            }
        }

        /// <summary>
        /// Single-item upsert without the review check. Unlike the list Save, on update it
        /// upper-cases AssignedUserID, copies IsCreatedByTechInCurrentSession and leaves
        /// OriginatingWorkTicketId untouched. A new row is inserted as given, so it keeps its
        /// AssignedUserID casing.
        /// </summary>
        public async Task SaveEstimateLite(EstimateLite estimatesLite, Guid jobSiteID)
        {
            var dbEstimateItem = await Get(x => x.EstimateID == estimatesLite.EstimateID);
            if (dbEstimateItem != null)
            {
                dbEstimateItem.EstimateID = estimatesLite.EstimateID;
                dbEstimateItem.EstimateNo = estimatesLite.EstimateNo;
                dbEstimateItem.AssignedUserID = estimatesLite?.AssignedUserID?.ToUpper();
                dbEstimateItem.StatusCode = estimatesLite.StatusCode;
                dbEstimateItem.CreateDate = estimatesLite.CreateDate;
                dbEstimateItem.CreatedByUserID = estimatesLite.CreatedByUserID;
                dbEstimateItem.Description = estimatesLite.Description;
                dbEstimateItem.Total = estimatesLite.Total;
                dbEstimateItem.IsCreatedByTechInCurrentSession = estimatesLite.IsCreatedByTechInCurrentSession;
                dbEstimateItem.UserAppointmentStatusCode = estimatesLite.UserAppointmentStatusCode;
                dbEstimateItem.UserAppointmentSubStatusCode = estimatesLite.UserAppointmentSubStatusCode;
                await Update(dbEstimateItem);
            }
            else
            {
                estimatesLite.JobSiteID = jobSiteID;
                await Insert(estimatesLite);
            }
        }

        public async Task<List<EstimateLite>> GetEstimatesForJobSite(Guid? jobsiteID)
        {
            // Both lookups return the matching rows together with their children through
            // GetAllWithChildren.
            return await GetAllWithChildren(x => x.JobSiteID == jobsiteID);
        }

        public async Task<List<EstimateLite>> GetEstimatesForWorkOrder(Guid? workOrderId)
        {
            return await GetAllWithChildren(x => x.OriginatingWorkTicketId == workOrderId);
        }

        /// <summary>
        /// Changes only the stored StatusCode, and does nothing when no row has that EstimateID.
        /// </summary>
        public async Task UpdateEstimateStatusLocally(string status, Guid estimateId)
        {
            var dbEstimateLite = await Get(x => x.EstimateID == estimateId);
            if (dbEstimateLite != null)
            {
                dbEstimateLite.StatusCode = status;
                await Update(dbEstimateLite);
            }
        }
    }
}
