/*
 * Contract for reading service agreements: the active ones for a job site, one by ID, a job site's
 * history, and a history document as raw bytes.
 */
using FSMobileApp.Models.ServiceAgreements;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.ServiceAgreement
{
    public interface IServiceAgreementService
    {
        Task<List<Models.ServiceAgreements.ServiceAgreement>> GetActiveServiceAgreements(Guid? jobSiteID);
        Task<Models.ServiceAgreements.ServiceAgreement> GetServiceAgreementByID(Guid? serviceAgreementItemID);
        Task<List<ServiceAgreementHistory>> GetServiceAgreementHistory(Guid? jobsiteID);
        Task<byte[]> GetServiceAgreementHistoryDocument(Guid serviceAgreementId);
    }
}
