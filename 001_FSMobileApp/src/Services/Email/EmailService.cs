/*
 * Loads the prepared email content for a work order and sends email content back through the API.
 * The two calls take their tokens from different places: loading reads the settings service's
 * token, and sending reads the session user's token. Both must be set for the pair to work.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models.Base;
using FSMobileApp.Models.Email;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.Settings;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace FSMobileApp.Services.Email
{
    public class EmailService : IEmailService
    {
        private readonly IRequestProvider requestProvider;
        private readonly ISettingsService settingsService;
        private readonly IConfigurationService configurationService;
        #region ctor
        public EmailService(IRequestProvider requestProvider, ISettingsService settingsService, IConfigurationService configurationService)
        {
            this.requestProvider = requestProvider;
            this.settingsService = settingsService;
            this.configurationService = configurationService;
        }
        #endregion
        public async Task<EmailContent> GetEmailContent(Guid workOrderId, string documentType)
        {
            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/emailcontent");
            // The work order ID and document type go in the query string after the /emailcontent
            // path.
            url = url + "?workorderId=" + workOrderId + "&documentType=" + documentType;
            var response = await requestProvider.GetAsync<EmailContent>(url, settingsService.Token);
            return (response?.Body as EmailContent);
        }
        public async Task<Status> SendEmail(EmailContent emailContent)
        {
            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/sendemail");
            // Posts the whole EmailContent object as the body; the result is null if no response
            // arrives or if the body is not a Status.
            var response = await requestProvider.PostAsync<Status, EmailContent>(url, emailContent, configurationService?.UserInfo?.Token, "", true);
            return (response?.Body as Status);
        }
    }
}
