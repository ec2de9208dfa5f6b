/*
 * Contract with a single operation that removes an applied service agreement.
 */
namespace FSMobileApp.Services.PricebookItems
{
    public interface IPricebookItemsService
    {
        void RemovedAppliedServiceAgreement();
    }
}
