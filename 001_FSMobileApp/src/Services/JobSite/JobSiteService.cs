/*
 * Fetches job-site attachment lists and downloads PDF bytes through the injected request provider.
 * The attachment call builds its URL from the global base endpoint and uses the signed-in user's
 * company ID and token from the configuration service. The download call sends the given URI with
 * an empty token. Both return the response body cast to the expected type, or null when no
 * response comes back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Base;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.Settings;

namespace FSMobileApp.Services.JobSite
{
    public class JobSiteService : IJobSiteService
    {
        private readonly IRequestProvider requestProvider;
        readonly ISettingsService settingsService;
        private readonly IConfigurationService configurationService;

        public JobSiteService(IRequestProvider requestProvider, ISettingsService settingsService, IConfigurationService configurationService)
        {
            this.requestProvider = requestProvider;
            this.settingsService = settingsService;
            this.configurationService = configurationService;
        }

        public async Task<List<JobSiteAttachment>> GetJobSiteAttachment(Guid? jobsiteID)
        {
            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/jobsiteattachments");
            // Page size int.MaxValue with page 1 asks for every attachment in one page; a null
            // jobsiteID leaves the jobsiteId value empty.
            uri = $"{uri}?pageSize={int.MaxValue}&pageNumber={1}&jobsiteId={jobsiteID}&companyId={configurationService.UserInfo.Company.ID}";

            var responseJob = await requestProvider.GetAsync<List<JobSiteAttachment>>(uri, configurationService?.UserInfo?.Token);

            if (responseJob != null)
            {
                // The as-cast gives null if the body is not an attachment list.
                return responseJob?.Body as List<JobSiteAttachment>;
            }

            return null;
        }

        public async Task<byte[]> DownloadPdf(string uri)
        {
            var response = await requestProvider.GetDownloadAsync<string>(uri, "");

            if (response != null)
            {
                // The as-cast gives null if the body is not a byte array.
                return response?.Body as byte[];
            }

            return null;
        }
    }
}
