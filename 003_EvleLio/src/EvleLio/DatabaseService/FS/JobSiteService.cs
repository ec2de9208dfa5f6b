/*
 * Writes a job site that belongs to a ticket or an estimate, together with its equipment, service
 * agreements and estimates. Save finds the site by its own ID plus the owner ID; Update finds it
 * by the owner ID alone. Both insert or update the site with its children, then pass the child
 * lists to other services reached through DataManager.Instance. Update also deletes stored
 * equipment that is no longer listed and replaces all of the site's stored service agreements.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    public class JobSiteService : Repository<JobSite>
    {
        /// <summary>
        /// IsEstimate decides whether the site is looked up under estimateID or ticketID; the other
        /// owner ID plays no part in the lookup.
        /// </summary>
        public async Task Save(JobSite jobsite, Guid? ticketID, Guid? estimateID = null, bool IsEstimate = false)
        {
            JobSite jobsiteData = null;
            if (IsEstimate)
                jobsiteData = await Get(x => x.ID == jobsite.ID && x.EstimateID == estimateID);
            else
                jobsiteData = await Get(x => x.ID == jobsite.ID && x.TicketID == ticketID);

            if (jobsiteData == null)
            {
                // Both owner IDs come from the arguments, so a ticket site saved with the default
                // estimateID gets a null EstimateID.
                jobsite.TicketID = ticketID;
                jobsite.EstimateID = estimateID;
                // This is true only for a non-null list with at least one agreement; a null list
                // compares as false.
                jobsite.IsServiceAgreementExist = jobsite.ServiceAgreements?.Count() > 0;
                await InsertWithChildren(jobsite);
            }
            else
            {
                // Both owner IDs are overwritten, so a site found under one owner also takes the
                // other owner ID passed in.
                jobsiteData.TicketID = ticketID;
                jobsiteData.EstimateID = estimateID;
                jobsiteData.DisplayName = jobsite.DisplayName;
                jobsiteData.StreetNo = jobsite.StreetNo;
                jobsiteData.Unit = jobsite.Unit;
                jobsiteData.City = jobsite.City;
                jobsiteData.State = jobsite.State;
                jobsiteData.ZipCode = jobsite.ZipCode;
                jobsiteData.Comment = jobsite.Comment;
                jobsiteData.TaxGroupID = jobsite.TaxGroupID;
                jobsiteData.ShowTotalSaving = jobsite.ShowTotalSaving;
                jobsiteData.IsServiceAgreementExist = jobsite.ServiceAgreements?.Count() > 0;
                await UpdateWithChildren(jobsiteData);
            }
            // Children are saved after the site row, and each list is skipped when it is null or
            // empty.
            if (jobsite.Equipments?.Count > 0)
            {
                await DataManager.Instance.EquipmentService.Save(jobsite.Equipments);
            }
            if (jobsite.ServiceAgreements?.Count > 0)
            {
                await DataManager.Instance.ServiceAgreementService.Save(jobsite.ServiceAgreements);
            }

            // Save Estimates
            if (jobsite.Estimates?.Count > 0)
            {
                await DataManager.Instance.EstimateLiteService.Save(jobsite.Estimates,jobsite.ID);
            }
        }

        /// <summary>
        /// The lookup ignores the site's own ID and takes whatever site the owner has. When the
        /// owner has none, the site is inserted under the given owner IDs.
        /// </summary>
        public async Task Update(JobSite jobSite, Guid? ticketID, Guid? estimateID = null, bool IsEstimate = false)
        {
            JobSite jobsiteData = null;
            if (IsEstimate)
                jobsiteData = await Get(x => x.EstimateID == estimateID);
            else
                jobsiteData = await Get(x => x.TicketID == ticketID);

            if (jobsiteData != null)
            {
                jobsiteData.DisplayName = jobSite.DisplayName;
                jobsiteData.StreetNo = jobSite.StreetNo;
                jobsiteData.Unit = jobSite.Unit;
                jobsiteData.City = jobSite.City;
                jobsiteData.State = jobSite.State;
                jobsiteData.ZipCode = jobSite.ZipCode;
                jobsiteData.Comment = jobSite.Comment;
                jobsiteData.ShowTotalSaving = jobSite.ShowTotalSaving;
                jobsiteData.TaxGroupID = jobSite.TaxGroupID;
                jobsiteData.IsServiceAgreementExist = jobSite.ServiceAgreements?.Count() > 0;
                await UpdateWithChildren(jobsiteData);
            }
            else
            {
                jobSite.TicketID = ticketID;
                jobSite.EstimateID = estimateID;
                jobSite.IsServiceAgreementExist = jobSite.ServiceAgreements?.Count() > 0;
                await InsertWithChildren(jobSite);
            }
            // Stored equipment on this site that is missing from the incoming list is deleted with
            // its children, and then the list is saved. For example, with A, B and C stored and A
            // and C incoming, B is deleted and A and C are saved. An empty list skips this step,
            // so no stored equipment is removed.
            if (jobSite.Equipments?.Count > 0)
            {
                var equip = jobSite.Equipments.Select(x => x.ID).ToArray();
                var data = await DataManager.Instance.EquipmentService.Get();
                data = data.Where(x => x.JobSiteID == jobSite.ID && !equip.Contains(x.ID)).ToList();
                foreach (var item in data)
                {
                    await DataManager.Instance.EquipmentService.DeleteWithChildren(item);
                }
                await DataManager.Instance.EquipmentService.Save(jobSite.Equipments);
            }
            // This runs whatever the incoming list holds, so every stored agreement of the site is
            // deleted first. An empty or null list therefore leaves the site with none.
            var serviceAgreements = await DataManager.Instance.ServiceAgreementService.Get();
            serviceAgreements = serviceAgreements?.Where(x => x.JobSiteId == jobSite.ID)?.ToList();
            if (serviceAgreements?.Count() > 0)
            {
                await DataManager.Instance.ServiceAgreementService.DeleteAllWithChildren(serviceAgreements);
                foreach (var item in serviceAgreements)
                {
                    // After the bulk delete, each removed agreement ID also goes through
                    // DeleteRecordsBeforeUpdating.
                    await DataManager.Instance.ServiceAgreementService.DeleteRecordsBeforeUpdating(item.ID);
                }
            }
            // The incoming agreements replace the stored ones rather than being merged with them.
            if (jobSite.ServiceAgreements?.Count > 0)
            {
                await DataManager.Instance.ServiceAgreementService.Save(jobSite.ServiceAgreements);
            }

            // Save Estimates
            if (jobSite.Estimates?.Count > 0)
            {
                await DataManager.Instance.EstimateLiteService.Save(jobSite.Estimates, jobSite.ID);
            }
        }
    }
}
