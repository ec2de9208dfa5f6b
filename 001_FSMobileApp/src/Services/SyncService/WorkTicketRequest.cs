/*
 * Plain request that holds company, user and location identifiers as strings, plus an action and a
 * sub-entity name.
 */
namespace FSMobileApp.Services.SyncService
{
    public class WorkTicketRequest
    {
        public string CompanyId { get; set; }

        public string UserId { get; set; }

        public string LocationId { get; set; }

        public string Action { get; set; }

        public string SubEntity { get; set; }


    }
}
