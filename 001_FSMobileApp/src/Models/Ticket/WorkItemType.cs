namespace FSMobileApp.Models.Ticket
{
    /// <summary>
    /// Work item codes compared with the int ItemType of work ticket lines. Misc items are the
    /// service agreement lines (code 4), which are always Completed.
    /// </summary>
    public static class WorkItemType
    {
        public const int MiscItem = 4;
    }
}
