/*
 * Marks whether a work order is opened in Edit (1) or View (2) mode.
 */
namespace FSMobileApp.Models.Ticket
{
    public enum WorkOrderMode
    {
        Edit = 1, View = 2
    }
}
