/*
 * Supplies service-agreement data from two sources. Active agreements and single lookups are read
 * from the local DataManager store and mapped to app models with ToAutoMap. History lists and
 * printable documents are fetched from the remote BaseEndpoint through the injected request
 * provider, with the current user's token from the configuration service. The injected services
 * are set once in the constructor, and the methods share no other state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Base;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.Settings;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using Newtonsoft.Json;

namespace FSMobileApp.Services.ServiceAgreement {
    public class ServiceAgreementService : IServiceAgreementService {
        private readonly IRequestProvider requestProvider;
        private readonly ISettingsService settingsService;
        private readonly IConfigurationService configurationService;

        public ServiceAgreementService(IRequestProvider requestProvider, ISettingsService settingsService,
            IConfigurationService configurationService) {
            this.requestProvider = requestProvider;
            this.settingsService = settingsService;
            this.configurationService = configurationService;
        }

        public async Task<List<Models.ServiceAgreements.ServiceAgreement>> GetActiveServiceAgreements(Guid? jobSiteID) {
            // An agreement is kept when its JobSiteId equals jobSiteID and its expiration is
            // strictly later than now. A null ExpirationDate makes the difference null, so the
            // comparison is false and the agreement is dropped. For example, an expiry 12 hours
            // ahead gives 0.5 days and is kept.
            var agreements = (await DataManager.Instance.ServiceAgreementService.GetAllWithChildren())
                .Where(x => x.JobSiteId == jobSiteID && (x.ExpirationDate - DateTime.UtcNow)?.TotalDays > 0).ToList();
            return agreements?.ToAutoMap<List<Models.ServiceAgreements.ServiceAgreement>>();
        }

        public async Task<Models.ServiceAgreements.ServiceAgreement> GetServiceAgreementByID(Guid? serviceAgreementItemID) {
            // The lookup goes through an agreement item ID, and a null result from the store is
            // returned as null without mapping.
            var item = await DataManager.Instance.ServiceAgreementService.GetServiceAgreementFromSAItem(serviceAgreementItemID);
            return item?.ToAutoMap<Models.ServiceAgreements.ServiceAgreement>();
        }

        public async Task<List<ServiceAgreementHistory>> GetServiceAgreementHistory(Guid? jobsiteID) {
            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/ServiceAgreementHistory");

            // Asks for one page of int.MaxValue items so the whole history comes back in a single
            // call; a null jobsiteID leaves jobsiteId empty in the query.
            url += $"?pageSize={int.MaxValue}&pageNumber={1}&jobsiteId={jobsiteID}";

            var response = await requestProvider.GetAsync<List<ServiceAgreementHistory>>(url, configurationService?.UserInfo?.Token);

            // The as cast yields null when the response is null or its Body is not a list of
            // ServiceAgreementHistory.
            return response?.Body as List<ServiceAgreementHistory>;
        }

        public async Task<byte[]> GetServiceAgreementHistoryDocument(Guid serviceAgreementId) {

            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/serviceagreement/print");

            // A missing user, company or ID becomes an empty companyId value instead of throwing.
            url += $"?companyId={configurationService?.UserInfo?.Company?.ID}&serviceAgreementId={serviceAgreementId}";

            var response = await requestProvider.GetDownloadAsync<string>(url,configurationService?.UserInfo?.Token);

            // Returns the body only when it is a byte array; otherwise, or on a null response,
            // returns null.
            return response?.Body as byte[];
        }
    }
}
