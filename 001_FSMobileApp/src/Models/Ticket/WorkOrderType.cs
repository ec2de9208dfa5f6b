/*
 * Tells a work order (1) apart from an estimate (2).
 */
namespace FSMobileApp.Models.Ticket
{
    public enum WorkOrderType
    {
        WorkOrder = 1,
        Estimate = 2
    }
}
