/*
 * Paged request that carries its type codes as one string.
 */
namespace FSMobileApp.Services.SyncService
{
    public class RequestCodeType
    {
        public string typeCodes { get; set; }
        public int PageSize { get; set; }
        public int Page { get; set; }
    }
}
